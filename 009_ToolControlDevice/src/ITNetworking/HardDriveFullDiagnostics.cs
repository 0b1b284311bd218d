/*
 * Measures free space on the fixed C: drive and offers an elevated cleanup through
 * DeviceConfig.exe. Two public entry points share one routine. The automatic check prompts only
 * when the free percentage is below a threshold. The manual check always shows the current
 * percentage next to a clean button. Both lead to the same response handler, which launches the
 * cleanup and saves an event; they differ only in whether a declined prompt is saved.
 */
using ToolControlGUI.Shared.SelectorButtons;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.EventLog.Events.Device;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System;
using LocalizedText = ToolControlSystem.LocalizedText;
using Enums = ToolControlSystem.Enums;

namespace ToolControlDevice.ITNetworking
{
    public class HardDriveFullDiagnostics
    {
        /// <summary>
        /// Silent unless free space falls below the threshold; a missing C: drive is only logged
        /// here.
        /// </summary>
        public static void CheckDrivePromptIfLow(IDeviceInfo deviceInfo, float minimumFreeSpacePercentage, bool suppressSimulatorRepair = true)
        {
            CheckAndCleanDrive(deviceInfo, minimumFreeSpacePercentage, false,suppressSimulatorRepair);
        }
        /// <summary>
        /// Uses threshold 0 with UI prompts on, so the percentage is shown in a dialog whatever its
        /// value and the simulator suppression never applies.
        /// </summary>
        public static void CheckAndPromptToCleanDrive(IDeviceInfo deviceInfo)
        {
            CheckAndCleanDrive(deviceInfo, 0, true, false);
        }
        private static void CheckAndCleanDrive(IDeviceInfo deviceInfo, float minimumFreeSpacePercentage, bool showUIPrompts = false, bool suppressSimulatorRepair = true)
        {
            Common.Log.Write("Checking hard disk usage");
            string driveName = "C:\\";
            // Matches the root name case-insensitively and also requires DriveType.Fixed, so a C:
            // drive not reported as fixed counts as not found.
            var drive =DriveInfo.GetDrives().Where(di => di.DriveType == DriveType.Fixed && string.Equals(di.Name,driveName,StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (drive == null)
            {
                Common.Log.Write(Common.Log.Type.Error, string.Format("Target drive {0} not found",driveName));
                if (showUIPrompts)
                {
                    new ErrorMessageOverlayVM(new ConditionInfo(Enums.ConditionCodes.SetNullObject, Enums.ConditionLocations.HardDriveFullDiagnostics_Drive, string.Format("{0} not found",driveName)),deviceInfo).Launch();
                }
            }
            else
            {
                // For example, 40 GB available out of 200 GB total gives 20.0. AvailableFreeSpace
                // respects the current user's disk quota, so it can be lower than the drive's
                // total free space.
                float freeSpacePercentage = drive.AvailableFreeSpace / (float)drive.TotalSize * 100.0f;
                Common.Log.Write(string.Format("{0} has {1:0.0}% free space available, minimum specified is {2:0.0}%",drive,freeSpacePercentage,minimumFreeSpacePercentage));
                if (showUIPrompts)
                {
                    new DialogOverlayVM(drive.ToString() + ": " + freeSpacePercentage.ToString("0.0") + "% " +  LocalizedText.GUIStrings.HardDriveFreeSpace, deviceInfo,
                        (isExecuting) =>
                        {
                            OnElevateToCleanHardDriveSpaceResponse(isExecuting, false, deviceInfo);
                        },
                        LocalizedText.GUIStrings.HardDriveClean,
                        LocalizedText.GUIStrings.Cancel).Launch();
                }
                else
                {
                    // The comparison is strictly less than: with a threshold of 10.0, a drive at
                    // exactly 10.0 percent raises no prompt.
                    if (freeSpacePercentage < minimumFreeSpacePercentage)
                    {
                        if (((deviceInfo.HardwareLayer?.IsSimulatedHardware ?? false) || Debugger.IsAttached) && suppressSimulatorRepair)
                        {
                            Common.Log.Write("Not notifying user of full hard disk settings due to emulator/debugger");
                            // Unlike the cache check, this notice appears every time the automatic
                            // prompt is suppressed, not only on request.
                            new MessageOverlayVM(LocalizedText.GUIStrings.CheckFailed + ": " + LocalizedText.GUIStrings.HardDriveFreeSpace + "\n" +
                                LocalizedText.GUIStrings.Diagnostics + ": " + LocalizedText.GUIStrings.DisabledForEmulator, deviceInfo).Launch();
                        }
                        else
                        {
                            new DiagnosticsButtonDialogVM(deviceInfo, new ConditionInfo(Enums.ConditionCodes.InvalidOrObsoleteOperation, Enums.ConditionLocations.HardDriveFullDiagnostics_Drive, null),
                                LocalizedText.GUIStrings.CheckFailed + ": " + LocalizedText.GUIStrings.HardDriveFreeSpace + ".\n" + LocalizedText.GUIStrings.HardDriveCleanWarning,
                                LocalizedText.GUIStrings.HardDriveClean + "\n(🛡" + LocalizedText.GUIStrings.Elevated + ")",
                                LocalizedText.GUIStrings.Ignore,
                                LocalizedText.GUIStrings.Cancel,
                                false,
                                r => { OnElevateToCleanHardDriveSpaceResponse(r, true, deviceInfo); }).Launch();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// logIfDeclined is true only for the automatic low-space prompt. Declining the manual
        /// dialog therefore writes the warning to the log but saves no event.
        /// </summary>
        private static void OnElevateToCleanHardDriveSpaceResponse(bool? isExecuting, bool logIfDeclined, IDeviceInfo deviceInfo)
        {
            if (isExecuting == true)
            {
                Common.Log.Write("Launching elevated DeviceConfig.exe process to clean hard drive space");
                ExceptionHelper.ExceptionHandlerErrorCallback(Enums.ConditionLocations.HardDriveFullDiagnostics_OnElevateToClean, (ci) =>
                {
                    new ErrorMessageOverlayVM(ci, deviceInfo).Launch();
                    deviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DeviceHardDriveSpaceCleanFailed(deviceInfo.EventInfo, ci.Condition.ToString()));
                }, () =>
                {
                    // Passes -clean -s with a hidden window; unlike the cache repair, no restart
                    // notice follows.
                    OperatingSystemProcessHelper.LaunchElevatedProcess("DeviceConfig.exe", "-clean -s", true, ProcessWindowStyle.Hidden);
                    deviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DeviceHardDriveSpaceCleaned(deviceInfo.EventInfo));
                });
            }
            else
            {
                Common.Log.Write(Common.Log.Type.Warning, "User selected to ignore hard drive full prompt");
                if (logIfDeclined == true)
                {
                    deviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DeviceHardDriveSpaceIgnored(deviceInfo.EventInfo));
                }
            }
        }
    }
}
