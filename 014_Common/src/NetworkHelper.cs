using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Common
{
    /// <summary>
    /// Network, time and system status of the machine, as the Windows tools report it, for the
    /// log and the IT menu. The *Output methods return the error text when a tool cannot be run.
    /// </summary>
    public static class NetworkHelper
    {
        /// <summary>
        /// Runs <paramref name="fileName"/> without a window, waits for it to end and returns what
        /// it wrote to standard output and standard error.
        /// </summary>
        public static string ExecuteProcess(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            using (var process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }

        public static string GetSystemInfo()
        {
            return GetOutput("systeminfo", "");
        }

        public static string GetIpConfigOutput()
        {
            return GetOutput("ipconfig", "/all");
        }

        public static string GetTimeInfoOutput()
        {
            return GetOutput("w32tm", "/query /status");
        }

        /// <summary>
        /// The state of the wireless interfaces, followed by the networks in reach when
        /// <paramref name="includeAvailableNetworks"/> is set.
        /// </summary>
        public static string GetWirelessConfigOutput(bool includeAvailableNetworks)
        {
            string output = GetOutput("netsh", "wlan show interfaces");
            if (includeAvailableNetworks)
            {
                output += Environment.NewLine + GetOutput("netsh", "wlan show networks");
            }
            return output;
        }

        /// <summary>
        /// Writes the system information to the log, from a pool thread since it takes seconds.
        /// </summary>
        public static void LogSystemInfo()
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() => Log.Write("System info:" + Environment.NewLine + GetSystemInfo()));
        }

        /// <summary>
        /// MAC addresses (as "00-11-22-33-44-55") of the wired adapters.
        /// </summary>
        public static IEnumerable<string> GetGen4WiredMacConfigOutput()
        {
            return GetMacAddresses(NetworkInterfaceType.Ethernet, NetworkInterfaceType.GigabitEthernet, NetworkInterfaceType.FastEthernetT, NetworkInterfaceType.FastEthernetFx);
        }

        /// <summary>
        /// MAC addresses (as "00-11-22-33-44-55") of the wireless adapters.
        /// </summary>
        public static IEnumerable<string> GetGen4WirelessMacConfigOutput()
        {
            return GetMacAddresses(NetworkInterfaceType.Wireless80211);
        }

        /// <summary>
        /// True when <paramref name="hostOrUrl"/> (a host name, address or URL) names this machine.
        /// </summary>
        public static bool IsLocalIpAddress(string hostOrUrl)
        {
            try
            {
                string host = Uri.TryCreate(hostOrUrl, UriKind.Absolute, out Uri uri) && !string.IsNullOrEmpty(uri.Host) ? uri.Host : hostOrUrl;
                IPAddress[] hostAddresses = Dns.GetHostAddresses(host);
                IPAddress[] localAddresses = Dns.GetHostAddresses(Dns.GetHostName());
                return hostAddresses.Any(a => IPAddress.IsLoopback(a) || localAddresses.Contains(a));
            }
            catch (Exception ex)
            {
                Log.Write(Log.Type.Warning, $"Could not resolve {hostOrUrl}: {ex.Message}");
                return false;
            }
        }

        private static string GetOutput(string fileName, string arguments)
        {
            try
            {
                return ExecuteProcess(fileName, arguments);
            }
            catch (Exception ex)
            {
                return $"{fileName} {arguments} failed: {ex.Message}";
            }
        }

        private static List<string> GetMacAddresses(params NetworkInterfaceType[] types)
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => types.Contains(n.NetworkInterfaceType))
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .Where(b => b.Length > 0)
                .Select(b => string.Join("-", b.Select(x => x.ToString("X2"))))
                .ToList();
        }
    }
}
