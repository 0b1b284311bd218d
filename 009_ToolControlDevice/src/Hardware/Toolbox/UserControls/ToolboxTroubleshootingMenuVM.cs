/*
 * Builds the troubleshooting menu from nine entries: lock diagnostics, camera calibration, drawer
 * retraining, archive image diagnostics, ROI scaling diagnostics, service and user scan
 * diagnostics, remote support and forced reinit. Two entries come from public static factories so
 * other menus can reuse them. Most entries take a launcher and, for wrapped entries, a
 * precondition check, so nothing opens until selected. The calibration entry opens
 * ToolboxCalibrationMenuVM, whose entries each run their own precondition checks.
 */
using GuiShared;
using GuiShared.Device;
using GuiShared.Device.Hardware.LockDiagnostics;
using ToolControlSystem.LocalizedText;
using GuiShared.ViewModels;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlDevice.Hardware.Toolbox.DrawerImageDiagnostics;
using ToolControlGUI.Shared.Devices;
using ToolControlSystem.Enums;
using MainMenuItem = GuiShared.ViewModels.MainMenuItem;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class ToolboxTroubleshootingMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        /// <summary>
        /// Read by the launcher lambdas when an entry is selected, not only at construction.
        /// </summary>
        private readonly ToolboxHardware mToolboxHardware;

        public ToolboxTroubleshootingMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware) : base(info, GUIStrings.Troubleshooting)
        {
            mToolboxHardware = toolboxHardware;

            // The lock diagnostics button is built without a chained callback here.
            mMenuOptionsCollection.Add(GetLockDiagnosticsMenuButton(mDeviceInfo, mToolboxHardware));

            // Calibration button
            mMenuOptionsCollection.Add(GetCameraCalibrationMenuButton(mDeviceInfo, mToolboxHardware));

            // Retraining is a MainMenuItem with the Calibration permission and no precondition
            // check.
            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.RetrainDrawer,
               Permissions.Calibration, info,
               () => new DrawerRetrainSelectorMenuVM(mDeviceInfo, mToolboxHardware).Launch(),
               ConditionLocations.RetrainDrawerButtonInfo));

            // The archive image and ROI diagnostics entries need the ServiceScan permission, not
            // Calibration.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ArchiveImage + ": " + GUIStrings.Diagnostics,
               info,
               Permissions.ServiceScan,
               ConditionLocations.DrawerImageDiagnosticsMenuTitle,
               cb => new DrawerImageDiagnosticsVM(mToolboxHardware, info, cb).Launch(),
               () => DrawerImageDiagnosticsVM.PreConditionCheck(mToolboxHardware)));

            // The list of valid drawer numbers is built inside the launcher, so it is computed
            // each time the entry is opened rather than once when the menu is built.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.RoiScalingDiagnosticsButton,
               info,
               Permissions.ServiceScan,
               ConditionLocations.DrawerRoiCorrectionMenuTitle,
               cb => new DrawerRoiCorrectionVM(info, DrawerRoiCorrectionVM.GetListOfValidDrawerNumbers(info), cb).Launch(),
               () => DrawerRoiCorrectionVM.PreConditionCheck(mToolboxHardware)));

            // The last four entries come from shared factories and are not specific to the
            // toolbox.
            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateServiceDiagnosticsWrappedAccessMenuItem(info));

            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateUserScanDiagnosticsWrappedAccessMenuItem(info));

            mMenuOptionsCollection.Add(GuiShared.MenuItemFactory.CreateAllowRemoteSupportItem(info));

            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateForceReinitItem(info));
        }

        public static IMenuButtonProvider GetCameraCalibrationMenuButton(IDeviceInfo info,
            ToolboxHardware toolboxHardware)
        {
            // The MainMenuItem is built from the label, a launcher, a condition location, the
            // device info and false, with no permission argument and no precondition check of its
            // own.
            return new MainMenuItem(GUIStrings.ToolboxCalibration, 
                () => new Hardware.Toolbox.UserControls.ToolboxCalibrationMenuVM(info, toolboxHardware).Launch(), 
                ConditionLocations.ToolboxCalibrationMenuTitle, 
                info,
                false);
        }

        /// <summary>
        /// Takes IDeviceInfoBase so it can be used outside this menu; chainedCallback runs after
        /// the lock diagnostics screen closes.
        /// </summary>
        public static IMenuButtonProvider GetLockDiagnosticsMenuButton(
            IDeviceInfoBase info,
            ToolboxHardware toolboxHardware,
            System.Action chainedCallback = null)
        {
            // The hardware is reached through null-conditionals, so a null toolboxHardware or
            // HardwareLayer passes null interfaces into the diagnostics view and into its
            // precondition check.
            return new MenuItemWrappedAccess(
                GUIStrings.Lock + ": " + GUIStrings.Diagnostics,
                info,
                Permissions.Diagnostics,
                ConditionLocations.ServiceLockDiagnosticsMenuButton,
                cb => new LockBoardLockDiagnosticsVM(
                    info, 
                    toolboxHardware?.HardwareLayer?.SetSystemModeInterface, 
                    toolboxHardware?.HardwareLayer?.HwInfo, 
                    x =>
                    {
                        // The wrapper's callback runs before the chained one, and both are skipped
                        // if null.
                        cb?.Invoke(x);
                        chainedCallback?.Invoke();
                    },
                    true).Launch(),
                () => LockBoardLockDiagnosticsVM.PreConditionCheck(toolboxHardware?.HardwareLayer?.SetSystemModeInterface));
        }
    }
}
