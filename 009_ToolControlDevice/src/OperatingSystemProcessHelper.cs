using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice
{
    /// <summary>
    /// Starts Windows programs for the device menus. A failed start is thrown as a
    /// ToolControlException at the caller's condition location.
    /// </summary>
    public static class OperatingSystemProcessHelper
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Starts the program and brings its window in front of the kiosk window.
        /// </summary>
        public static void LaunchProcessInBringToTopMode(ProcessStartInfo startInfo, ConditionLocations location)
        {
            LaunchProcessInBringToTopMode(location, () => Process.Start(startInfo));
        }

        /// <summary>
        /// Opens the file with the program Windows associates with it.
        /// </summary>
        public static void LaunchProcessInBringToTopMode(ConditionLocations location, string filePath)
        {
            LaunchProcessInBringToTopMode(new ProcessStartInfo(filePath) { UseShellExecute = true }, location);
        }

        /// <param name="waitForExit">Waits for the program to end, e.g. when the caller reads what it changed.</param>
        public static void LaunchProcessInBringToTopMode(ConditionLocations location, Func<Process> startProcess, bool waitForExit = false)
        {
            Process process;
            try
            {
                process = startProcess();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw new ToolControlException(new ConditionInfo(ConditionCodes.GENERIC_EXCEPTION, location, ex.Message));
            }

            // Programs handed to the shell (control panel items) may give no process to bring up.
            if (process == null)
                return;

            try
            {
                process.WaitForInputIdle(5000);
                if (process.MainWindowHandle != IntPtr.Zero)
                    SetForegroundWindow(process.MainWindowHandle);
            }
            catch (Exception ex)
            {
                // A program without a window can't be brought up; it runs all the same.
                Log.Write(Log.Type.Information, $"Could not bring {location} program to the top: {ex.Message}");
            }

            if (waitForExit)
                process.WaitForExit();
        }

        public static void LaunchNormalProcess(string fileName, string arguments, bool waitForExit, ProcessWindowStyle windowStyle)
        {
            RunProcess(new ProcessStartInfo(fileName, arguments ?? string.Empty) { UseShellExecute = true, WindowStyle = windowStyle }, waitForExit);
        }

        /// <summary>
        /// Runs the program as administrator; Windows asks the user unless the account may elevate
        /// silently.
        /// </summary>
        public static void LaunchElevatedProcess(string fileName, string arguments, bool waitForExit, ProcessWindowStyle windowStyle)
        {
            RunProcess(CreateElevatedProcessStartInfo(fileName, arguments, windowStyle), waitForExit);
        }

        public static ProcessStartInfo CreateElevatedProcessStartInfo(string fileName, string arguments, ProcessWindowStyle windowStyle)
        {
            return new ProcessStartInfo(fileName, arguments ?? string.Empty)
            {
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = windowStyle,
                CreateNoWindow = windowStyle == ProcessWindowStyle.Hidden,
            };
        }

        private static void RunProcess(ProcessStartInfo startInfo, bool waitForExit)
        {
            Log.Write($"Starting {startInfo.FileName} {startInfo.Arguments} ({startInfo.Verb})");
            using (var process = Process.Start(startInfo))
            {
                if (waitForExit)
                {
                    process?.WaitForExit();
                    Log.Write($"{startInfo.FileName} exited with {process?.ExitCode}");
                }
            }
        }
    }
}
