/*
 * Builds the System Changes menu for a rotary tambour device: bin editing and adding, two
 * shelf-install orderings, tool import, and the locker hub options. Most entries first ask for a
 * tower, then open a view model for that tower, passing on the callback the menu item supplies.
 * The locker hub enable option saves the chosen value to the local preferences file and then to
 * the HasLockerHub database parameter; the dialog text says a restart is needed for it to apply.
 */
using GuiShared;
using GuiShared.ViewModels;
using Common;
using Common.EventAggregator.Events;
using ToolControlGUI.Tools.DisplayClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Compartments;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlDevice.OverlayControls.Menu;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    class RotaryTambourSystemChangesMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        private readonly RotaryTambourHardware mHardware;

        /// <summary>
        /// The order of the Add calls is the order in which the menu shows its buttons.
        /// </summary>
        public RotaryTambourSystemChangesMenuVM(IDeviceInfo deviceInfo, RotaryTambourHardware rotaryTambourHardware) : base(deviceInfo, GUIStrings.SystemChanges)
        {
            mHardware = rotaryTambourHardware;
            mMenuOptionsCollection.Add(MainMenuVM.GetChangeServiceConnectionMenuButton(deviceInfo));

            // Most entries are wrapped in a MaintenanceUseRT permission check. Each lambda gets a
            // callback cb, which is passed on to the view model opened for the chosen tower.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.BinEditMenuText, deviceInfo,
                Permissions.MaintenanceUseRT, ConditionLocations.RotaryTambourSystemChangesMenuVM_BinEditMenuText,
                cb => TowerSelectionVM.LaunchWithTowerSelect(deviceInfo, t =>
                    new BinNavigationVM(deviceInfo, GUIStrings.BinEditMenuText, t, cb).Launch())));

            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.BinAddMenuText, deviceInfo,
                Permissions.MaintenanceUseRT, ConditionLocations.RotaryTambourSystemChangesMenuVM_BinAddMenuText,
                cb => TowerSelectionVM.LaunchWithTowerSelect(deviceInfo, t =>
                    new BinAddVM(deviceInfo, t, cb).Start())));

            // Column-number order passes null as the column list, so ShelfInstallBinNavigationVM
            // uses its own ordering.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ShelfInstall + ": " + GUIStrings.ColumnNumberOrder,
                deviceInfo, Permissions.MaintenanceUseRT, ConditionLocations.RotaryTambourSystemChangesMenuVM_ShelfOrderByColumn,
                cb => TowerSelectionVM.LaunchWithTowerSelect(deviceInfo, t => new ShelfInstallBinNavigationVM(deviceInfo, cb, t, null, GUIStrings.ShelfInstall + ": " + GUIStrings.ColumnNumberOrder).Launch())));

            // Size order passes columns pre-sorted by GetAltSortColumns for the chosen tower's
            // DeviceIndex.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ShelfInstall + ": " + GUIStrings.BinSizeOrder,
                deviceInfo, Permissions.MaintenanceUseRT, ConditionLocations.RotaryTambourSystemChangesMenuVM_ShelfOrderBySize,
                cb => TowerSelectionVM.LaunchWithTowerSelect(deviceInfo, t => new ShelfInstallBinNavigationVM(deviceInfo, cb, t, GetAltSortColumns(t.DeviceIndex), GUIStrings.ShelfInstall + ": " + GUIStrings.BinSizeOrder).Launch())));

            mMenuOptionsCollection.Add(MainMenuVM.GetImportToolsMenuButton(deviceInfo));

            //Locker Hub
            if (mHardware.HardwareLayer.LockerHubAttached)
            {
                // Shown only when the hardware layer reports an attached locker hub. It opens the
                // locker hub's own System Changes menu, with the flag true.
                mMenuOptionsCollection.Add(new MainMenuItem($"{GUIStrings.SystemChanges}: {GUIStrings.LockerHub}", () => new LockerHub.UserControls.LockerHubSystemChangesMenuVM(deviceInfo, mHardware, true).Launch(), ConditionLocations.RotaryTambourSystemChangesVM_LockerHubDiagnosticsButton, deviceInfo));
            }

            //LockerHub Checkbox
            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.AttachedLockerHubEnableButtonText, Permissions.MaintenanceUseRT, deviceInfo, () => new DialogOverlayVM(string.Format("{0}: {1}.\n{2}", GUIStrings.AttachedLockerHub, mDeviceInfo.DeviceParameters.HasLockerHub, GUIStrings.SelectValueAndRestart), mDeviceInfo, OnLockerHubEnableSet, GUIStrings.Enabled, GUIStrings.Disabled).Launch(), ConditionLocations.RotaryTambourSystemChangesMenuVM_HasLockerHubButton, false));
        }

        /// <summary>
        /// Updates the HasLockerHub setting in the locker hub preferences file and then the database
        /// </summary>
        /// <param name="isEnabled"></param>
        private void OnLockerHubEnableSet(bool isEnabled)
        {
            // Errors are reported through the display handler for this condition location, not
            // thrown back into the dialog.
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.RotaryTambourSystemChangesMenuVM_OnLockerHubEnableSet, mDeviceInfo,
                () =>
                {
                    Log.Write($"Setting HasLockerHub to {isEnabled}");
                    LockerHub.LockerHubPreferences prefs;
                    //load the preferences, update the bool for lockerHubAttached, then save the preferences
                    try
                    {
                        // Preferences are stored per device, keyed by serial number.
                        prefs = LockerHub.LockerHubPreferences.LoadFromFile(mDeviceInfo.Device.SerialNumber);
                        // A file with no rotary tambour section gets a new one, so the assignment
                        // below always has a target.
                        if (prefs.TxInfo == null)
                        {
                            prefs.TxInfo = new RotaryTambourSetupInfo();
                        }
                    }
                    catch (Exception)
                    {
                        // If the file cannot be loaded, fresh preferences are built with no FX
                        // config. Writing them replaces whatever other settings the old file held.
                        prefs = new LockerHub.LockerHubPreferences(mDeviceInfo.Device.SerialNumber, fxConfig: null, txInfo: new RotaryTambourSetupInfo());
                    }

                    prefs.TxInfo.LockerHubAttached = isEnabled;
                    // The file is written before the database. If the database update throws, the
                    // file already holds the new value.
                    prefs.WriteToFile();
                    //update the parameter in the database
                    using (var con = Database.DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                    {
                        con.Open();
                        // Only HasLockerHub changes. The null arguments are passed straight to
                        // UpdateSingleParameter for the fields it does not set.
                        new Database.Update.DeviceParametersDb(con).UpdateSingleParameter(ParameterNamesDevice.HasLockerHub, null, null, null, null, isEnabled);
                    }
                });
        }
        /// <summary>
        /// Returns the tower's columns sorted for installing shelves in bin size order.
        /// </summary>
        private List<ColumnDisplay> GetAltSortColumns(int towerIndex)
        {
            // Takes the tool inventory from the locker hub tool list view model, which is
            // dereferenced below without a null check.
            var lockerHubInfo = mDeviceInfo.HardwareLayer?.ToolListManager as LockerHub.UserControls.LockerHubToolListVM;
            var comparer = new ColumnDisplayInstallOrderComparer();
            // ColumnDisplayInstallOrderComparer sets the order. The columns are built from the
            // tower index and a snapshot of the inventory taken with ToList.
            return ColumnDisplay.RotaryTambourDisplayBuilder(Info, towerIndex, lockerHubInfo.ToolInventory.ToList()).OrderBy(t => t, comparer).ToList();
        }
    }
}
