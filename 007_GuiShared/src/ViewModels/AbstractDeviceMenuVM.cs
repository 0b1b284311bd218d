/*
 * Base for device menus: it keeps the typed device info, sizes its button grid by display
 * orientation and runs an optional callback after the base finish handling.
 */
using System;

namespace GuiShared.ViewModels
{
    public abstract class AbstractDeviceMenuVM<T> : AbstractMenuVM where T : IDeviceInfoBase
    {
        protected T mDeviceInfo;
        protected Action mFinishedCallback;

        public int NumButtonRows { get; }
        public int NumButtonCols { get; }

        protected AbstractDeviceMenuVM(T info, string title, Action finishedCallback = null) : base(info, title)
        {
            mDeviceInfo = info;
            mFinishedCallback = finishedCallback;

            // Both layouts hold 16 buttons: 8 rows by 2 columns in portrait, 4 by 4 otherwise.
            if (info.GuiType.DisplayIsPortraitMode())
            {
                NumButtonRows = 8;
                NumButtonCols = 2;
            }
            else
            {
                NumButtonRows = 4;
                NumButtonCols = 4;
            }
        }

        protected override void OnFinished()
        {
            base.OnFinished();
            mFinishedCallback?.Invoke();
        }
    }
}
