using System;
using System.Diagnostics;
using System.IO;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.FileTransfer
{
    /// <summary>
    /// Saves a Windows event log of this computer to a file (FileTypes.WindowsEventsLog), so it can
    /// be sent to the service.
    /// </summary>
    public static class WindowsEventLogExport
    {
        /// <summary>
        /// "&lt;serial number&gt;_&lt;log&gt;.evtx", the log being the WindowsEventLogTypes value in TypeIndex.
        /// </summary>
        public static string GetBackedUpWindowsEventLogFileName(WcfFileTransferRequest fileInfo)
        {
            return $"{fileInfo.SerialNumber}_{(WindowsEventLogTypes)fileInfo.TypeIndex}.evtx";
        }

        /// <summary>
        /// Exports the log with wevtutil, replacing an earlier backup. Throws when the export fails.
        /// </summary>
        public static void BackupSingleWindowsEventLog(string serialNumber, WindowsEventLogTypes logType)
        {
            var locator = new FileTypesLocator(new WcfFileTransferRequest
            {
                Type = FileTypes.WindowsEventsLog,
                SerialNumber = serialNumber,
                TypeIndex = (int)logType
            });
            locator.CreateDirectoryIfDoesNotExist();
            if (File.Exists(locator.FullPath))
            {
                File.Delete(locator.FullPath);
            }

            var startInfo = new ProcessStartInfo("wevtutil.exe", $"epl {logType} \"{locator.FullPath}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"wevtutil failed with exit code {process.ExitCode} exporting the {logType} log");
                }
            }
        }
    }
}
