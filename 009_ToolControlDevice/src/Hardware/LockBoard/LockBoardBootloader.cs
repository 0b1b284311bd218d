/*
 * Runs the lock board boot and firmware check over the socket, and adds a connection watchdog to
 * the base flash program. Start requests boot status at once if the socket is connected; otherwise
 * it arms an 8-second timer. A connection reloads the attempt count and, in either status-query
 * state, stops the timer and requests status. ChangeDeviceBootMode sends the execute command and
 * waits for the connection again. Each timeout uses one attempt, and when none remain the run
 * finishes with a code chosen by state.
 */
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem.Wcf;
using GuiShared.Device.Hardware.Boot;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Enums;
using System;
using Common;

namespace ToolControlDevice.Hardware.LockBoard
{
    public class LockBoardBootloader : BootLoaderFlashProgram, IDisposable
    {
        private const bool BYPASS_BOOTLOADER_FOR_ATTACHED_EMULATOR = false;
        private const int COMMAND_RETRY_ATTEMPTS = 1;
        private const int COMMAND_RETRY_TIMEOUT_MILLISECONDS = 8000;
        private const int CONNECTION_TIMEOUT_SECONDS = 8;
        /// <summary>
        /// Six windows of CONNECTION_TIMEOUT_SECONDS. Starting from 6, the sixth timeout brings the
        /// count to 0, so waiting ends after about 48 seconds without a connection.
        /// </summary>
        private const int CONNECTION_ATTEMPTS_RELOAD_VALUE = 6;
        private TimerWithStatusUpdate mTimeoutTimer;

        private HardwareInterface HardwareInterface => (HardwareInterface)mHardwareInterface;
        private int mRemainingConnectionTimeouts = CONNECTION_ATTEMPTS_RELOAD_VALUE;

        public LockBoardBootloader(HardwareInterface hardwareInterface, FirmwareVersions firmwareVersions) :
            base("LockBoardBootloader", hardwareInterface,
                firmwareVersions.LockBoardVersion, firmwareVersions.LockBoardChecksum,
                new FileTypesLocator(new WcfFileTransferRequest() { Type = FileTypes.LockBoardFirmware }).FullPath,
                COMMAND_RETRY_TIMEOUT_MILLISECONDS, COMMAND_RETRY_TIMEOUT_MILLISECONDS, COMMAND_RETRY_ATTEMPTS)

        {
            mTimeoutTimer = new TimerWithStatusUpdate();
        }

        #region BootLoaderFlashProgram

        protected override void OnHardwareInterfaceConnectionChanged(object sender, bool isConnected)
        {
            // On disconnect, reconnecting is requested again. StartConnecting does nothing if
            // already connected; otherwise it retries after its 4-second delay.
            if (isConnected)
            {
                // Boot loader notification
                mRemainingConnectionTimeouts = CONNECTION_ATTEMPTS_RELOAD_VALUE;

                // A connection stops the watchdog and requests boot status only in the two
                // status-query states.
                if (mCurrentState == BootLoaderStates.InitialBootStatusQuery ||
                    mCurrentState == BootLoaderStates.FinalBootStatusQuery)
                {
                    mTimeoutTimer.StopTimer();
                    SendBootStatusCommand();
                }
            }
            else
            {
                // Program notification
                HardwareInterface.StartConnecting();
            }

        }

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

        public override void Start(Action<ToolControlSystem.ConditionInfo> callback)
        {
            // Any state other than Idle throws, so only one boot run can be active per instance.
            if (mCurrentState != BootLoaderStates.Idle)
            {
                throw new InvalidOperationException("Attempt to BootDevice when a boot operation is already active");
            }

            mResultsCallback = callback;
            mCurrentState = BootLoaderStates.InitialBootStatusQuery;

            // Immediately issue status request if socket is already open
            if (HardwareInterface.Connected)
            {
                SendBootStatusCommand();
            }
            else
            {
                // When not yet connected, the first window shows the plain connecting text, and
                // OnHardwareInterfaceConnectionChanged stops this timer when the socket opens.
                mTimeoutTimer.StartTimer(CONNECTION_TIMEOUT_SECONDS, ToolControlSystem.LocalizedText.GUIStrings.Connecting, SendStatusMessage, OnConnectionTimeout);
            }
        }

        private void OnConnectionTimeout()
        {
            // Example: a count of 6 becomes 5, so the timer restarts with a message showing [2],
            // since 5 / 2 is integer division; when the count reaches 0, the run ends.
            mRemainingConnectionTimeouts--;
            if (mRemainingConnectionTimeouts > 0)
            {
                mTimeoutTimer.StartTimer(CONNECTION_TIMEOUT_SECONDS, GetConnectionAttemptMessage(), SendStatusMessage, OnConnectionTimeout);
            }
            else
            {
                SendStatusMessage($"{ToolControlSystem.LocalizedText.GUIStrings.Connecting} - {ToolControlSystem.LocalizedText.GUIStrings.Timeout}");
                // Still being in the initial query means the board never connected at all.
                // Otherwise the board was told to boot and did not come back, so a different code
                // is reported.
                if (mCurrentState == BootLoaderStates.InitialBootStatusQuery)
                {
                    Finished(ConditionCodes.NoResponseFromTargetProgram);
                }
                else
                {
                    Finished(ConditionCodes.ExecuteCommandFailedToConnect);
                }
            }
        }

        protected override void ChangeDeviceBootMode(BootStatusResponse a)
        {
            Log.Write($"{mIdentifier}: Booting device");
            // The execute command is followed by a connection wait that uses the same attempt
            // budget, which is reloaded when the board reconnects.
            SendBootExecuteCommand();
            mTimeoutTimer.StartTimer(CONNECTION_TIMEOUT_SECONDS, GetConnectionAttemptMessage(), SendStatusMessage, OnConnectionTimeout);
        }

        private string GetConnectionAttemptMessage()
        {
            if (mCurrentState == BootLoaderStates.InitialBootStatusQuery)
            {
                return $"{ToolControlSystem.LocalizedText.GUIStrings.ResettingDevice} - {ToolControlSystem.LocalizedText.GUIStrings.WaitingForBoot} [{mRemainingConnectionTimeouts / 2}]";
            }
            else
            {
                return $"{ToolControlSystem.LocalizedText.GUIStrings.ProgramValidated} - {ToolControlSystem.LocalizedText.GUIStrings.WaitingForBoot} [{mRemainingConnectionTimeouts / 2}]";
            }
        }

        protected override void OnBootProcessFinished(ConditionCodes result, ConditionLocations? location, string details)
        {
            // Marks the retry monitor successful and stops the watchdog before reporting, so no
            // timeout fires after the result; a null location is reported as NotSpecified.
            mRetryMonitor.CommandWasSuccessful();
            mTimeoutTimer.StopTimer();
            mResultsCallback?.Invoke(new ToolControlSystem.ConditionInfo(result, location ?? ConditionLocations.NotSpecified, details));
        }

        protected override void ProcessBootStatus(BootStatusResponse reportedBootStatus)
        {
            base.ProcessBootStatus(reportedBootStatus);
        }
        #endregion
    }
}
