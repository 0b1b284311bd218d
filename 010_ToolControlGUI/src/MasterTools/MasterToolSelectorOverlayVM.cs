/*
 * Selector overlay for picking a master tool, titled with the tool label. The listing and
 * selection work is left to the base class, which receives the callback. This class supplies a
 * master tool combo box filter that is given the change callback.
 */
using System;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.MasterTools
{
    public class MasterToolSelectorOverlayVM : AbstractFilteredSelectorOverlayVM
    {
        public override string Title { get { return GUIStrings.Tool; } }

        public MasterToolSelectorOverlayVM(IDisplayManagerInfo info, Action<IScreenObject> callback) : base(info, callback)
        {}

        protected override ConditionLocations ConditionLocation_CancelCommand
        {
            get
            {
                return ConditionLocations.AbstractScanOverrideSelectWorkOrder_CancelCommand_NavErr;
            }
        }

        protected override AbstractComboBoxFilterVM GetMakeFilter(Action changeCallback)
        {
            return new MasterToolFilterVM(Info, changeCallback, false);
        }
    }
}
