/*
 * Builds the locker troubleshooting menu. It shows RFID reader information and offers two
 * developer-only tools that use the locker hardware layer: the antenna test and lock diagnostics.
 * It also adds shared items for service diagnostics, user scan diagnostics, remote support and
 * forced reinitialisation. Reader info opens a text overlay, or a "not available" line when no
 * reader interface exists.
 */
using Common;
using ToolControlDevice.OverlayControls;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlGUI;
using ToolControlSystem.Enums;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    public class LockerTroubleshootingMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        private readonly ILockerHAL mHAL;
        public LockerTroubleshootingMenuVM(IDeviceInfo info, ILockerHAL lockerHwAbstractionLayer) : base(info, GUIStrings.Troubleshooting, null)
        {
            mHAL = lockerHwAbstractionLayer;

            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.Info + ": " + GUIStrings.RfidReader, () => ReaderInfoSelected(), ConditionLocations.LabelPrinterInformationMenuItem, 
                info, false, false));

            // MenuItemWrappedAccess gates the item on Permissions.Developer and passes its
            // callback into the launched view model. LockDiagnosticsVM invokes that callback when
            // it finishes.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(EnumStrings.LogActions_RfidAntennaTest, info, Permissions.Developer, ConditionLocations.DiagnosticsTestWindow,
                (cb) => new AntennaTestVM(info, mHAL, cb).Launch()));

            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.Lock + ": " + GUIStrings.Diagnostics, info, Permissions.Developer, 
                ConditionLocations.LockControl, (cb) => new LockDiagnosticsVM(info, mHAL, cb).Launch()));

            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateServiceDiagnosticsWrappedAccessMenuItem(info));

            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateUserScanDiagnosticsWrappedAccessMenuItem(info));

            mMenuOptionsCollection.Add(MenuItemFactory.CreateAllowRemoteSupportItem(info));

            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateForceReinitItem(info));
        }

        private void ReaderInfoSelected()
        {
            var title = GUIStrings.Info + ": " + GUIStrings.RfidReader;
            // If the hardware layer or its reader interface is missing, fixed "not available" text
            // is shown instead of querying the reader.
            var value = mHAL?.TagReaderInterface == null ? $"{GUIStrings.RfidReader}: {GUIStrings.NotAvailable}" : mHAL.TagReaderInterface.GetReaderInfo();
            new DiagnosticsTextVM(title, value, Info).Launch();
        }
    }
}
