using Common;
using GuiShared;
using GuiShared.Diagnostics;
using GuiShared.ViewModels;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.ServiceInterface
{
    /// <summary>
    /// Reports whether this station's clock and time server agree with the central service, and
    /// points the station at a new time server, either directly or after a confirmation prompt.
    /// </summary>
    public static class TimeSyncer
    {
        /// <summary>
        /// Writes a 24-hour timestamp with a literal GMT marker followed by the local offset, so
        /// readings from both machines can be compared side by side in the details.
        /// </summary>
        private const string dateFormat = "yyyy-MM-dd HH:mm:ss \"GMT\"zzz";


        /// <summary>
        /// Fully specifies and updates a time sync diagnostics monitor: two diagnostic details and the return code and state.
        /// </summary>
        /// <param name="serviceName">hostname of the tool control service</param>
        /// <param name="baseMonitor">monitor info... dynamically cast to one that this handles. If this is a custom current state monitor we'll update it, otherwise we don't support it.</param>
        /// <returns>true if it's the right monitor type and was updated</returns>
        public static bool UpdateTimeSyncStatus(string serviceName, DiagnosticTestMonitor baseMonitor)
        {
            // Only the custom current-state monitor can hold several detail lines and a final code
            // and state; any other type falls through to the system error below.
            if (baseMonitor is DiagnosticsCustomCurrentStateTestMonitor monitor)
            {
                // get the time from the service and its NTP server name
                DateTime? serviceTime;
                try
                {
                    // A thrown error is turned into a detail line and a null time, so the
                    // device-side checks still run and the monitor always finishes.
                    serviceTime = TimeServerHelper.GetTimeServerTime(serviceName);
                }
                catch (System.Exception ex)
                {
                    monitor.UpdateDetails(GUIStrings.TimeServer + " (" + GUIStrings.Service + "): " + ex.Message);
                    serviceTime = null;
                }

                // get the time from here and its NTP server name
                var deviceTime = DateTime.Now;
                // Stays null when a server name was read; the device detail line shows it only
                // when the server is null.
                string deviceServerCheckExceptionMsg = null;
                string myNtpServer;
                try
                {
                    myNtpServer = GetCurrentNtpServer();
                    // Null covers two cases here: the registry settings do not agree with each
                    // other, or the value cannot be read. Both are shown as not defined.
                    if (myNtpServer == null)
                    {
                        deviceServerCheckExceptionMsg = GUIStrings.NotDefined;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Write($"Failed to read current NTP time server definition from registry: {ex}");
                    deviceServerCheckExceptionMsg = ex.Message;
                    myNtpServer = null;
                }

                // end of the time serer may not be sufficiently accurate, so allow for some error amount
                const int allowedDelayInSeconds = 270;
                // Each branch below calls Finish exactly once, so the monitor never stays open.
                if (serviceTime != null)
                {
                    var timeDiff = deviceTime.Subtract(serviceTime.Value);
                    // Duration() makes the check symmetric: a device that is 270 seconds ahead or
                    // 270 seconds behind the service both pass, while 271 seconds either way
                    // fails.
                    bool timesAreOK = timeDiff.Duration() <= new TimeSpan(0, 0, allowedDelayInSeconds);

                    // ALWAYS add time from both machines (note that this updates monitor details AFTER calling the NTP server directly).
                    monitor.UpdateDetails(timesAreOK ? GUIStrings.TimeOK : GUIStrings.TimeMismatch);
                    // The service time line is added after the OK or mismatch line and before the
                    // device lines, which fixes the order in which the details are shown.
                    monitor.UpdateDetails(GUIStrings.TimeServer + " (" + GUIStrings.Service + "): " + serviceTime.Value.ToString(dateFormat));

                    // add details about device echo of its time simulator and our NTP server
                    AddDeviceDetails(monitor, deviceTime, deviceServerCheckExceptionMsg, myNtpServer, serviceName);

                    // determine the monitor code and state according to the results
                    if (myNtpServer == null)   // not NTP server, or no client-server relationship at all
                    {
                        // failure if times not synched,  warning if somehow it's NOT set up the anticipated way.
                        if (timesAreOK)
                        {
                            // Clocks agree but no time server could be confirmed, so this is only
                            // a warning.
                            monitor.Finish(ConditionCodes.ResultAllow, DiagnosticsTestStateValues.Warning, monitor.DetailInfo);
                        }
                        else
                        {
                            monitor.Finish(ConditionCodes.ConfigStateInconsistent, DiagnosticsTestStateValues.Failed, monitor.DetailInfo);
                        }
                    }
                    else if (myNtpServer.Equals(serviceName, StringComparison.OrdinalIgnoreCase)) // I'm the NTP server, and I'm synching OK
                    {
                        // success   (not checking the server match, because it's circular)
                        if (timesAreOK)
                        {
                            monitor.Finish(ConditionCodes.Success, DiagnosticsTestStateValues.Success, monitor.DetailInfo);
                        }
                        else
                        {
                            monitor.Finish(ConditionCodes.ConfigStateInconsistent, DiagnosticsTestStateValues.Failed, monitor.DetailInfo);
                        }
                    }
                    else   // synching to someone, maybe the right someone, maybe not, depending on check of time results agreement
                    {
                        // warning.   Earlier checks are suppose to ensure that the service is our NTP server.
                        if (timesAreOK)
                        {
                            // Another server is in use and the clocks agree, so the result is
                            // a warning rather than success.
                            monitor.Finish(ConditionCodes.ConfigMismatchAcceptable, DiagnosticsTestStateValues.Warning, monitor.DetailInfo);
                        }
                        else
                        {
                            monitor.Finish(ConditionCodes.ConfigMismatchAcceptable, DiagnosticsTestStateValues.Failed, monitor.DetailInfo);
                        }
                    }
                }
                else // couldn't get the service time the normal way.  Can still salvage details, like local state is as expected
                {
                    // ALWAYS add details about the device:   it's time and its NTP server connnection
                    AddDeviceDetails(monitor, deviceTime, deviceServerCheckExceptionMsg, myNtpServer, serviceName);

                    // determine the monitor code and state according to the device  results
                    if (myNtpServer == null) // local time = local server time ... which is the same as anyone = null
                    {
                        // warning
                        monitor.Finish(ConditionCodes.FeatureCheckIncomplete, DiagnosticsTestStateValues.Warning, monitor.DetailInfo);
                    }
                    else if (myNtpServer.Equals(serviceName, StringComparison.OrdinalIgnoreCase)) // I'm the NTP server, not reconfirming
                    {
                        // failure     (not checking the server match, because it's circular)
                        monitor.Finish(ConditionCodes.FeatureCheckIncomplete, DiagnosticsTestStateValues.Failed, monitor.DetailInfo);
                    }
                    else // synchronized with someone unconfirmed, maybe the right someone, may not
                    {
                        // warning
                        monitor.Finish(ConditionCodes.FeatureCheckIncomplete, DiagnosticsTestStateValues.Warning, monitor.DetailInfo);
                    }
                }
                // True means the monitor was recognised and finished, not that the times matched.
                return true;
            }
            // The unsupported type is still finished, so callers never wait on a monitor that is
            // left open.
            baseMonitor.Finish(ConditionCodes.SystemError, "monitor is incorrect type", true);
            return false;
        }

        /// <summary>
        /// Return the current NTP time server, null if it can't be determined, OR if the server and client are the same system.
        /// </summary>
        private static string GetCurrentNtpServer()
        {
            // Returns a name only when the time server value agrees with the selected Internet
            // Time entry and that entry's selector is "0". Any mismatch or read error gives null.
            try
            {
                // type is actually NTP.  Open HKLM\SYSTEM\CurrentControlSet\Services\W32Time\Parameters.NtpServer
                const string registryKeyPath1 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\DateTime\Servers";
                string postItem1 = RegistryHelper.GetRegistryValue(RegistryHive.LocalMachine, registryKeyPath1, "0");
                string postItem0 = RegistryHelper.GetRegistryValue(RegistryHive.LocalMachine, registryKeyPath1, "");

                const string registryKeyPath2 = @"SYSTEM\CurrentControlSet\Services\W32Time\Parameters";
                // Only the first comma-separated entry is compared, with surrounding spaces
                // trimmed. For example "host1,0x9, host2" gives "host1".
                string ntpServer = RegistryHelper.GetRegistryValue(RegistryHive.LocalMachine, registryKeyPath2, "NtpServer").Split(',')[0].Trim();
                // Both comparisons are case-sensitive and exact, so "HOST" against "host" gives
                // null.
                if (ntpServer.Equals(postItem1) && postItem0.Equals("0"))
                {
                    return ntpServer;
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception e)
            {
                Log.Write($"Failed to read current NTP time server definition from registry: {e}");
                return null;
            }
        }

        /// <summary>
        /// Configure this device, based on any NTP time server url, typically a service host name like "Z99AA000" or (rare) an ip address
        /// </summary>
        public static void ConfigureNtpServerClient(string serverUrl)
        {
            // A double quote or backslash could break out of the quoted argument passed to
            // DeviceConfig, so such names are refused before anything is launched.
            if (Uri.TryCreate(serverUrl, UriKind.RelativeOrAbsolute, out _) && serverUrl.IndexOfAny(new[] { '"', '\\' }) < 0)
            {
                // Runs elevated and hidden. The -time and -s switches are handed to DeviceConfig
                // unchanged.
                var startInfo = OperatingSystemProcessHelper.CreateElevatedProcessStartInfo("DeviceConfig.exe", "-time \"" + serverUrl + "\" -s", ProcessWindowStyle.Hidden);
                OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(ConditionLocations.DeviceConfigurationClientControl,
                    () => Process.Start(startInfo), true);   // so the results are visible
            }
            else
            {
                // Callers must expect this error for names that fail the checks above; the prompt
                // path passes the name on unchecked.
                throw new ArgumentException("Invalid server url");
            }
        }

        /// <summary>
        /// Triggers a confirmation dialog if the timeserver is currently unreachable in its own right.
        /// </summary>
        public static void ConfigureNtpServerClientWithPrompt(IDeviceInfo info, string serverUrl)
        {
            // Null means the server did not answer with a time, and this is what triggers the
            // prompt.
            DateTime? serviceTime = null;

            // not only is it the wrong host, but it's self-referential, and that really is problematic
            if (Common.NetworkHelper.IsLocalIpAddress(serverUrl))
            {
                // Pointing the station's time at itself would make its own clock the reference, so
                // this is refused without reconfiguring.
                new MessageOverlayVM(GUIStrings.CantSyncToLocalHost, info).Launch();
                return;
            }

            // take some care with a check that is analogous to hidden testing we do elsewhere
            try
            {
                serviceTime = TimeServerHelper.GetTimeServerTime(serverUrl);
            }
            catch(Exception ex)
            {
                // Any error is treated the same as "no time server", which leads to the
                // continue-anyway prompt rather than to a failure.
                Log.Write("PromptForTimeServer: GetTimeServerTime returned an unexpected error so assuming the service is not configured as a time server.  " + ex.Message);
                serviceTime = null;
            }

            // there isn't an active time server, so prompt to keep going OR pick from the list
            if (serviceTime == null)
            {
                // Reconfiguration is deferred to the dialog callback and runs only if the user
                // confirms.
                new DialogOverlayVM(GUIStrings.TimeSyncNotConfigured + " " + GUIStrings.ContinueAnywayPrompt, info, 
                    (bool ans) => OnTimeSyncConfirmation(ans, serverUrl)).Launch();
            }
            // or there is an active server, so do as anticipated and reconfigure
            else
            {
                ConfigureNtpServerClient(serverUrl);
            }
        }

        private static void OnTimeSyncConfirmation(bool continueAnyway, string serverUrl)
        {
            if (continueAnyway)
            {
                ConfigureNtpServerClient(serverUrl);
            }
        }

        /// <summary>
        /// Adds exactly two lines: the device time, then its time server or the reason it could not
        /// be determined.
        /// </summary>
        private static void AddDeviceDetails(DiagnosticsCustomCurrentStateTestMonitor monitor, DateTime deviceTime, string deviceServerCheckExceptionMsg, string myNtpServer, string serviceName)
        {
            // in all cases, the device should have a result for it's machine time 
            monitor.UpdateDetails(GUIStrings.DateTime + " (" + GUIStrings.Device + "): " + deviceTime.ToString(dateFormat));
            
            // update the device ntp server info
            if (myNtpServer == null)
            {
                monitor.UpdateDetails(GUIStrings.TimeServer + " (" + GUIStrings.Device + "): " + GUIStrings.CheckFailed + " (" + deviceServerCheckExceptionMsg + ")");
            }
            else if (myNtpServer.Equals(serviceName, StringComparison.OrdinalIgnoreCase))   // interpret name match to mean same device!
            {
                monitor.UpdateDetails(GUIStrings.TimeServer + " (" + GUIStrings.Device + "): " + myNtpServer + " (" + GUIStrings.ServiceHost + ")");
            }
            else
            {
                monitor.UpdateDetails(GUIStrings.TimeServer + " (" + GUIStrings.Device + "): " + myNtpServer);
            }
        }
    }
}
