/*
 * Binds the generic overlay base to IDisplayManagerInfo, passing the timeout in seconds (default
 * 0) and the finish callback straight through.
 */
using GuiShared;
using GuiShared.ViewModels;
using System;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class AbstractOverlayVM : AbstractOverlayBaseVM<IDisplayManagerInfo>
    {
        public AbstractOverlayVM(IDisplayManagerInfo info, int timeoutSeconds = 0, Action<OverlayFinishTypes> onFinishedCallback = null)
            : base(info, timeoutSeconds, onFinishedCallback)
        {
        }
    }
}
