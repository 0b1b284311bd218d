/*
 * Builds the Troubleshooting menu for a rotary tambour device. It offers tower diagnostics,
 * service and user scan diagnostics, deleting every configured bin after confirmation, locker hub
 * troubleshooting when one is attached, remote support and a forced reinitialize. Deleting bins
 * reads all compartments from the database, leaves out the flex hub compartment numbers, and
 * passes the rest to CompartmentGuiUpdater.
 */
using ToolControlDevice.Hardware.LockerHub.UserControls;
using GuiShared;
using GuiShared.ViewModels;
using System.Linq;
using ToolControlGUI;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System.Collections.Generic;
using ToolControlDevice.Hardware.RotaryTambour.Diagnostics;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlSystem.Wcf;
using Database.Getters;
using Database.Update;
using GuiShared.GuiUpdaters;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    class RotaryTambourTroubleshootingMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        private readonly RotaryTambourHardware mHardware;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info"></param>
        public RotaryTambourTroubleshootingMenuVM(IDeviceInfo info, RotaryTambourHardware rotaryTambourHardware) : base(info, GUIStrings.Troubleshooting)
        {
            // The diagnostics entry needs TechsOnly permission and asks for a tower first, then
            // opens diagnostics for that tower's DeviceIndex.
            mHardware = rotaryTambourHardware;
            //rt diagnostics
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.Diagnostics, info,
                Permissions.TechsOnly, ConditionLocations.RotaryTambourTroubleshootingMenuVM_RotaryTambourDiagnosticsButton,
                cb => TowerSelectionVM.LaunchWithTowerSelect(info, t => new RotaryTambourDiagnosticsVM(info, mHardware, cb, false, t.DeviceIndex).Launch())));

            //service diagnostics
            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateServiceDiagnosticsWrappedAccessMenuItem(info));
            // Nothing is deleted unless the user confirms the warning dialog; a false answer
            // returns at once.
            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.DeleteAllConfiguredBins, Permissions.MaintenanceUseRT, info,
                () => new DialogOverlayVM(GUIStrings.DeleteAllConfiguredBinsWarning, info,
                    answer =>
                    {
                        if (!answer)
                            return;
                        //wipe bins
                        WipeAllRotaryBins();
                    }, GUIStrings.Delete, GUIStrings.Cancel).Launch(),
                ConditionLocations.RotaryTambourTroubleshootingMenuVM_DeleteAllConfiguredBinsButton, false));
            //user scan diagnostics
            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateUserScanDiagnosticsWrappedAccessMenuItem(info));
            //LockerHub
            if (mHardware.HardwareLayer.LockerHubAttached)
            {
                // Shown only when the hardware layer reports an attached locker hub.
                mMenuOptionsCollection.Add(new MainMenuItem($"{GUIStrings.Troubleshooting}: {GUIStrings.LockerHub}", () => new LockerHubTroubleshootingMenuVM(info, mHardware, true).Launch(), ConditionLocations.RotaryTambourTroubleshootingMenuVM_LockerHubDiagnosticsButton, info));
            }
            //remote support
            mMenuOptionsCollection.Add(MenuItemFactory.CreateAllowRemoteSupportItem(info));
            // Added last, so the forced reinitialize entry is the final button.
            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateForceReinitItem(info));
        }

        private void WipeAllRotaryBins()
        {
            List<WcfCompartment> bins;
            // The connection is used only to read the compartments and is closed again before the
            // update runs.
            using (var con = Database.DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                con.Open();
                bins = new WcfCompartmentGetter(con).GetAll();
            }
            // Leaves out flex hub compartment numbers, so only rotary tambour bins are affected.
            // Each remaining bin becomes an update built with the flag true.
            var cpts = bins.Where(edc => !WcfCompartment.IsCompartmentNumberFlexHub(edc.CompartmentNumber)).Select(edc => new WcfCompartmentUpdate(edc, true)).ToList();
            // The update is recorded against the current employee's Id and runs through the
            // device's event manager and connection string.
            new CompartmentGuiUpdater(cpts, mDeviceInfo.EventInfo).Execute(mDeviceInfo.CurrentEmployee.Id, mDeviceInfo.EventManager, mDeviceInfo.DbConnectionString, true);
        }
    }
}
