/*
 * Builds the system changes menu for a locker hub device. It adds up to four entries: a service
 * connection button (left out when launched from the combined hardware screen), door
 * configuration, compartment editing and tool import. Both wrapped entries built here require the
 * SystemSetup permission and use FxConfigurationSelectVM.PreConditionCheck on the same hardware as
 * their precondition. The door button comes from a public static method, so other menus can build
 * the same entry.
 */
using Database;
using Database.DisplayClasses;
using GuiShared.ViewModels;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlDevice.Hardware.Compartments;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.Hardware.LockerHub.CompartmentEdit;
using ToolControlGUI;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    class LockerHubSystemChangesMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        private readonly ILockerHubMainHw mLockerHubHardware;

        public LockerHubSystemChangesMenuVM(IDeviceInfo info, ILockerHubMainHw lockerHubHardware, bool launchedFromCombinedHardwareScreen) : base(info, GUIStrings.SystemChanges)
        {
            mLockerHubHardware = lockerHubHardware;
            // When launched from the combined hardware screen, this menu does not offer the
            // service connection button.
            if (!launchedFromCombinedHardwareScreen)
                mMenuOptionsCollection.Add(MainMenuVM.GetChangeServiceConnectionMenuButton(info));

            mMenuOptionsCollection.Add(GetDoorConfigurationButton(info, mLockerHubHardware));
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.EditCompartment, info, Permissions.SystemSetup, ConditionLocations.LockersHubEditCompartment,
                cb =>
                {
                    ToolDisplayCache cache;
                    // The connection stays open only while the cache is built; the using block
                    // closes it before the edit process starts, so the process receives only the
                    // cache.
                    using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
                    {
                        dbConnection.Open();
                        cache = new ToolDisplayCache(dbConnection, info.UserDefinedFieldCache);
                    }

                    // A locker hub compartment address selector is passed to the edit process.
                    ICompartmentAddressSelector cas = new CompartmentAddressSelectorLockerHub(info);
                    new CompartmentEditProcessVM(info, cache, cb, null, true, cas).Start();
                }, () => FxConfigurationSelectVM.PreConditionCheck(lockerHubHardware)));

            mMenuOptionsCollection.Add(MainMenuVM.GetImportToolsMenuButton(info));
        }

        public static IMenuButtonProvider GetDoorConfigurationButton(IDeviceInfo info, ILockerHubMainHw lockerHubHardware)
        {
            // A null localized label becomes an empty string, so the button always gets a non-null
            // caption.
            return new MenuItemWrappedAccess(GUIStrings.ToolReturnDoorConfiguration ?? "",
                info, Permissions.SystemSetup, ConditionLocations.LockersHubConfigureDoors,
                cb => new FxConfigurationSelectVM(info, lockerHubHardware, cb).Launch(),
                () => FxConfigurationSelectVM.PreConditionCheck(lockerHubHardware));
        }
    }
}
