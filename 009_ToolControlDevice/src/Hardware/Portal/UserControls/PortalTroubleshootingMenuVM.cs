using System;
using ToolControlDevice.Hardware.Portal.Diagnostics;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlGUI;
using ToolControlSystem.Enums;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Portal.UserControls
{
    public class PortalTroubleshootingMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        /// <summary>
        /// Portal diagnostics and badge reader setup need Diagnostics permission; the other entries
        /// use their factories' own access rules.
        /// </summary>
        public PortalTroubleshootingMenuVM(IDeviceInfo info, PortalHardware portalHardware) : base(info, GUIStrings.Troubleshooting, null)
        {
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.Diagnostics, info, Permissions.Diagnostics, ConditionLocations.DiagnosticsTestWindow,
                (cb) => new PortalDiagnosticsVM(info, portalHardware, cb).Launch()));

            mMenuOptionsCollection.Add(GetBadgeReaderSetupMenuButton(info, null));

            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateServiceDiagnosticsWrappedAccessMenuItem(info));

            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateUserScanDiagnosticsWrappedAccessMenuItem(info));

            mMenuOptionsCollection.Add(MenuItemFactory.CreateAllowRemoteSupportItem(info));

            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateForceReinitItem(info));
        }

        /// <summary>
        /// Also used outside this menu, when initialization finds the badge scanners need setup;
        /// setupComplete runs after the setup screen closes.
        /// </summary>
        public static IMenuButtonProvider GetBadgeReaderSetupMenuButton(IDeviceInfo info, Action setupComplete)
        {
            return new MenuItemWrappedAccess(GUIStrings.Diagnostics + ": " + GUIStrings.BadgeScanner, info, Permissions.Diagnostics,
                ConditionLocations.DiagnosticsForBadgeScannerSetup,
                (cb) => new PortalBadgeReaderSetupVM(info, x =>
                {
                    cb?.Invoke(x);
                    setupComplete?.Invoke();
                }).Launch());
        }
    }
}
