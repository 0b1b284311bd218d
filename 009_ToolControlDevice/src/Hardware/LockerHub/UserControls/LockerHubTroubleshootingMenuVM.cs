/*
 * Builds the LockerHub troubleshooting menu by adding wrapped-access items to the inherited
 * collection in the constructor, and the menu shows them in the order of the Add calls. Each item
 * pairs a label, a required permission and combined condition-location flags with two delegates:
 * one launches a diagnostic view model, handing it the menu's callback, and the other is a
 * precondition check. When launchedFromCombinedHardwareScreen is true, the service diagnostics,
 * user scan diagnostics, remote support and force-reinit items are left out, and only the four
 * LockerHub-specific items remain.
 */
using System.Linq;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.Hardware.LockerHub.Diagnostics;
using ToolControlDevice.OverlayControls.Menu;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    /// <summary>
    /// Contains logic for the hardware-specific troubleshooting menu for LockerHub hardware.
    /// </summary>
    public class LockerHubTroubleshootingMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        #region Construct

        /// <summary>
        /// The hardware is shared by the item lambdas, which read this field when they run, not
        /// when the menu is built.
        /// </summary>
        private readonly ILockerHubMainHw mLockerHubHardware;

        /// <summary>
        /// Constructs a new instance of the <see cref="LockerHubTroubleshootingMenuVM"/> class.
        /// </summary>
        /// <param name="info">The <see cref="IDeviceInfo"/> of the device requesting the display.</param>
        /// <param name="lockerHubHardware">The instance of the <see cref="LockerHubHardware" /> class for which we are displaying troubleshooting options.</param>
        /// <param name="launchedFromCombinedHardwareScreen">Indicates whether or not this screen is being displayed from within a combined hardware menu/screen.</param>
        public LockerHubTroubleshootingMenuVM(IDeviceInfo info, ILockerHubMainHw lockerHubHardware, bool launchedFromCombinedHardwareScreen)
            : base(info, ToolControlSystem.LocalizedText.GUIStrings.Troubleshooting)
        {
            // The field is set before any item is created, so every delegate below sees the
            // hardware instance.
            mLockerHubHardware = lockerHubHardware;

            // This item needs DeviceMaintenance and the Service location. Flags are combined with
            // bitwise OR, so a later item allows both Service and User.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(ToolControlSystem.LocalizedText.GUIStrings.Diagnostics, info, Permissions.DeviceMaintenance, ConditionLocations.Service,
                (callback) =>
                {
                    // The callback given by the menu item is passed straight to the view model so
                    // it can report back when it closes.
                    new LockerHubDiagnosticsVM(info, mLockerHubHardware, callback).Launch();
                },
                () => LockerHubDiagnosticsVM.PreConditionCheck()));

            // Fx Door will not close diagnostics
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(ToolControlSystem.LocalizedText.GUIStrings.FxDoorWontCloseDiagnosticsTitle, info, Permissions.DeviceMaintenance, ConditionLocations.Service | ConditionLocations.User,
                (callback) =>
                {
                    // Unlike Diagnostics, this item is also reachable from the User location, and
                    // its precondition is checked against this hardware.
                    new FxDoorNoCloseTroubleshootingVM(info, mLockerHubHardware, callback).Launch();
                },
                () => FxDoorNoCloseTroubleshootingVM.PreConditionCheck(mLockerHubHardware)));

            // This item is skipped when the menu is hosted inside the combined hardware screen.
            if (!launchedFromCombinedHardwareScreen)
            {
                mMenuOptionsCollection.Add(MainMenuItemFactory.CreateServiceDiagnosticsWrappedAccessMenuItem(info));
            }

            // Fx latch setup
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(ToolControlSystem.LocalizedText.GUIStrings.FxLatchAddressAssignment, info, Permissions.DeviceSettings, ConditionLocations.DeviceNotLockedOut | ConditionLocations.Admin | ConditionLocations.Locker,
                (callback) =>
                {
                    // If FxSetup is null, the view model receives null compartment displays
                    // instead of the code throwing. Likewise the precondition gets null module
                    // items when FxSetup or SetupInfo is missing. This item needs DeviceSettings
                    // rather than DeviceMaintenance.
                    new FxLatchAssignerVM(info, mLockerHubHardware.FxSetup?.CompartmentDisplays, mLockerHubHardware, callback, true).Launch();
                },
                () => FxLatchAssignerVM.PreConditionCheck(mLockerHubHardware, mLockerHubHardware.FxSetup?.SetupInfo?.ModuleItems)));

            // Identify Fx Latch Board
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(ToolControlSystem.LocalizedText.GUIStrings.Diagnostics + ": " + ToolControlSystem.LocalizedText.GUIStrings.Latch + " " + ToolControlSystem.LocalizedText.GUIStrings.IdentificationAbbreviation, info, Permissions.DeviceMaintenance, ConditionLocations.DevicePluggedIn | ConditionLocations.DeviceNotLockedOut | ConditionLocations.User,
                (callback) =>
                {
                    // The title is built from the same three localized strings as the menu label.
                    // This view model gets no hardware instance, and its precondition sees only
                    // info.
                    new FxLatchIdVM(ToolControlSystem.LocalizedText.GUIStrings.Diagnostics + ": " + ToolControlSystem.LocalizedText.GUIStrings.Latch + " " + ToolControlSystem.LocalizedText.GUIStrings.IdentificationAbbreviation, info, callback).Launch();
                },
                () => FxLatchIdVM.PreConditionCheck(info)));

            // These three items are added last, so in standalone mode they appear after the Fx
            // items.
            if (!launchedFromCombinedHardwareScreen)
            {
                mMenuOptionsCollection.Add(MainMenuItemFactory.CreateUserScanDiagnosticsWrappedAccessMenuItem(info));
                // Unlike its neighbours, this item comes from MenuItemFactory rather than
                // MainMenuItemFactory.
                mMenuOptionsCollection.Add(MenuItemFactory.CreateAllowRemoteSupportItem(info));
                mMenuOptionsCollection.Add(MainMenuItemFactory.CreateForceReinitItem(info));
            }
        }
        #endregion Construct
    }

}
