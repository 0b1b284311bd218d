/*
 * Picks the compartment address to edit on a rotary tambour device. If a bin was preselected, its
 * compartment number is returned at once. Otherwise the user first chooses a tower and then a bin
 * on a navigation screen. The result arrives only through the callback passed to Start, either as
 * a compartment number or as an error condition.
 */
using System;
using GuiShared;
using ToolControlDevice.Hardware.Compartments;
using ToolControlDevice.Hardware.RotaryTambour;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlGUI.Tools.Compartments;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    public class CompartmentEditAddressSelectorRotaryTambour : ICompartmentAddressSelector
    {
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// When not null, Start returns this bin's compartment number and shows no screens.
        /// </summary>
        private readonly BinDisplay mPreselectedBin;

        public CompartmentEditAddressSelectorRotaryTambour(IDeviceInfo deviceInfo, BinDisplay preselectedBin)
        {
            mDeviceInfo = deviceInfo;
            mPreselectedBin = preselectedBin;
        }

        public void Start(Action<CompartmentAddressSelection> callback)
        {
            //Skip UI if target destination is already known
            if (mPreselectedBin != null)
            {
                callback?.Invoke(new CompartmentAddressSelection(mPreselectedBin.GetCompartmentNumber(),
                    false, false));
                return;
            }

            // The bin navigation screen is only opened after a tower has been chosen, and is
            // scoped to that tower.
            TowerSelectionVM.LaunchWithTowerSelect(mDeviceInfo, (t) =>
            {
                new EditBinNavigationVM(mDeviceInfo, GUIStrings.Select + @": " + GUIStrings.Compartment,
                    t,
                    null,
                    (bin, column) =>
                    {
                        // A null bin from the navigation screen is reported as an Exception
                        // condition instead of a compartment number.
                        if (bin != null)
                        {
                            callback?.Invoke(new CompartmentAddressSelection(bin.GetCompartmentNumber(), false, false));
                        }
                        else
                        {
                            callback?.Invoke(new CompartmentAddressSelection(new ConditionInfo(ConditionCodes.Exception,
                                ConditionLocations.CompartmentEditAddressSelectorRotaryTambourStart)));
                        }
                    })
                    .Launch();
            });
        }
    }
}
