/*
 * Static factory for main-menu entries: date/time settings, NTP time sync, service-connection and
 * user-scan diagnostics, forced hardware reinitialisation and TorqCheck diagnostics. The
 * diagnostics and reinitialise entries are MenuItemWrappedAccess objects built from a required
 * permission and a launcher that receives a callback cb. Each launcher either passes cb to the
 * overlay it opens or invokes cb itself. Date/time and time sync are plain MainMenuItem entries;
 * time sync is flagged as needing elevation.
 */
using System;
using System.Diagnostics;
using GuiShared;
using GuiShared.Device;
using GuiShared.ViewModels;
using ToolControlDevice.ITNetworking;
using ToolControlDevice.ServiceInterface;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;

namespace ToolControlDevice.OverlayControls.Menu
{
    public static class MainMenuItemFactory
    {
        /// <summary>
        /// Both branches open the Windows Date and Time control panel applet. The bypass branch
        /// uses the constructor without a permission, and the other branch requires
        /// Permissions.ManageDatetime.
        /// </summary>
        public static MainMenuItem CreateDateTimeItem(IDeviceInfoBase info, bool bypassPermissionCheck = false)
        {
            if (bypassPermissionCheck)
            {
                return new MainMenuItem(
                   ToolControlSystem.LocalizedText.GUIStrings.DateTime,
                   () => OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(new ProcessStartInfo("timedate.cpl"), ConditionLocations.DateTimeMenuItem),
                   ConditionLocations.DateTimeMenuItem,
                   info,
                   false);
            }
            else
            {
                return new MainMenuItem(
                    ToolControlSystem.LocalizedText.GUIStrings.DateTime,
                    Permissions.ManageDatetime,
                    info,
                    () => OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(new ProcessStartInfo("timedate.cpl"), ConditionLocations.DateTimeMenuItem),
                    ConditionLocations.DateTimeMenuItem,
                    false);
            }
        }

        public static MainMenuItem CreateTimeSyncItem(
            ToolControlDevice.IDeviceInfo info,
            string serverName)
        {
            // The label is the localized time-sync text followed by the localized elevated marker
            // in parentheses.
            return new MainMenuItem(
                $"{ToolControlSystem.LocalizedText.GUIStrings.TimeSyncButton} ({ToolControlSystem.LocalizedText.GUIStrings.Elevated})",
                () => TimeSyncer.ConfigureNtpServerClientWithPrompt(info, serverName),
                ConditionLocations.TimeSyncMenuItem,
                info,
                requiresElevation: true);
        }

        public static MenuItemWrappedAccess CreateServiceDiagnosticsWrappedAccessMenuItem(
            ToolControlDevice.IDeviceInfo info)
        {
            Permissions requiredPermission = Permissions.Diagnostics;

            return new MenuItemWrappedAccess(
                $"{ToolControlSystem.LocalizedText.GUIStrings.ServiceConnection}: {ToolControlSystem.LocalizedText.GUIStrings.Diagnostics}",
                info,
                requiredPermission,
                ConditionLocations.DiagnosticsMainMenuVM_ServiceConnectDiagnostics,
                cb => new GuiShared.Diagnostics.ServiceConnectDiagnosticsVM(
                        info,
                        () => new NetworkSetupMenuVM(info, false, null, null).Launch(),
                        null,
                        cb,
                        ToolStatuses.DeviceOffline)
                    .Launch()
            );
        }

        public static MainMenuItem CreateForceReinitItem(IDeviceInfo info)
        {
            Permissions requiredPermission = Permissions.Diagnostics;

            return new MenuItemWrappedAccess(
                ToolControlSystem.LocalizedText.GUIStrings.ForceHardwareReinitialize,
                info,
                requiredPermission,
                ConditionLocations.DiagnosticsMainMenuVM_ForceReinitialize,
                cb =>
                {
                    // cb is invoked with null whether or not logging or reinitialisation throws,
                    // and any exception still propagates afterwards.
                    try
                    {
                        // The event is saved before reinitialising, so the record exists even if
                        // Reinitialize throws.
                        info.SaveEventLogToDatabase(
                            DiagnosticsLogBuilder.HardwareReinitForced(info.EventInfo));

                        // With no hardware layer nothing is reinitialised, but the event is still
                        // logged and cb still runs.
                        info.HardwareLayer?.Reinitialize();
                    }
                    finally
                    {
                        cb?.Invoke(null);
                    }
                }
            );
        }

        public static MainMenuItem CreateTorqCheckDiagnostics(IDeviceInfo info)
        {
            // The TorqCheck view model is shown inside a generic StandardOverlayVM with a fixed
            // title, and cb is passed as the overlay's last argument.
            return new MenuItemWrappedAccess(
                "TorqCheck",
                info,
                Permissions.Diagnostics,
                ConditionLocations.DiagnosticsMainMenuVM_TorqCheckDiagnostics,
                cb => new StandardOverlayVM(
                            info,
                            "TorqCheck Diagnostics",
                            new Hardware.TorqCheck.DiagnosticsVM(info),
                            false,
                            HelpMenuKey.Undefined,
                            false,
                            0,
                            true,
                            cb)
                        .Launch()
            );
        }

        /// <summary>
        /// Unlike the service diagnostics item, this one needs only IDeviceInfoBase, and cb goes
        /// straight to the user-scan diagnostics overlay.
        /// </summary>
        public static MenuItemWrappedAccess CreateUserScanDiagnosticsWrappedAccessMenuItem(
            IDeviceInfoBase info)
        {
            Permissions requiredPermission = Permissions.Diagnostics;

            return new MenuItemWrappedAccess(
                $"{ToolControlSystem.LocalizedText.GUIStrings.Diagnostics}: {ToolControlSystem.LocalizedText.GUIStrings.UserScanInputs}",
                info,
                requiredPermission,
                ConditionLocations.DiagnosticsMainMenuVM_UserScanInputsDiagnostics,
                cb => new GuiShared.Diagnostics.UserScanDiagnosticsVM(
                        info,
                        cb)
                    .Launch()
            );
        }
    }
}
