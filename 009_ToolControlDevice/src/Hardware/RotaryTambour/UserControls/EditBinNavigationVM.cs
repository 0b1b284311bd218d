/*
 * Bin picker for editing displays. Selecting a standard sub-compartment or slider storage bin
 * finishes the picker at once, provided FinishCommand can execute.
 */
using System;
using System.Collections.Generic;
using ToolControlGUI.Tools.Compartments;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    /// <summary>
    /// Provides a configured version of <b>BinNavigationVM</b> for use on editing displays.
    /// </summary>
    public class EditBinNavigationVM : BinNavigationVM
    {        public EditBinNavigationVM(IDeviceInfo info, string title, IRotaryTambourTower tower, List<ColumnDisplay> columnDisplays,
            Action<BinDisplay, ColumnDisplay> selectedBinCallback)
            : base(info, title, tower, null, columnDisplays, selectedBinCallback)
        {
        }


        /// <summary>
        /// A null selection or any other bin type only changes the selection; the picker stays open
        /// until the user finishes it.
        /// </summary>
        protected override void BinSelectedAction(BinDisplay selectedBin)
        {
            if (selectedBin != null &&
                (selectedBin.BinType == RotaryTambourBinTypes.StandardSubCompartment ||
                 selectedBin.BinType == RotaryTambourBinTypes.SliderStorage))
            {
                if (FinishCommand.CanExecute(null))
                {
                    FinishCommand.Execute(null);
                }
            }
        }

        public override string CustomActionButtonText => GUIStrings.OpenDoorForFitCheck;

        /// <summary>
        /// Reports that this picker does not support commands.
        /// </summary>
        public override bool SupportsCommands => false;
    }
}
