/*
 * Builds the IT tools menu for a device: the constructor appends entries to mMenuOptionsCollection
 * in the order written, most of them a MainMenuItem that pairs a label, a permission level, an
 * action and a condition location for failures. Several entries are added only when the device's
 * GUI type or application type allows them, so the menu differs between device kinds. Actions
 * start Windows tools through OperatingSystemProcessHelper, open other overlay view models, or
 * call the private helpers below. The public static helpers build the network info button, pick
 * the printer editor for a GUI type and open the display orientation dialog, so other menus can
 * use them too.
 */
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware;
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ToolControlDevice.Printer;
using ToolControlSystem.Enums;
using System.Collections.Generic;
using ToolControlGUI;
using System.Windows.Controls;
using ToolControlDevice.OverlayControls;

namespace ToolControlDevice.ITNetworking
{
    public class ITControlsMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        /// <summary>
        /// The base class gets a parameterless callback that calls finishedCallback with null; the
        /// ?. lets callers pass a null callback.
        /// </summary>
        public ITControlsMenuVM(IDeviceInfo info, Action<object> finishedCallback) 
            : base(info, ToolControlSystem.LocalizedText.GUIStrings.ITMenu, () => finishedCallback?.Invoke(null))
        {
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.WindowsExplorer, Permissions.MasterAccess, info,
                new Action(() => OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(
                new ProcessStartInfo("explorer.exe"), ConditionLocations.WindowsExplorerLaunchFailed)),
                    ConditionLocations.WindowsExplorerLaunchFailed));
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.TaskManager, Permissions.MasterAccess, info,
                () => OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(new ProcessStartInfo("taskmgr.exe"), ConditionLocations.TaskManagerLaunchFailed),
                ConditionLocations.TaskManagerLaunchFailed));
            // Network setup and the hard drive cache check are offered only on GUI types for which
            // DoesGuiTypeSoftwareControlOS is true.
            if (mDeviceInfo.GuiType.DoesGuiTypeSoftwareControlOS())
            {
                mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.NetworkSetup, Permissions.MasterAccess, info,
                    () => new NetworkSetupMenuVM(info)
                    .Launch(),
                    ConditionLocations.NetworkSetupLaunchFailed));
                mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.HardDriveCacheSettings, Permissions.MasterAccess, info,
                    () => HardDriveCacheDiagnostics.CheckAndRepairCache(info, true, true),
                    ConditionLocations.HardDriveCacheCheckAttempt));
            }
            mMenuOptionsCollection.Add(OverlayControls.Menu.MainMenuItemFactory.CreateDateTimeItem(info));
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.SystemProperties, Permissions.MasterAccess, info,
                () => OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(new ProcessStartInfo("sysdm.cpl"), ConditionLocations.SystemPropertiesLaunchFailed),
                ConditionLocations.SystemPropertiesLaunchFailed));
            // This entry asks for Permissions.Elevated rather than MasterAccess, and ViewLogFile
            // catches and reports its own errors.
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.LogFileView, Permissions.Elevated, info,
                () => ViewLogFile(), 
                ConditionLocations.LogViewerLaunchFailed));
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.CardReaderConfig, Permissions.MasterAccess, info,
                () => LaunchCardReaderConfig(),
                ConditionLocations.BadgeReaderLaunchFailed));
            // Touchscreen calibration is added only for GUI types with an eGalax touchscreen, and
            // it is the one entry that uses Permissions.NoAccess.
            if (mDeviceInfo.GuiType.Has_eGalaxTouchscreen())
            {
                mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.TouchScreenCalibrate, Permissions.NoAccess, info,
                    () => LaunchTouchScreenCalibration(),
                    ConditionLocations.EGalaxTouchScreenLaunchFailed));
            }
            // LaunchPrinterConfig checks this same condition again when the item runs.
            if (mDeviceInfo.GuiType.SupportsPrinterConfig() && mDeviceInfo.GuiType.HasDeviceDb())
            {
                mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.Printers, Permissions.MasterAccess, info,
                    () => LaunchPrinterConfig(),
                    ConditionLocations.HasDeviceDb));
            }
            // The same static helper builds this button for any other menu that calls it.
            mMenuOptionsCollection.Add(GetNetworkInfoMenuButton(mDeviceInfo));
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.SystemInfo, Permissions.MasterAccess, info,
                () => new ToolControlDevice.OverlayControls.ShowTestOutputVM(info, ToolControlSystem.LocalizedText.GUIStrings.SystemInfo, Common.NetworkHelper.GetSystemInfo,
                    ConditionLocations.SoftwareInfoLaunchFailed).Launch(), ConditionLocations.SystemInfoLaunchFailed));
            if (mDeviceInfo.GuiType.SupportsWirelessNetworkMenuOption())
            {
                mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.WirelessInfo, Permissions.MasterAccess, info,
                    () => new ShowTestOutputVM(mDeviceInfo, ToolControlSystem.LocalizedText.GUIStrings.WirelessInfo, () => Common.NetworkHelper.GetWirelessConfigOutput(true),
                    ConditionLocations.AdvancedMenuTabItemIsVisible).Launch(), ConditionLocations.NetworkInformationLaunchFailed));
            }
            // The orientation fix is offered for portrait displays and for the LabProfiler
            // application whatever its display.
            if (mDeviceInfo.GuiType.DisplayIsPortraitMode() || mDeviceInfo.ApplicationType == GuiShared.ApplicationTypes.LabProfiler)
            {
                mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.MonitorFixMenuLabel, Permissions.MasterAccess, info,
                    () => LaunchMonitorOrientationRotateDialog(info, null), ConditionLocations.MonitorFixLaunchFailed));
            }
            // PowerShell's Start-Process with -Verb RunAs asks Windows to start cmd with
            // administrator rights, so the elevation prompt belongs to that new cmd process.
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.CmdWindow + " (" + ToolControlSystem.LocalizedText.GUIStrings.Elevated + ")", Permissions.MasterAccess, info,
                () => Common.NetworkHelper.ExecuteProcess("powershell.exe", "-Command \"Start-Process cmd -Verb RunAs\""),
                ConditionLocations.CmdElevatedLaunchFailed, false, true));
        }

        /// <summary>
        /// Lets the user pick a log file and opens it. An empty or null path means the dialog was
        /// cancelled. Any exception that reaches this method is logged and shown in an error
        /// overlay and does not propagate to the menu.
        /// </summary>
        private void ViewLogFile()
        {
            try
            {
                // The dialog method is run through ThreadHelper instead of being called directly,
                // because that method expects the UI thread.
                string path = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(GetLogFileNameDialogMustBeOnUiThread);
                if (string.IsNullOrEmpty(path))
                {
                    Log.Write("User canceled log file selection");
                }
                else
                {
                    Log.Write($"User selected log file {path}");
                    // The chosen file path is passed as the process target.
                    OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(ConditionLocations.LogViewerLaunchFailed, path);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                new ErrorMessageOverlayVM(new ToolControlSystem.ConditionInfo(ConditionCodes.Failed, ConditionLocations.LogViewerLaunchFailed, ex.Message), Info).Launch();
            }
        }

        /// <summary>
        /// The dialog preselects the current log's name and folder. When Log.GetCurrentLog returns
        /// null, the file name is empty and the folder comes from FileTypesLocator for
        /// FileTypes.Log.
        /// </summary>
        private string GetLogFileNameDialogMustBeOnUiThread()
        {
            FileInfo currentLog = Log.GetCurrentLog();
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                FileName = currentLog == null ? "" : currentLog.Name,
                DefaultExt = ".log",
                Filter = "Log files (.log)|*.log",
                InitialDirectory = currentLog == null ? new ToolControlSystem.FileTransfer.FileTypesLocator(FileTypes.Log, false).Directory : currentLog.DirectoryName,
                Multiselect = false,
                RestoreDirectory = true
            };

            // ShowDialog returns a nullable bool, so both false and null are treated as cancel and
            // give a null result.
            if (openFileDialog.ShowDialog() == true)
                return openFileDialog.FileName;

            return null;
        }

        /// <summary>
        /// Checks the candidate paths in list order and launches the first one that exists, with
        /// its own folder as the working directory. If no path exists, every searched path is
        /// logged and a ToolControlException with BadgeReaderConfigProgramMissing is thrown to the
        /// caller.
        /// </summary>
        private void LaunchCardReaderConfig()
        {
            List<string> allPaths = new List<string>()
            {
                Path.Combine(GetProgFilesX86FolderPath(), @"rfIDEAS Configuration Utility 6.5.0\rfIDEASConfigurationUtility.exe"),
                @"C:\rfIDEAS\rf IDEAS Configuration Utilityv6.2.6\rfIDEASConfigurationUtility.exe",
                Path.Combine(GetProgFilesX86FolderPath(), @"RF IDeas\pcProx5\pcProxConfig.exe")
            };

            string foundPath = null;
            // Order matters: if two utilities are installed, the one listed earlier is launched.
            foreach (string path in allPaths)
            {
                if (File.Exists(path))
                {
                    foundPath = path;
                    break;
                }
            }

            if (foundPath != null)
            {
                OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(new ProcessStartInfo(foundPath) { WorkingDirectory = Path.GetDirectoryName(foundPath) },
                    ConditionLocations.BadgeReaderLaunchFailed);
            }
            else
            {
                Log.Write(Log.Type.Error, "Badge reader config program not found, informing user.  Searched paths:\n" + string.Join("\n", allPaths));
                throw new ToolControlSystem.ToolControlException(new ToolControlSystem.ConditionInfo(ConditionCodes.BadgeReaderConfigProgramMissing,
                    ConditionLocations.PrinterServiceRestartBadgeReaderIssue, "Card reader config program not found"), null);
            }
        }

        /// <summary>
        /// The file's existence is not checked here; a missing calibrator is reported through
        /// LaunchProcessInBringToTopMode with the EGalaxTouchScreenLaunchFailed location.
        /// </summary>
        private void LaunchTouchScreenCalibration()
        {
            string calibrateFilePath = Path.Combine(GetProgFilesX86FolderPath(), @"eGalaxTouch\xAuto4PtsCal.exe");
            OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(
                new ProcessStartInfo(calibrateFilePath) { WorkingDirectory = Path.GetDirectoryName(calibrateFilePath), WindowStyle = ProcessWindowStyle.Maximized, CreateNoWindow = false },
                ConditionLocations.EGalaxTouchScreenLaunchFailed);
        }

        /// <summary>
        /// If the GUI type check fails when the item runs, the method returns without doing
        /// anything or showing a message.
        /// </summary>
        private void LaunchPrinterConfig()
        {
            if (mDeviceInfo.GuiType.SupportsPrinterConfig() && mDeviceInfo.GuiType.HasDeviceDb())
            {
                GetPrinterConfigVmForGuiType(mDeviceInfo.GuiType, mDeviceInfo).Launch();
            }
        }

        /// <summary>
        /// Maps a GUI type to its printer editor. ToolCrib, LockerHub and Portal get
        /// DevicePrintersEditorVM; the five listed types throw NotSupportedException, and any other
        /// value throws NotImplementedException. For example, GuiTypes.Device throws
        /// NotSupportedException with the message "Device".
        /// </summary>
        public static AbstractOverlayBaseVM GetPrinterConfigVmForGuiType(GuiShared.GuiTypes guiType, IDeviceInfo deviceInfo)
        {
            switch (guiType)
            {
                case GuiShared.GuiTypes.ToolCrib:
                case GuiShared.GuiTypes.LockerHub:
                case GuiShared.GuiTypes.Portal:
                    return new ToolControlDevice.Printer.DevicePrintersEditorVM(deviceInfo);

                case GuiShared.GuiTypes.Device:
                case GuiShared.GuiTypes.KeylessEntry:
                case GuiShared.GuiTypes.RotaryTambour:
                case GuiShared.GuiTypes.ServiceConfig:
                case GuiShared.GuiTypes.AdminClient:
                    throw new NotSupportedException(guiType.ToString());

                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// In a 32-bit process, SpecialFolder.ProgramFiles already resolves to the x86 folder on
        /// 64-bit Windows. A 64-bit process has to ask for ProgramFilesX86 explicitly.
        /// </summary>
        private string GetProgFilesX86FolderPath()
        {
            if (!Environment.Is64BitProcess)
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }

            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        }

        /// <summary>
        /// Public and static so that other menus can add the same network info entry;
        /// GetIpConfigOutput is passed as a delegate.
        /// </summary>
        public static IMenuButtonProvider GetNetworkInfoMenuButton(IDeviceInfo deviceInfo)
        {
            return new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.NetworkInfo, Permissions.MasterAccess, deviceInfo,
                    () => new ToolControlDevice.OverlayControls.ShowTestOutputVM(deviceInfo, ToolControlSystem.LocalizedText.GUIStrings.NetworkInfo, Common.NetworkHelper.GetIpConfigOutput,
                    ConditionLocations.NetworkInformationOutputFailed).Launch(), ConditionLocations.NetworkInformationLaunchFailed);
        }

        /// <summary>
        /// finishedCallback may be null, as in the constructor's orientation entry.
        /// </summary>
        public static void LaunchMonitorOrientationRotateDialog(IDeviceInfo deviceInfo, Action finishedCallback)
        {
            new DisplayOrientationVM(deviceInfo, finishedCallback).Launch();
        }

    }
}
