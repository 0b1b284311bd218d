/*
 * Checks, updates and boots the lock board Pi firmware on top of the shared Bootloader state
 * machine. Device commands go over the hardware interface, while OS-level work runs as shell
 * commands over SSH and firmware files are copied through an administrative network share. Boot
 * status replies fix whether the board runs Windows or Linux (mIsWindowsOS); that choice picks the
 * firmware file, the share path and whether SSH setup is needed. Newer firmware updates itself
 * after a SelfUpdate command, while older versions get a multi-reboot provisioning package install
 * on a background task. During that install mSpecialCertificateUpdateActive makes connection
 * events be ignored, and a shared timeout timer with a reload counter covers every wait for the
 * board to come back.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using Common;
using Common.NetworkTypes;
using GuiShared.Device.Hardware.Boot;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice;
using ToolControlGUI;
using ToolControlHardware;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;
using ToolControlSystem;
using System.Threading;
using Renci.SshNet;
using static Common.Log;
using System.Linq;
using System.Net.Sockets;
using System.Transactions;
using ToolControlSystem.LocalizedText;
using System.Globalization;
using FirmwareConsts = ToolControlHardware.FirmwareConsts;
using ToolControlSystem.FileTransfer;
using FileTypes = ToolControlSystem.Enums.FileTypes;
using ConditionCodes = ToolControlSystem.Enums.ConditionCodes;

namespace ToolControlDevice.Hardware.LockBoard_PI
{
    public class LockBoardPiBootloader : Bootloader
    {
        /// <summary>
        /// Retry count and per-attempt timeout handed to the base class for device commands.
        /// </summary>
        private const int COMMAND_RETRY_ATTEMPTS = 1;
        private const int COMMAND_RETRY_TIMEOUT_MILLISECONDS = 8000;
        /// <summary>
        /// Single timer shared by the connect, boot and self-update waits; each expiry calls
        /// OnConnectionTimeout, and any restart replaces the previous wait.
        /// </summary>
        private TimerWithStatusUpdate mTimeoutTimer;
        /// <summary>
        /// Length of one wait, in seconds, before OnConnectionTimeout runs.
        /// </summary>
        private const int CONNECTION_TIMEOUT_SECONDS = 8;
        /// <summary>
        /// Counts down once per expired wait and is reloaded on every connect; when it reaches zero
        /// the OS checks and failure reporting run.
        /// </summary>
        private int mRemainingConnectionTimeouts = CONNECTION_ATTEMPTS_RELOAD_VALUE;
        private const int CONNECTION_ATTEMPTS_RELOAD_VALUE = 12;
        /// <summary>
        /// Payload byte sent with the SelfUpdate command.
        /// </summary>
        private const byte SELF_UPDATE_CONFIRM_BYTE = 0xA2;
        /// <summary>
        /// Seconds to wait after SelfUpdate before the timeout handling starts.
        /// </summary>
        private const int SELF_UPDATE_TIMEOUT_SECONDS = 16;
        /// <summary>
        /// Restarts the board's Windows OS after a 5 second delay; it is sent without waiting on
        /// its output cleanup.
        /// </summary>
        private const string REBOOT_OS_COMMAND = "shutdown /r /t 5";
        /// <summary>
        /// Fixed pause of 35 seconds after each OS reboot before the board is contacted again.
        /// </summary>
        private const int OS_REBOOT_WAIT_TIME_MS = 35000;
        /// <summary>
        /// When true, an enabled Wi-Fi adapter with UWF on leads to disabling UWF and rebooting so
        /// that the network setup can run next time.
        /// </summary>
        private bool mForceWindowsPiNetworkSetup;
        private FirmwareVersions mFirmwareVersions;
        /// <summary>
        /// Null until the OS is known from a boot status reply or an SSH probe; ProgramAttemptStart
        /// fails with InvalidConfiguration while it is still null.
        /// </summary>
        private bool? mIsWindowsOS = null;
        /// <summary>
        /// True while a multi-reboot SSH sequence is running; connection changes are ignored then,
        /// so reboots do not restart the boot state machine.
        /// </summary>
        private bool mSpecialCertificateUpdateActive;


        /// <summary>
        /// Typed view of the base class's hardware interface field; the cast relies on the
        /// constructor having been given this HardwareInterface type.
        /// </summary>
        private HardwareInterface HardwareInterface
        {
            get
            {
                return (HardwareInterface)mHardwareInterface;
            }
        }

        /// <summary>
        /// Text searched for in the output of iotstartup to find the board's application and its
        /// startup entry.
        /// </summary>
        const string OUR_APP_PRODUCT_NAME = "Dortatro.ToolBoxLockBoardPi.CertV2";

        /// <summary>
        /// The base class receives the Windows firmware version and checksum; the Linux values stay
        /// in mFirmwareVersions and are used by BootStatusIsValid.
        /// </summary>
        public LockBoardPiBootloader(HardwareInterface hardwareInterface, FirmwareVersions firmwareVersions, bool forceWindowsPiNetworkSetup)
            : base("LockBoardPiBootloader", hardwareInterface, firmwareVersions.LockBoardPiVersion, firmwareVersions.LockBoardPiChecksum, COMMAND_RETRY_TIMEOUT_MILLISECONDS, COMMAND_RETRY_ATTEMPTS)
        {
            mFirmwareVersions = firmwareVersions;
            mTimeoutTimer = new TimerWithStatusUpdate();
            mForceWindowsPiNetworkSetup = forceWindowsPiNetworkSetup;
        }

        /// <summary>
        /// Handles link changes from the hardware interface; a fresh connection reloads the
        /// countdown and, during a status query, replaces the pending timeout with an immediate
        /// boot status request.
        /// </summary>
        protected override void OnHardwareInterfaceConnectionChanged(object sender, bool isConnected)
        {
            if(mSpecialCertificateUpdateActive)
            {
                // During the special update the board reboots several times on purpose, so these
                // events must not trigger status queries or reconnects.
                Log.Write($"{mIdentifier}: Ignoring connection changed {isConnected} during special update");
                return;
            }
            
            if (isConnected)
            {
                mRemainingConnectionTimeouts = CONNECTION_ATTEMPTS_RELOAD_VALUE;

                if (mCurrentState == BootLoaderStates.InitialBootStatusQuery || mCurrentState == BootLoaderStates.FinalBootStatusQuery)
                {
                    mTimeoutTimer.StopTimer();
                    SendBootStatusCommand();
                }
            }
            else
            {
                // A lost link always starts a new connection attempt; the running timer keeps
                // counting down meanwhile.
                this.HardwareInterface.StartConnecting();
            }
        }

        /// <summary>
        /// The base class is disposed first, and then the timer is stopped before it is disposed so
        /// that no expiry callback runs afterwards.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (mTimeoutTimer != null)
            {
                mTimeoutTimer.StopTimer();
                mTimeoutTimer.Dispose();
                mTimeoutTimer = null;
            }
        }


        /// <summary>
        /// Only allowed from Idle; it stores the result callback and enters the initial status
        /// query.
        /// </summary>
        public override void Start(Action<ConditionInfo> callback)
        {
            if (mCurrentState == BootLoaderStates.Idle)
            {
                mResultsCallback = callback;
                mCurrentState = BootLoaderStates.InitialBootStatusQuery;

                // When the link is down, the status command is sent later by
                // OnHardwareInterfaceConnectionChanged once the link comes up; the timer bounds
                // that wait.
                if (this.HardwareInterface.Connected == false)
                {
                    mTimeoutTimer.StartTimer(CONNECTION_TIMEOUT_SECONDS, GUIStrings.Connecting, SendStatusMessage, OnConnectionTimeout);
                }
                else
                {
                    this.SendBootStatusCommand();
                }
            }
            else
            {
                throw new InvalidOperationException("Attempt to BootDevice when a boot operation is already active");
            }
        }

        /// <summary>
        /// Runs each time a wait expires. While the countdown is above zero it restarts the wait
        /// with a new message. With the reload of 12, the 12th expiry in a row brings it to zero,
        /// roughly 96 seconds if each wait lasts the full 8 seconds. Then it probes the OS over SSH
        /// and either starts the special update or reports a timeout failure.
        /// </summary>
        private void OnConnectionTimeout()
        {
            // Stays null unless the installed-app checks pass; it is reported as the failure
            // location.
            ConditionLocations? timeOutLocation = null;
            // Receives the ping result when SSH fails, for the failure details.
            string details = null;

            mRemainingConnectionTimeouts--;

            if (mRemainingConnectionTimeouts > 0)
            {
                mTimeoutTimer.StartTimer(CONNECTION_TIMEOUT_SECONDS, GetConnectionAttemptMessage(), SendStatusMessage, OnConnectionTimeout);
            }
            else
            {
                try
                {
                    // The OS is probed only once; after that it is known either from this probe or
                    // from a boot status reply.
                    if (mIsWindowsOS == null)
                    {
                        SendStatusMessage($"Checking OS");

                        // A retry count of 0 means a single connect attempt; a connect failure
                        // goes to the catch below.
                        ExecuteLockboardCommand(0, (SshClient client) =>
                        {
                            // The Windows check runs first; uname is tried only when ver does not
                            // mention Windows.
                            if (SendAndLogSshCommand(client, "ver").Contains("Windows"))
                            {
                                Log.Write("Windows detected on LBPI");
                                mIsWindowsOS = true;
                            }
                            else if(SendAndLogSshCommand(client, "uname").Contains("Linux"))
                            {
                                Log.Write("Linux detected on LBPI");
                                mIsWindowsOS = false;
                            }
                            else
                            {
                                throw new NotSupportedException("Unexpected OS response");
                            }
                        });
                    }

                    // The app checks use iotstartup, so they run only when the board is known to
                    // be Windows.
                    if (mIsWindowsOS == true)
                    {
                        SendStatusMessage($"Verifying installed app (~60 sec.)");

                        ExecuteLockboardCommand(0, (settled) =>
                        {

                            void ListInstalledAppInformation(SshClient client)
                            {
                                SendStatusMessage("Verifying installed app - startup app");

                                // The first check looks for the application in the headed app
                                // list; if it is missing, the special update is flagged instead of
                                // failing.
                                string commandValue = SendAndLogSshCommand(client, "iotstartup list headed");

                                bool appFound = commandValue.Contains(OUR_APP_PRODUCT_NAME);
                                    
                                if(!appFound)
                                {
                                    Log.Write(Log.Type.Warning, $"{mIdentifier}: Our application is not installed ... attempting to recover");
                                    mSpecialCertificateUpdateActive = true;
                                    return;
                                }

                                SendStatusMessage("Verifying installed app - installed app");
                                // Each location is assigned only after the check before it has
                                // passed.
                                timeOutLocation = ConditionLocations.LockBoardPiOurAppNotInstalled;

                                // The second check requires the application to be the headed
                                // startup app.
                                commandValue = SendAndLogSshCommand(client, "iotstartup startup headed");

                                appFound = commandValue.Contains(OUR_APP_PRODUCT_NAME);
                                
                                if(!appFound)
                                {
                                    Log.Write(Log.Type.Warning, $"{mIdentifier}: Our application is not set to startup ... attempting to recover");
                                    mSpecialCertificateUpdateActive = true;
                                    return;
                                }

                                timeOutLocation = ConditionLocations.LockBoardPiOurAppNotStartup;
                            }

                            ListInstalledAppInformation(settled);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // SSH errors are logged and end in the timeout path below, with a ping result
                    // attached as extra detail.
                    Log.Write(Log.Type.Information, $"{mIdentifier}: Failed to communicate with OS ... allow timeout: {ex}");
                    try
                    {
                        using(var ping = new Ping())
                        {
                            var resp = ping.Send(HardwareInterface.IP_ADDRESS);
                            // Details are "PING SUCCEEDED" or the IPStatus name, for example
                            // TimedOut.
                            details = resp.Status == IPStatus.Success ? "PING SUCCEEDED" : resp.Status.ToString();
                            Log.Write("PING result = " + resp.Status);
                        }
                    }
                    catch (Exception ex2)
                    {
                        Log.Write(Log.Type.Information, "Failed pinging lockboard: " + ex2.ToString());
                    }
                }

                // Either app check failing sets this flag and sends control into
                // ProgramAttemptStart with no boot status, which always takes the special update
                // branch.
                if (mSpecialCertificateUpdateActive == true)
                {
                    SendStatusMessage($"Verifying installed app - re-installing");
                    // Lets restart the boot sequence in the special update mode
                    ProgramAttemptStart(null);
                }
                else
                {
                    SendStatusMessage(GUIStrings.Connecting + " - " + GUIStrings.Timeout);
                    // The failure code depends on the stage: no response to the first query, or a
                    // failed verify after an update.
                    Finished(this.mCurrentState == BootLoaderStates.InitialBootStatusQuery ? ConditionCodes.NoResponseFromUnit : ConditionCodes.FailedToVerifyAfterUpdate, timeOutLocation, details);
                }
            }
        }

        /// <summary>
        /// Prepares a device that needs booting; Linux boards boot at once. On Windows boards an
        /// SSH session first checks the Wi-Fi and UWF state and can reboot the OS instead.
        /// bootDevice then stays false and the status query starts over after the reboot. The OS is
        /// classified here by the calculated checksum, while ProcessBootStatus uses the stored one.
        /// </summary>
        protected override void ChangeDeviceBootMode(BootStatusResponse reportedBootStatus)
        {
            bool bootDevice = true;
            
            if (FirmwareConsts.IsLockBoardPiLinux(reportedBootStatus.Version, reportedBootStatus.CalculatedChecksum))
            {
                Log.Write("Lock board pi linux version detected");
                SendStatusMessage("Lock board pi linux version detected");
                mIsWindowsOS = false;
            }
            else
            {
                Log.Write("Lock board pi Windows version detected");
                SendStatusMessage("Lock board pi Windows version detected");
                mIsWindowsOS = true;
                // Nine retries allow up to ten connect attempts with 10 second pauses; a final
                // connect failure propagates out of this method.
                ExecuteLockboardCommand(9, (SshClient client) =>
                {
                    void UpdateNetworkSetup()
                    {
                        // Holds the UWF state so that the Wi-Fi branch and the later check share
                        // one uwfmgr query.
                        bool? isUwfFilterEnabled = null;

                        bool IsUwfFilterEnabledCached()
                        {
                            if (isUwfFilterEnabled == null)
                            {
                                // Reads the current-session state; the value is not refreshed
                                // after any commands in this method.
                                isUwfFilterEnabled = IsUwfFilterEnabled(client, nextSessionOnly: false);
                            }

                            return isUwfFilterEnabled.Value;
                        }

                        // Sends the restart, waits the fixed reboot time, then resets the link and
                        // clears the special update flag. Until the flag is cleared, connection
                        // events fired during the reboot are ignored. It also clears bootDevice so
                        // that the boot command is not sent to a rebooting OS.
                        void RebootOS(string statusMessage)
                        {
                            SendAndLogSshCommand(client, REBOOT_OS_COMMAND, false);
                            SendStatusMessage(statusMessage);
                            Thread.Sleep(OS_REBOOT_WAIT_TIME_MS);
                            HardwareInterface.ResetConnection();
                            // The state machine returns to InitialBootStatusQuery before reconnecting,
                            // so the new connection sends a boot status command again.
                            mCurrentState = BootLoaderStates.InitialBootStatusQuery;
                            mSpecialCertificateUpdateActive = false;
                            HardwareInterface.StartConnecting();
                            bootDevice = false;
                        }

                        try
                        {
                            SendStatusMessage("Verifying Network Setup (~30 sec)");

                            //Get current local wi-fi mode state
                            if (IsWiFiEnabled(client))
                            {
                                if (IsUwfFilterEnabledCached())
                                {
                                    if (mForceWindowsPiNetworkSetup)
                                    {
                                        SendStatusMessage("Preparing for Network Setup - Disable UWF");
                                        // UWF has to be disabled before changes survive a reboot,
                                        // so the forced setup turns it off and reboots. On the
                                        // next pass UWF is off and the else branch applies the
                                        // setup.
                                        SendAndLogSshCommand(client, "uwfmgr.exe filter disable", true);

                                        RebootOS("Preparing for Network Setup - Waiting for OS (~60 sec)");
                                        return;
                                    }
                                    else
                                    {
                                        Log.Write(Log.Type.Warning, "UWF filter is active and we are not forcing the PI Network Setup ... skipping Win PI Network Setup");
                                    }
                                }
                                else
                                {
                                    // With UWF off the Wi-Fi adapter is disabled and UWF is turned
                                    // on again, then the OS reboots so that both take effect.
                                    SendAndLogSshCommand(client, "powershell -Command \"Disable-NetAdapter -Name Wi-Fi -Confirm:$false\"");
                                    SendAndLogSshCommand(client, "uwfmgr filter enable", true);

                                    RebootOS("Setting Up Network - Waiting for OS (~60 sec)");
                                    return;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors in the network setup are logged only, and the UWF check below
                            // still runs.
                            Log.Write(Log.Type.Information, $"Failed during PI Network check/setup: {ex}");
                        }

                        SendStatusMessage("Verifying UWF (~30 sec)");

                        // Reuses the cached value when the Wi-Fi branch already read it; otherwise
                        // it queries uwfmgr now.
                        if (!IsUwfFilterEnabledCached())
                        {
                            // Setting the flag before the reboot makes the connection changes
                            // during RebootOS's wait be ignored; RebootOS clears it again.
                            mSpecialCertificateUpdateActive = true;
                            SendStatusMessage("Enabling UWF");
                            Log.Write(Log.Type.Warning, $"{mIdentifier}: UWF unexpectedly disabled ... attempting to reenable");
                            SendAndLogSshCommand(client, "uwfmgr filter enable", true);

                            RebootOS("Enabling UWF - Waiting for OS (~60 sec)");
                            return;
                        }

                        // Date and time are set only when the device reports that it is in boot
                        // mode.
                        if(reportedBootStatus.BootModeStatus == BootStatusResponse.BootModeStatusValues.BootMode)
                        {
                            try
                            {
                                SendStatusMessage("Setting OS Date and Time");
                                // The time zone is set to GMT Standard Time and the clock is set
                                // from DateTime.UtcNow, so the device clock matches UTC, for
                                // example "date 03-07-2024" and "time 14:05".
                                SendAndLogSshCommand(client, "tzutil /s \"GMT Standard Time\"");
                                SendAndLogSshCommand(client, "date /T");
                                SendAndLogSshCommand(client, $"date {DateTime.UtcNow.Date.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture)}");
                                SendAndLogSshCommand(client, $"time {DateTime.UtcNow.ToString("HH:mm", CultureInfo.InvariantCulture)}");
                            }
                            catch (Exception ex)
                            {
                                // A clock failure is logged as a warning and the boot goes on.
                                Log.Write(Log.Type.Warning, $"{mIdentifier}: Failed to set date time ... not critical to operation ... move along: {ex}");
                            }
                        }
                    }

                    UpdateNetworkSetup();
                });
            }

            if (bootDevice == true)
            {
                Log.Write($"{mIdentifier}: Booting device");
                SendStatusMessage("Booting Device");

                // After the boot command the timer waits for the board to reconnect; the connect
                // handler then sends the final status query.
                this.SendBootExecuteCommand();
                mTimeoutTimer.StartTimer(CONNECTION_TIMEOUT_SECONDS, GetConnectionAttemptMessage(), this.SendStatusMessage, this.OnConnectionTimeout);
            }
        }

        private bool IsWiFiEnabled(SshClient client)
        {
            // True when any line of the interface list contains both "Wi-Fi" and "Enabled".
            return SendAndLogSshCommand(client, "netsh interface show interface").Split('\n').Any(fs => fs.Contains("Wi-Fi") && fs.Contains("Enabled"));
        }

        /// <summary>
        /// The bracketed number is half the remaining countdown with integer division, so 12 shows
        /// as 6 and 11 as 5.
        /// </summary>
        private string GetConnectionAttemptMessage()
        {
            if (mCurrentState == BootLoaderStates.InitialBootStatusQuery)
            {
                return $"{ GUIStrings.ResettingDevice } - { GUIStrings.WaitingForBoot } [{ mRemainingConnectionTimeouts / 2 }]";
            }
            else
            {
                return $"{ GUIStrings.ProgramValidated } - { GUIStrings.WaitingForBoot } [{ mRemainingConnectionTimeouts / 2 }]";
            }
        }

        private string GetUpdateAttemptMessage()
        {
            return $"{GUIStrings.UpdateSystemSoftware} - { GUIStrings.WaitingForBoot } [{ mRemainingConnectionTimeouts / 2 }]";
        }

        /// <summary>
        /// Settles the retry monitor and stops the timer so that no later expiry reports a second
        /// result. A missing location is reported as BootProcessUnknown.
        /// </summary>
        protected override void OnBootProcessFinished(ConditionCodes result, ConditionLocations? location, string details)
        {
            mRetryMonitor.CommandWasSuccessful();
            mTimeoutTimer.StopTimer();

            if (mResultsCallback != null)
            {
                mResultsCallback(new ConditionInfo(result, location ?? ConditionLocations.BootProcessUnknown, details));
            }
        }

        /// <summary>
        /// The stored checksum selects the OS variant; a board that matches neither Pi variant
        /// fails with WrongFirmwareFileTarget without going on to the base handling.
        /// </summary>
        protected override void ProcessBootStatus(BootStatusResponse reportedBootStatus)
        {
            if (FirmwareConsts.IsLockBoardPi(reportedBootStatus.Version, reportedBootStatus.StoredChecksum))
            {
                Log.Write("Lock board pi Windows version detected");
                SendStatusMessage("Lock board pi Windows version detected");
                mIsWindowsOS = true;
                base.ProcessBootStatus(reportedBootStatus);
            }
            else if (FirmwareConsts.IsLockBoardPiLinux(reportedBootStatus.Version, reportedBootStatus.StoredChecksum))
            {
                Log.Write("Lock board pi linux version detected");
                SendStatusMessage("Lock board pi linux version detected");
                mIsWindowsOS = false;
                base.ProcessBootStatus(reportedBootStatus);
            }
            else
            {
                // This is the original lock board
                Log.Write("Original Lock Board detected");
                this.Finished(ConditionCodes.WrongFirmwareFileTarget);
            }
        }

        /// <summary>
        /// Linux boards count as valid only when the version, the calculated checksum and the
        /// stored checksum all match the expected Linux values; other boards use the base check.
        /// </summary>
        protected override bool BootStatusIsValid(BootStatusResponse reportedBootStatus)
        {
            if (FirmwareConsts.IsLockBoardPiLinux(reportedBootStatus.Version, reportedBootStatus.StoredChecksum))
            {
                return reportedBootStatus.Version == mFirmwareVersions.LockBoardPiLinuxVersion &&
                    reportedBootStatus.CalculatedChecksum == mFirmwareVersions.LockBoardPiLinuxChecksum &&
                    reportedBootStatus.StoredChecksum == mFirmwareVersions.LockBoardPiLinuxChecksum;
            }
            else
            {
                return base.BootStatusIsValid(reportedBootStatus);
            }
        }

        /// <summary>
        /// Copies the firmware file for the detected OS to the board's temp share, then either
        /// sends SelfUpdate or runs the special update on a background task. A null boot status, as
        /// passed by OnConnectionTimeout, always takes the special update path. A missing source
        /// file ends in FirmwareFileNotFound; other errors end in their own condition or in
        /// HardwareFailure.
        /// </summary>
        protected override void ProgramAttemptStart(BootStatusResponse reportedBootStatus)
        {
            try
            {
                Log.Write($"{mIdentifier}: Copying update file");
                SendStatusMessage("Copying update file");

                // UNC path to the board's temp folder: the c$ administrative share on Windows and
                // a share named temp on Linux.
                string networkDirector;

                FileTypesLocator fileTypesLocator;

                if (mIsWindowsOS == true)
                {
                    FileTypes fileTypeForOs = FileTypes.LockBoardWindowsFirmware;
                    fileTypesLocator = new FileTypesLocator(fileTypeForOs, false);
                    networkDirector = $@"\\{HardwareInterface.IP_ADDRESS}\c$\temp";
                }
                else if (mIsWindowsOS == false)
                {
                    FileTypes fileTypeForOs = FileTypes.LockBoardLinuxFirmware;
                    fileTypesLocator = new FileTypesLocator(fileTypeForOs, false);
                    networkDirector = $@"\\{HardwareInterface.IP_ADDRESS}\temp";
                }
                else
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidConfiguration, ConditionLocations.LockBoardPiOsVersionNotSet, $"OS version not set"));
                }

                string directory = fileTypesLocator.Directory;
                string fullFilePath = fileTypesLocator.FullPath;
                string filename = fileTypesLocator.FileName;

                // Any existing connection to the share is dropped before connecting again with the
                // device's administrator account.
                NetworkShare.DisconnectFromShare(networkDirector, true);
                NetworkShare.ConnectToShare(networkDirector, $"{HardwareInterface.IP_ADDRESS}\\administrator", "<lockboard-password>");

                string lockBoardPath = System.IO.Path.Combine(networkDirector, filename);

                // Clears the destination's read-only attribute so that the overwrite can succeed.
                // A failure here, for example when the file does not exist yet, is only logged.
                // The copy then overwrites any file already there.
                void CopyFile(string sourcePath, string destPath)
                {
                    try
                    {
                        File.SetAttributes(destPath, FileAttributes.Normal);
                    }
                    catch(Exception ex)
                    {
                        Log.Write(Log.Type.Warning, $"{mIdentifier}: Failed to set file ({destPath}) attributes to normal (not read only): {ex}");
                    }
                    Thread.Sleep(1000);
                    File.Copy(sourcePath, destPath, true);
                }

                CopyFile(fullFilePath, lockBoardPath);

                // With a null boot status the lifted comparison is false, so the special update
                // runs.
                if (reportedBootStatus?.Version >= FirmwareConsts.LockBoardPiNewCertVersion)
                {
                    NetworkShare.DisconnectFromShare(networkDirector, false);
                    Log.Write($"{mIdentifier}: Updating device");
                    // The board applies the copied file itself; the timer then waits for it to
                    // reconnect, and a ResponseCmd reply is treated as failure in
                    // OnHardwareResponse.
                    SendCommandToDevice(HardwareCommands.SelfUpdate, new byte[] { SELF_UPDATE_CONFIRM_BYTE }, 0);
                    mTimeoutTimer.StartTimer(SELF_UPDATE_TIMEOUT_SECONDS, GetUpdateAttemptMessage(), SendStatusMessage, OnConnectionTimeout);
                }
                else
                {
                    // Setting the flag first makes connection changes from the coming reboots be
                    // ignored until the sequence ends.
                    mSpecialCertificateUpdateActive = true;
                    //Handle the special update
                    const string provisioningPackagesDirectory = @"C:\Windows\Provisioning\Packages";
                    const string PACKAGE_FILE_NAME = "ToolBoxLockBoardCertUpdate.ppkg";

                    SendStatusMessage("Copying special update file");
                    // The provisioning package is taken from the same local directory as the
                    // firmware file and placed next to it on the board.
                    CopyFile(System.IO.Path.Combine(directory, PACKAGE_FILE_NAME), System.IO.Path.Combine(networkDirector, PACKAGE_FILE_NAME));
                    NetworkShare.DisconnectFromShare(networkDirector, false);

                    // No timer runs during the special update; its end is reported through
                    // Finished or through a new connection.
                    mTimeoutTimer.StopTimer();

                    // Runs the whole reboot sequence with one retry (retries starts at 1, so two
                    // attempts). A failed attempt starts again from the UWF disable step. A second
                    // failure clears the flag and reports through Finished on another background
                    // task.
                    void ExecuteSpecialUpdate()
                    {
                        int retries = 1;
                        while (retries >= 0)
                        {
                            try
                            {
                                SendStatusMessage("Preparing for Special Update - Connecting (~30 sec.)");

                                ExecuteLockboardCommand(9, (SshClient client) =>
                                {
                                    void OSPrep()
                                    {
                                        //Step 1 - Disable UWF, restart
                                        SendStatusMessage($"Preparing for Special Update - Disable UWF");
                                        // UWF is disabled first so that the package copy and the
                                        // install survive the reboots that follow.
                                        SendAndLogSshCommand(client, "uwfmgr.exe filter disable", true);
                                        SendAndLogSshCommand(client, REBOOT_OS_COMMAND, false);
                                    }

                                    OSPrep();
                                });

                                SendStatusMessage("Preparing for Special Update - Waiting on OS (~60 sec.)");
                                Thread.Sleep(OS_REBOOT_WAIT_TIME_MS);
                                SendStatusMessage("Cleaning Packages Directory - Verify no existing special update package");

                                bool packageRemoved = false;

                                ExecuteLockboardCommand(9, (SshClient client) =>
                                {
                                    void PackagesDirectoryCleanup()
                                    {
                                        //Step 2 - Verify that we don't already have a special update package present, restart case where something happend during the special update that doesn't move to final step
                                        if (string.Join("", SendAndLogSshCommand(client, $"dir {provisioningPackagesDirectory}").Split('\n').Select(line => line.Trim())).Contains(PACKAGE_FILE_NAME))
                                        {
                                            SendAndLogSshCommand(client, $"del {System.IO.Path.Combine(provisioningPackagesDirectory, PACKAGE_FILE_NAME)}");
                                            packageRemoved = true;
                                        }

                                        const string PACKAGE_INSTALL_INNER_DIRECTORY = @"C:\Data\Users\DefaultAccount\AppData\Local\Temp\ProvisioningPkgTmp";
                                        const string PACKAGE_FILE_NAME_INNER = "ToolBoxLockBoard_2.0.1.0_arm.appxbundle";

                                        if (string.Join("", SendAndLogSshCommand(client, $"dir /s \"{PACKAGE_INSTALL_INNER_DIRECTORY}\"").Split('\n').Select(line => line.Trim())).Contains(PACKAGE_FILE_NAME_INNER))
                                        {
                                            //Product plug-in install failed to cleanup due to being in special update mode, toss
                                            SendAndLogSshCommand(client, $"for /r \"{PACKAGE_INSTALL_INNER_DIRECTORY}\" %x in ({PACKAGE_FILE_NAME_INNER}) do del /f \"%x\"");
                                            packageRemoved = true;
                                        }

                                        if (packageRemoved)
                                        {
                                            // The OS reboots only when something was deleted; the
                                            // caller waits for it in that case alone.
                                            SendAndLogSshCommand(client, REBOOT_OS_COMMAND, false);
                                        }
                                    }

                                    PackagesDirectoryCleanup();
                                });

                                if (packageRemoved)
                                {
                                    SendStatusMessage("Cleaning Packages Directory - Waiting on OS (~60 sec.)");
                                    Thread.Sleep(OS_REBOOT_WAIT_TIME_MS);
                                }

                                SendStatusMessage("Apply Special Update - Waiting on OS (~30 sec.)");

                                ExecuteLockboardCommand(9, (SshClient client) =>
                                {
                                    void ApplySpecialUpdate()
                                    {
                                        //Step 3 - Make sure the UWF is disabled
                                        SendStatusMessage("Apply Special Update - Verify UWF");

                                        //Make sure UWF is disabled... if not ... toss
                                        if (IsUwfFilterEnabled(client))
                                        {
                                            throw new ToolControlException(new ConditionInfo(ConditionCodes.HardwareFailure, ConditionLocations.LockBoardPiFailedToStartSpecialUpdate,
                                                $"UWF unexpectedly enabled"));
                                        }

                                        //Step 4 - Copy official installation file to correct folder
                                        SendStatusMessage($"Apply Special Update - Copy special update package");
                                        // The package was copied to c$\temp through the share, so
                                        // c:\temp is the same folder on the board.
                                        SendAndLogSshCommand(client, $@"xcopy /Y c:\temp\{PACKAGE_FILE_NAME} {provisioningPackagesDirectory}");

                                        //Step 5 - Verify copy is present
                                        SendStatusMessage($"Apply Special Update - Verify special update package");
                                        if (string.Join("", SendAndLogSshCommand(client, $"dir {provisioningPackagesDirectory}").Split('\n').Select(line => line.Trim())).Contains(PACKAGE_FILE_NAME) == false)
                                        {
                                            throw new ToolControlException(new ConditionInfo(ConditionCodes.HardwareFailure, ConditionLocations.LockBoardPiSpecialUpdatePackageNotMoved,
                                                $"Package file failed to move to packages directory"));
                                        }

                                        //Step 6 - Restart to actuate installation program and allow it to run
                                        SendStatusMessage($"Apply Special Update - Installing (~60 sec.)");
                                        // Provisioning packages in this directory are applied
                                        // during the reboot.
                                        SendAndLogSshCommand(client, REBOOT_OS_COMMAND, false);
                                    }

                                    ApplySpecialUpdate();
                                });

                                Thread.Sleep(OS_REBOOT_WAIT_TIME_MS);
                                SendStatusMessage("Finalizing Special Update - Waiting for OS (~60 sec.)");

                                ExecuteLockboardCommand(9, (SshClient client) =>
                                {
                                    void VerifyAndEnableNewApp()
                                    {
                                        //Step 7 - Make sure our special app is present (retry)
                                        string ourAppId = null;
                                        // Polls up to 20 times, 2 seconds apart, because the app
                                        // can appear only after installation finishes.
                                        for (int verifyRetries = 20; verifyRetries > 0; verifyRetries--)
                                        {
                                            SendStatusMessage($"Finalizing Special Update - Verify Update (~ 60 sec.)");
                                            var ourApp = SendAndLogSshCommand(client, $"iotstartup headed list").Split('\n').FirstOrDefault(a => a.Contains(OUR_APP_PRODUCT_NAME));

                                            // The app ID is the text after the last colon on the
                                            // matching line, trimmed; for a line ending in ": X"
                                            // it is "X".
                                            ourAppId = ourApp?.Split(':').Last().Trim();

                                            if (ourAppId != null)
                                            {
                                                break;
                                            }

                                            Log.Write($"{mIdentifier}: App not found. Retries left = {verifyRetries}");
                                            Thread.Sleep(2000);
                                        }

                                        if (ourAppId == null)
                                        {
                                            throw new ToolControlException(new ConditionInfo(ConditionCodes.HardwareFailure, ConditionLocations.LockBoardPiSpecialUpdatePackageFailedToInstall,
                                                "Failed to install package file"));
                                        }

                                        //Step 8 - Set installed app as startup
                                        SendStatusMessage($"Finalizing Special Update - Set Startup App");
                                        SendAndLogSshCommand(client, $"iotstartup add headed {ourAppId}");
                                        // The startup entry is read back to confirm that the new
                                        // app is now the headed startup app.
                                        if (SendAndLogSshCommand(client, "iotstartup startup headed").Contains(OUR_APP_PRODUCT_NAME) == false)
                                        {
                                            throw new ToolControlException(new ConditionInfo(ConditionCodes.HardwareFailure, ConditionLocations.LockBoardPiSpecialUpdatePackageFailedToInstall,
                                                "Failed to switch to updated startup app"));
                                        }

                                        //Step 9 - Remove leftover update file
                                        SendStatusMessage($"Finalizing Special Update - Cleanup update file");
                                        SendAndLogSshCommand(client, $@"del {System.IO.Path.Combine(provisioningPackagesDirectory, PACKAGE_FILE_NAME)}");
                                        // Newlines are removed so that the file name is found even
                                        // when the dir output breaks the line.
                                        string directoryContents = SendAndLogSshCommand(client, $@"dir {provisioningPackagesDirectory}").Replace("\n", "");
                                        SendStatusMessage($"Finalizing Special Update - Verify cleanup");
                                        if (directoryContents.Contains(PACKAGE_FILE_NAME))
                                        {
                                            throw new ToolControlException(new ConditionInfo(ConditionCodes.HardwareFailure, ConditionLocations.LockBoardPiSpecialUpdatePackageFailedToCleanup,
                                                $"Package file failed to delete from packages directory"));
                                        }

                                        try
                                        {
                                            SendStatusMessage($"Finalizing Special Update - UWF Enable");
                                            SendAndLogSshCommand(client, "uwfmgr filter enable", true);
                                            // Only the next-session settings are checked, since
                                            // enabling UWF takes effect after the reboot.
                                            bool uwfFilterEnabled = IsUwfFilterEnabled(client, true);

                                            SendStatusMessage($"Finalizing Special Update - Verify UWF Enable");
                                            if (!uwfFilterEnabled)
                                            {
                                                throw new ToolControlException(new ConditionInfo(ConditionCodes.HardwareFailure, ConditionLocations.UwfFailureAfterPiFirmwareInstall,
                                                    "UWF failed to re-enable"));
                                            }

                                            SendStatusMessage($"Finalizing Special Update - Waiting for OS (~60 sec.)");
                                            SendAndLogSshCommand(client, REBOOT_OS_COMMAND, false);
                                        }
                                        catch (Exception ex)
                                        {
                                            // The update itself has completed at this point, so
                                            // cleanup failures are only logged; the next boot pass
                                            // runs the Wi-Fi and UWF checks again.
                                            Log.Write($"Update completed but we failed to cleanup ... let the normal boot code re-check and re-attempt the cleanup if required: {ex}");
                                        }
                                    }

                                    VerifyAndEnableNewApp();
                                });

                                // Once retries is -1, an exception during the final wait or
                                // reconnect goes straight to the failure report instead of another
                                // attempt.
                                retries = -1; //Prevent retry
                                mSpecialCertificateUpdateActive = false;
                                
                                Thread.Sleep(OS_REBOOT_WAIT_TIME_MS);
                                // After the final reboot the link is rebuilt, and the connect
                                // handler resumes the boot status query if the state machine is in
                                // a query state.
                                HardwareInterface.ResetConnection();
                                HardwareInterface.StartConnecting();
                            }
                            catch (Exception ex)
                            {
                                if (retries > 0)
                                {
                                    Log.Write(Log.Type.Information, $"{retries} retries left ... using one now: {ex}");
                                    retries--;
                                }
                                else
                                {
                                    Log.Write(ex);
                                    retries = -1;
                                    mSpecialCertificateUpdateActive = false;
                                    if (ex is ToolControlException tce)
                                    {
                                        // Finished runs on another background task; exceptions in
                                        // that task are logged by ThreadHelper.
                                        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => Finished(tce.Condition.Condition, tce.Condition.Location));
                                    }
                                    else if (ex is SocketException se)
                                    {
                                        // Socket failures report CommunicationFailure with the
                                        // socket error code as details.
                                        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => Finished(ConditionCodes.CommunicationFailure, null, se.ErrorCode.ToString()));
                                    }
                                    else
                                    {
                                        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => Finished(ConditionCodes.HardwareFailure));
                                    }
                                }
                            }
                        }
                    }
                    // The SSH sequence blocks for several minutes in total, so it runs in the
                    // background and ProgramAttemptStart returns at once.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => ExecuteSpecialUpdate());
                }
            }
            catch (FileNotFoundException fnfe)
            {
                Log.Write(fnfe);
                this.Finished(ConditionCodes.FirmwareFileNotFound);
            }
            catch (ToolControlException tce)
            {
                Log.Write(tce);
                this.Finished(tce.Condition.Condition, tce.Condition.Location);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                this.Finished(ConditionCodes.HardwareFailure);
            }
        }

        /// <summary>
        /// Reports true only when every "Filter state:" line reads ON. With nextSessionOnly only
        /// the text after the last "Next Session Settings" heading is checked; if that heading is
        /// missing, Split returns the whole output and Last uses all of it.
        /// </summary>
        private bool IsUwfFilterEnabled(SshClient client, bool nextSessionOnly = false)
        {
            // The output is converted to ASCII and its NUL bytes are dropped so that the text
            // comparisons match.
            string uwfResponse = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(SendAndLogSshCommand(client, "uwfmgr get-config", true)).Where(c => c != 0x00).ToArray());

            if (nextSessionOnly)
            {
                uwfResponse = uwfResponse.Split(new string[] { "Next Session Settings" }, StringSplitOptions.None).Last();
            }

            var filterStates = uwfResponse.Split('\n').Where(fs => fs.Contains("Filter state:")).Select(fs => fs.Split(':').Last().Trim());
            return filterStates.All(fs => fs == "ON");
        }


        /// <summary>
        /// Runs one command on an already connected client and returns its standard output. It can
        /// first convert the output to ASCII and drop NUL bytes, both for logging and for the
        /// return value. Failures are logged with the command and rethrown.
        /// </summary>
        private string SendAndLogSshCommand(SshClient client, string command, bool removeInvalidCharactersBeforeLogging = false)
        {
            try
            {
                string output = client.CreateCommand(command).Execute();
                if(removeInvalidCharactersBeforeLogging)
                {
                    output = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(output).Where(c => c != 0x00).ToArray());
                }
                Log.Write($"{mIdentifier}: SSH COMMAND - {command}{Environment.NewLine}{output}");
                return output;
            }
            catch(Exception ex)
            {
                Log.Write($"{mIdentifier}: SSH COMMAND - {command}{Environment.NewLine}{ex}");
                throw;
            }
            
        }

        /// <summary>
        /// Opens a new SSH session as administrator for each call and runs the action on it. The
        /// session is disposed on return or on exception. Connect failures are retried after 10
        /// second pauses; n retries allow n + 1 attempts, so 9 gives up to 10 attempts and 90
        /// seconds of pauses. The last connect error is rethrown.
        /// </summary>
        private void ExecuteLockboardCommand(uint nConnectionRetries, Action<SshClient> command)
        {
            using (var client = new SshClient(HardwareInterface.IP_ADDRESS, "administrator", "<lockboard-password>"))
            {
                while(true)
                {
                    try
                    {
                        client.Connect();
                        break;
                    }
                    catch
                    {
                        if(nConnectionRetries > 0)
                        {
                            nConnectionRetries--;
                            Thread.Sleep(10000);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                
                command.Invoke(client);
            }
        }



        protected override void OnHardwareResponse(HardwareCommands command, byte[] payload)
        {
            // A reply counts as success for the retry monitor only when it is the expected reply
            // to the last command sent.
            switch (mPreviousCommand)
            {
                case HardwareCommands.GetBootStatus:
                    if (command == HardwareCommands.ReportBootStatus)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                    }
                    break;

                case HardwareCommands.FlashErase:
                    if (command == HardwareCommands.FlashEraseResponse)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                    }
                    break;

                case HardwareCommands.FlashProgram:
                    if (command == HardwareCommands.FlashProgramResponse)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                    }
                    break;

                case HardwareCommands.SelfUpdate:
                    if (command == HardwareCommands.ResponseCmd)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                        // Any ResponseCmd reply to SelfUpdate ends the boot with HardwareFailure;
                        // the code in payload byte 1 is logged.
                        Log.Write($"{HardwareCommands.SelfUpdate}: Unexpected response = {(HardwareResponseCodes)payload[1]}");
                        this.Finished(ConditionCodes.HardwareFailure, ConditionLocations.LockBoardPiCertUpdateUnexpectedResponse);
                    }
                    break;

            }

            // Boot status reports are processed whatever the previous command was.
            if (command == HardwareCommands.ReportBootStatus)
            {
                this.ProcessBootStatus(new BootStatusResponse(payload));
            }
        }
    }
}
