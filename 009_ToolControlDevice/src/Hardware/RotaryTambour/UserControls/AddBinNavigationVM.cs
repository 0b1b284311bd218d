using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Tools.Compartments;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    /// <summary>
    /// Provides a configured version of <b>BinNavigationVM</b> for use on editing displays.
    /// </summary>
    public class AddBinNavigationVM : BinNavigationVM
    {        /// <summary>
        /// Picks the free space for a new bin; the selection goes back through the callback, and
        /// the picker opens on the column of the previously chosen bin.
        /// </summary>
        public AddBinNavigationVM(IDeviceInfo info, IRotaryTambourTower tower, List<ColumnDisplay> columnDisplays,
            Action<BinDisplay, ColumnDisplay> selectedBinCallback, BinDisplay preselectedBin = null)
            : base(info, GUIStrings.BinAddMenuText, tower, null, columnDisplays, selectedBinCallback, preselectedBin, new BinAddLegendManager())
        {
        }


        /// <summary>
        /// In add mode only a slider tool board selection finishes at once; other bin types and a
        /// null selection do nothing.
        /// </summary>
        protected override void BinSelectedAction(BinDisplay selectedBin)
        {
            if (selectedBin != null && selectedBin.BinType == RotaryTambourBinTypes.SliderToolBoard)
            {
                if (FinishCommand.CanExecute(null))
                {
                    FinishCommand.Execute(null);
                }
            }
        }

        public override bool CustomCommandIsVisible => true;
        public override string CustomActionButtonText => GUIStrings.OpenDoorForFitCheck;

        /// <summary>
        /// Opening the door for a fit check requires the door to be closed and fetching to be
        /// enabled for the selected column.
        /// </summary>
        protected override bool CustomCommandCanExecute()
        {
            return (DoorIsClosed && EnableFetchForSelectedColumn);
        }

        protected override void CustomCommandExecute()
        {
            mDoorMonitor.OpenDoor();
        }

        public override bool SupportsCommands => false;
        public override bool SupportsShowExtraLargeOption => true;
    }
}
