using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.DeviceConfig
{
    /// <summary>
    /// Runs DeviceConfig.exe as it is started on a device, with the PowerShell stand-in on PATH
    /// and in its working folder.
    /// </summary>
    public class DeviceConfigTests
    {
        private static (string Output, string StubLog) Run(params string[] args)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string work = Path.Combine(Path.GetTempPath(), "deviceconfig-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            // Mono runs a managed PowerShell.exe found on PATH from the working folder.
            File.Copy(Path.Combine(bin, "PowerShell.exe"), Path.Combine(work, "PowerShell.exe"));
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "DeviceConfig.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = work
            };
            info.EnvironmentVariables["PATH"] = work + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process proc = Process.Start(info))
            {
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                string log = Path.Combine(work, "PowerShell.stub.log");
                return (output, File.Exists(log) ? File.ReadAllText(log) : null);
            }
        }

        [Fact]
        public void TestOptionHandsTheEmulatorScriptToPowerShell()
        {
            var (output, stubLog) = Run("-test", "-s");

            Assert.Contains("Dummy test run for emulator", output);
            Assert.NotNull(stubLog);
            Assert.Contains("Emulator test script", stubLog);
            Assert.Contains("Start-Transcript", stubLog);
        }

        [Fact]
        public void TimeWithMalformedServerNameIsRefusedWithoutPowerShell()
        {
            var (output, stubLog) = Run("-time", "\"bad name\"", "-s");

            Assert.Contains("Invalid server name provided", output);
            Assert.Null(stubLog);
        }

        [Fact]
        public void MoreThanFiveArgumentsAreRefused()
        {
            var (output, stubLog) = Run("-test", "a", "b", "c", "d", "-s");

            Assert.Contains("Input arguments list too long (6 > max length 5)", output);
            Assert.Null(stubLog);
        }
    }
}
