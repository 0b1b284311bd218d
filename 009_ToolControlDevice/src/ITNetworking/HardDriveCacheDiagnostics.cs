/*
 * Runs the hard disk write cache check and turns its result into user feedback. A passing check is
 * only logged unless a confirmation is requested. A failing check is either just noted on
 * simulated hardware or under a debugger, or offered to the user as an elevated repair through
 * DeviceConfig.exe. The user's answer decides which diagnostics event is saved to the database.
 */
using ToolControlGUI.Shared.SelectorButtons;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.EventLog.Events.Device;
using System.Diagnostics;
using LocalizedText = ToolControlSystem.LocalizedText;
using Enums = ToolControlSystem.Enums;

namespace ToolControlDevice.ITNetworking
{
    public class HardDriveCacheDiagnostics
    {
        /// <summary>
        /// showMessageForNoAction only controls the messages for the pass case and the suppressed
        /// case; the repair dialog after a real failure appears regardless. Passing false for
        /// suppressSimulatorRepair lets that dialog appear even on simulated hardware or with a
        /// debugger attached.
        /// </summary>
        public static void CheckAndRepairCache(IDeviceInfo deviceInfo, bool showMessageForNoAction = false, bool suppressSimulatorRepair = true)
        {
            Common.Log.Write("Checking for hard disk write cache disabled");
            if (HardDiskCacheChecker.CheckForCorrectHardDiskWriteCacheSettings())
            {
                Common.Log.Write("Confirmed hard disk write cache settings ok");
                if (showMessageForNoAction)
                {
                    new MessageOverlayVM(LocalizedText.GUIStrings.Confirmed + ": " + LocalizedText.GUIStrings.HardDriveCacheSettings, deviceInfo).Launch();
                }

            }
            else
            {
                // A missing hardware layer counts as not simulated, so only an attached debugger
                // can suppress the dialog then.
                if (((deviceInfo.HardwareLayer?.IsSimulatedHardware ?? false) || Debugger.IsAttached) && suppressSimulatorRepair)
                {
                    Common.Log.Write("Not notifying user of hard disk cache settings due to emulator/debugger");
                    if (showMessageForNoAction)
                    {
                        new MessageOverlayVM(LocalizedText.GUIStrings.CheckFailed + ": " + LocalizedText.GUIStrings.HardDriveCacheSettings + "\n" +
                            LocalizedText.GUIStrings.Diagnostics + ": " + LocalizedText.GUIStrings.DisabledForEmulator, deviceInfo).Launch();
                    }
                }
                else
                {
                    new DiagnosticsButtonDialogVM(deviceInfo, new ConditionInfo(Enums.ConditionCodes.MethodDebugBreak, Enums.ConditionLocations.DeviceBuild_HardDriveCacheOptimalSetting, null),
                        LocalizedText.GUIStrings.CheckFailed + ": " + LocalizedText.GUIStrings.HardDriveCacheSettings + ".\n" + LocalizedText.GUIStrings.HardDriveCacheWarning,
                        LocalizedText.GUIStrings.Change + " " + LocalizedText.GUIStrings.HardDriveCacheSettings + "\n(🛡" + LocalizedText.GUIStrings.Elevated + ")",
                        LocalizedText.GUIStrings.Ignore,
                        LocalizedText.GUIStrings.Cancel,
                        false,
                        r => { OnElevateToChangeHardDriveCacheSettingsResponse(r, deviceInfo); }).Launch();
                }
            }
        }
        /// <summary>
        /// Only a true response runs the repair; false and null are both logged and saved as
        /// ignored.
        /// </summary>
        private static void OnElevateToChangeHardDriveCacheSettingsResponse(bool? isExecuting, IDeviceInfo deviceInfo)
        {
            if (isExecuting == true)
            {
                Common.Log.Write("Launching elevated DeviceConfig.exe process to change hard drive disk cache settings");
                // The first lambda receives a condition info, shows it in an error overlay and
                // saves a failed event. The second lambda launches the tool and, once the launch
                // call returns, saves a succeeded event and asks for a restart.
                ExceptionHelper.ExceptionHandlerErrorCallback(Enums.ConditionLocations.DeviceBuild_HardDriveWriteCacheConfigure, (ci) =>
                {
                    new ErrorMessageOverlayVM(ci, deviceInfo).Launch();
                    deviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DeviceHardDriveCacheRepairFailed(deviceInfo.EventInfo, ci.Condition.ToString()));
                }, ()=>
                {
                    // Passes -disk -s to DeviceConfig.exe and starts it with a hidden window.
                    OperatingSystemProcessHelper.LaunchElevatedProcess("DeviceConfig.exe", "-disk -s", true, ProcessWindowStyle.Hidden);
                    deviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DeviceHardDriveCacheRepairSucceeded(deviceInfo.EventInfo));
                    new MessageOverlayVM("Restart required for changes to take effect.", deviceInfo).Launch();
                });
            }
            else
            {
                Common.Log.Write(Common.Log.Type.Warning, "User selected to ignore hard drive disk cache settings prompt");
                deviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DeviceHardDriveCacheIgnored(deviceInfo.EventInfo));
            }
        }
    }
}
