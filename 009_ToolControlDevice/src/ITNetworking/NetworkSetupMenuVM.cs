/*
 * Builds the network setup submenu. Which entries appear depends on the GUI type, on whether a
 * service computer name is configured for time sync, and on whether the menu was opened at
 * startup. The lockboard Pi entry appears only outside startup and only when the hardware
 * interface is a ToolboxHardware whose IsLockboardPi is true. Actions start Windows tools or
 * DeviceConfig.exe with elevation, or, after confirmation, toggle a device parameter stored in the
 * database.
 */
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Net.Sockets;
using System.Windows;
using Diagnostics = ToolControlSystem.EventLog.Events.Device.DiagnosticsLogBuilder;

namespace ToolControlDevice.ITNetworking
{
    public class NetworkSetupMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        /// <summary>
        /// A null titleOverride falls back to the NetworkSetup title, and callback is passed
        /// through to the base class.
        /// </summary>
        public NetworkSetupMenuVM(IDeviceInfo info, bool launchedAtStartup = false, Action callback = null, string titleOverride = null)
            : base(info, titleOverride ?? ToolControlSystem.LocalizedText.GUIStrings.NetworkSetup, callback)
        {
            if (mDeviceInfo.GuiType.SupportsInternalNetworkConfigMenuOption())
            {
                mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.InternalNetwork + " (" + ToolControlSystem.LocalizedText.GUIStrings.Elevated + ")", InternalNetworkSetup, ToolControlSystem.Enums.ConditionLocations.NetworkConfigureAssistantLaunchFailed, info, false, true));
            }
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.Network_Sharing, NetworkAndSharingCenter, ToolControlSystem.Enums.ConditionLocations.NetworkAndSharingCenterLaunchFailed, info));
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.WindowsDeviceManager + " (" + ToolControlSystem.LocalizedText.GUIStrings.Elevated + ")", DeviceManagerElevated, ToolControlSystem.Enums.ConditionLocations.DeviceManagerLaunchFailed, info, false, true));
            mMenuOptionsCollection.Add(OverlayControls.Menu.MainMenuItemFactory.CreateDateTimeItem(info, launchedAtStartup));
            // A null mDeviceInfo or DeviceParameters skips the time sync item, and so does a null
            // ComputerName.
            if (mDeviceInfo?.DeviceParameters?.ServiceConnectionParams.ComputerName != null)
            {
                mMenuOptionsCollection.Add(OverlayControls.Menu.MainMenuItemFactory.CreateTimeSyncItem(info,
                    mDeviceInfo.DeviceParameters.ServiceConnectionParams.ComputerName));
            }

            if (!launchedAtStartup)
            {
                // The pattern match fails when any link in the chain is null, so the Pi item is
                // simply not added.
                if (mDeviceInfo?.HardwareLayer?.HardwareInterface is ToolControlDevice.Hardware.Toolbox.ToolboxHardware toolbox
                    && toolbox.IsLockboardPi)
                {
                    mMenuOptionsCollection.Add(new MainMenuItem(
                        $"{ToolControlSystem.LocalizedText.GUIStrings.LockBoardPi} ({ToolControlSystem.LocalizedText.GUIStrings.NetworkSetup})",
                        LockboardPiNetworkSetup, ToolControlSystem.Enums.ConditionLocations.ShowTestOutputLockboardNetworkSetup, info));
                }
            }
        }

        private void NetworkAndSharingCenter()
        {
            // control.exe with /name Microsoft.NetworkAndSharingCenter opens the Windows Network
            // and Sharing Center.
            OperatingSystemProcessHelper.LaunchNormalProcess("control.exe", "/name Microsoft.NetworkAndSharingCenter", false,
                    ProcessWindowStyle.Normal);
        }

        private void DeviceManagerElevated()
        {
            // devmgmt.msc is the Device Manager console snap-in.
            OperatingSystemProcessHelper.LaunchElevatedProcess("devmgmt.msc", null, false, ProcessWindowStyle.Normal);
        }

        private void InternalNetworkSetup()
        {
            // The first lambda handles failures: it shows an error overlay and saves a
            // launch-failed event with the condition text. The second lambda saves the launched
            // event only after LaunchElevatedProcess has returned.
            ExceptionHelper.ExceptionHandlerErrorCallback(ToolControlSystem.Enums.ConditionLocations.NetworkConfigureAssistantLaunchFailed, ci => {
                new ErrorMessageOverlayVM(ci, mDeviceInfo).Launch();
                mDeviceInfo.SaveEventLogToDatabase(
                    Diagnostics.DeviceInternalNetworkConfigureLaunchFailed(mDeviceInfo.EventInfo, ci.Condition.ToString()));
            },
            () => {
                // ?? binds tighter than ?:, so this reads (IsSimulatedHardware ??
                // Debugger.IsAttached) ? "-test" : "-network". With HardwareLayer null and no
                // debugger attached, the result is "-network". Simulated hardware gives "-test".
                string configArgument = mDeviceInfo?.HardwareLayer?.IsSimulatedHardware
                    ?? Debugger.IsAttached
                    ? "-test"
                    : "-network";
                // This produces arguments such as "-network -s" or "-test -s".
                OperatingSystemProcessHelper.LaunchElevatedProcess("DeviceConfig.exe", $"{configArgument} -s",
                    true, ProcessWindowStyle.Hidden);
                mDeviceInfo.SaveEventLogToDatabase(Diagnostics.DeviceInternalNetworkConfigureLaunched(mDeviceInfo.EventInfo));
            });
        }

        /// <summary>
        /// The dialog wording depends on whether ForceWindowsPiNetworkSetup is already set. On
        /// confirmation the flag is inverted and written to the database first. The in-memory
        /// parameter changes only if that write does not throw, and the final instructions appear
        /// only when the flag is being switched on.
        /// </summary>
        private void LockboardPiNetworkSetup()
        {
            new DialogOverlayVM(
                mDeviceInfo.DeviceParameters.ForceWindowsPiNetworkSetup ? ToolControlSystem.LocalizedText.GUIStrings.LockboardNetworkSetupAlreadyActive : ToolControlSystem.LocalizedText.GUIStrings.LockboardNetworkSetupActivationWarning,
                mDeviceInfo, (x) =>
                {
                    if (x)
                    {
                        bool forceSetup = !mDeviceInfo.DeviceParameters.ForceWindowsPiNetworkSetup;

                        ExceptionHelper.ExceptionDisplayHandler(ToolControlSystem.Enums.ConditionLocations.ShowTestOutputLockboardNetworkSetup, mDeviceInfo, () =>
                        {
                            // The using block disposes the connection even when
                            // UpdateSingleParameter throws.
                            using (DbConnection cn = Database.DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                            {
                                cn.Open();
                                Database.Update.DeviceParametersDb d = new Database.Update.DeviceParametersDb(cn);
                                d.UpdateSingleParameter(ToolControlSystem.Enums.ParameterNamesDevice.ForceWindowsPiNetworkSetup, null, null, null, null, forceSetup);
                            }

                            mDeviceInfo.DeviceParameters.ForceWindowsPiNetworkSetup = forceSetup;

                            if (forceSetup)
                            {
                                new MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.LockboardNetworkSetupActivationFinalInstructions, mDeviceInfo, null, 0, false, false).Launch();
                            }
                        }, null);
                    }
                }, 0, false, 28d
            ).Launch();
        }
    }
}
