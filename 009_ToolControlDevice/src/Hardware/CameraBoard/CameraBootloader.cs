/*
 * Runs the camera board's boot and flash sequence on top of BootLoaderFlashProgram. Start moves
 * from Idle to InitialBootStatusQuery and asks the camera for its boot status, first waiting for a
 * connection if there is none. A valid image is rebooted under FinalBootStatusQuery, and the
 * reconnect that follows counts as success. An invalid image goes to the base programming path.
 * One TimerWithStatusUpdate guards both the first connection wait and the reboot wait, shows
 * status text while it runs, and calls OnConnectionTimeout if the link does not come back;
 * OnBootProcessFinished stops it and hands a ConditionInfo to the callback stored by Start.
 */
using System;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Boot;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class CameraBootloader : BootLoaderFlashProgram
    {
        /// <summary>
        /// The retry count and the two millisecond timeouts go to the base constructor for its
        /// command retries; the *_SECONDS values are handed to mTimeoutTimer.
        /// </summary>
        private const int COMMAND_RETRY_ATTEMPTS = 1;
        private const int INITIAL_CONNECTION_TIMEOUT_SECONDS = 10;
        private const int REBOOT_CONNECTION_TIMEOUT_SECONDS = 10;
        /// <summary>
        /// ChangeDeviceBootMode uses this when the camera sits in the master slot; every other slot
        /// waits REBOOT_CONNECTION_TIMEOUT_SECONDS.
        /// </summary>
        private const int REBOOT_MASTER_SLOT_CONNECTION_TIMEOUT_SECONDS = 30;
        private const int COMMAND_RETRY_TIMEOUT_MILLISECONDS = 3000;
        private const int ERASE_RETRY_TIMEOUT_MILLISECONDS = 12000;

        /// <summary>
        /// Created in the constructor and released and set to null in Dispose, so no method may use
        /// it after Dispose.
        /// </summary>
        private TimerWithStatusUpdate mTimeoutTimer;

        private HardwareInterface HardwareInterface => (HardwareInterface) mHardwareInterface;

        /// <summary>
        /// Post-decremented in ProcessBootStatus. The values 3, 2 and 1 pass the "&gt; 0" test, so
        /// three unexpected final statuses are retried and the fourth ends with FailDevice.
        /// </summary>
        private int mUnexpectedBootStatusAttempts = 3;

        /// <summary>
        /// The camera slot name becomes the identifier used in log text, and the firmware file path
        /// comes from the locator for the CameraFirmware file type.
        /// </summary>
        public CameraBootloader(HardwareInterface hardwareInterface, FirmwareVersions firmwareVersions)
            : base(hardwareInterface.CameraSlot.ToString(), hardwareInterface, firmwareVersions.CameraVersion, firmwareVersions.CameraChecksum, new FileTypesLocator(new WcfFileTransferRequest {Type = FileTypes.CameraFirmware}, null, false).FullPath, COMMAND_RETRY_TIMEOUT_MILLISECONDS, ERASE_RETRY_TIMEOUT_MILLISECONDS, COMMAND_RETRY_ATTEMPTS)
        {
            mTimeoutTimer = new TimerWithStatusUpdate();
        }

        protected override void OnHardwareInterfaceConnectionChanged(object sender, bool isConnected)
        {
            if (isConnected)
            {
                // A reconnect in either waiting state ends the timeout. The reconnect after the
                // validated image is started counts as success; before that the camera is asked
                // for its boot status.
                if (mCurrentState == BootLoaderStates.InitialBootStatusQuery || mCurrentState == BootLoaderStates.FinalBootStatusQuery)
                {
                    mTimeoutTimer.StopTimer();

                    if (mCurrentState == BootLoaderStates.FinalBootStatusQuery)
                    {
                        Finished(ConditionCodes.Success);
                    }
                    else
                    {
                        SendBootStatusCommand();
                    }
                }
            }
            else
            {
                // Any loss of connection starts a new connect, whatever the state. This is how the
                // camera's reset during a reboot is followed by the reconnect that the waiting
                // states look for.
                HardwareInterface.StartConnecting();
            }
        }

        /// <summary>
        /// The base is disposed first, then the timer is stopped and released; the null check makes
        /// a second Dispose harmless.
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
        /// Only an idle loader may start, and any other state throws. The callback is stored before
        /// the state changes, so results reported from here on reach it.
        /// </summary>
        public override void Start(Action<ConditionInfo> callback)
        {
            if (mCurrentState == BootLoaderStates.Idle)
            {
                mResultsCallback = callback;
                mCurrentState = BootLoaderStates.InitialBootStatusQuery;

                if (HardwareInterface.Connected)
                {
                    // Already connected: the status query goes out at once and no timer is
                    // started.
                    SendBootStatusCommand();
                }
                else
                {
                    // The timer is started before the connect request, so a connection reported
                    // straight away still finds a running timer to stop.
                    mTimeoutTimer.StartTimer(INITIAL_CONNECTION_TIMEOUT_SECONDS, GUIStrings.Connecting, SendStatusMessage, OnConnectionTimeout);
                    HardwareInterface.StartConnecting();
                }
            }
            else
            {
                throw new InvalidOperationException("Attempt to BootDevice when a boot operation is already active");
            }
        }

        /// <summary>
        /// The state picks the result code: InitialBootStatusQuery means the first connection never
        /// came, and any other state means the camera did not return after a reboot.
        /// </summary>
        private void OnConnectionTimeout()
        {
            SendStatusMessage($"{GUIStrings.Connecting} - {GUIStrings.Timeout}");

            if (mCurrentState == BootLoaderStates.InitialBootStatusQuery)
            {
                Finished(ConditionCodes.CameraInitialConnectionTimeout);
            }
            else
            {
                Finished(ConditionCodes.CameraRebootConnectionTimeout);
            }
        }

        protected override void ProcessBootStatus(BootStatusResponse reportedBootStatus)
        {
            if (mCurrentState == BootLoaderStates.InitialBootStatusQuery && reportedBootStatus.BootModeStatus == BootStatusResponse.BootModeStatusValues.BootMode)
            {
                // A camera already in boot mode at the first query is not programmed; the sequence
                // ends here.
                Finished(ConditionCodes.CameraAlreadyInBootMode);
            }
            else if (mCurrentState == BootLoaderStates.FinalBootStatusQuery)
            {
                // Example: with 1 left, the test sees 1, the counter drops to 0 and the log says 0
                // attempts remaining; the next unexpected status sees 0 and fails.
                if (mUnexpectedBootStatusAttempts-- > 0)
                {
                    Common.Log.Write(Common.Log.Type.Error, $"Got unexpected boot status from camera {mIdentifier}... trying again {mUnexpectedBootStatusAttempts} attempts remaining");
                    // Going back to InitialBootStatusQuery makes the base logic send the reboot again.
                    mCurrentState = BootLoaderStates.InitialBootStatusQuery;
                    base.ProcessBootStatus(reportedBootStatus);
                }
                else
                {
                    Finished(ConditionCodes.FailDevice, ConditionLocations.Image, $"Unexpected boot status response after camera {mIdentifier} boot");
                }
            }
            else if (mCurrentState == BootLoaderStates.InitialBootStatusQuery)
            {
                // In normal mode a valid image is rebooted and its reconnect is the final check;
                // an invalid one is programmed and then queried again.
                if (BootStatusIsValid(reportedBootStatus))
                {
                    // The state must change before ChangeDeviceBootMode so that its status text
                    // reads ProgramValidated, and so that the reconnect after the reboot is
                    // treated as success.
                    mCurrentState = BootLoaderStates.FinalBootStatusQuery;
                    ChangeDeviceBootMode(reportedBootStatus);
                }
                else
                {
                    ProgramAttemptStart(reportedBootStatus);
                }
            }
            else
            {
                // Every state not handled above keeps the base behaviour.
                base.ProcessBootStatus(reportedBootStatus);
            }
        }

        protected override void ChangeDeviceBootMode(BootStatusResponse response)
        {
            Common.Log.Write(mIdentifier + ": Booting device");
            // The boot execute command is sent first, and the timer then waits for the reconnect
            // that the reboot causes.
            SendBootExecuteCommand();

            string attemptingToBootStatusText;
            // This state is reached through the retry path, where the base logic reboots the
            // camera again, so the text says the device is being reset; after a validated image it
            // says ProgramValidated.
            if (mCurrentState == BootLoaderStates.InitialBootStatusQuery)
            {
                attemptingToBootStatusText = GUIStrings.ResettingDevice + " - " + GUIStrings.WaitingForBoot;
            }
            else
            {
                attemptingToBootStatusText = GUIStrings.ProgramValidated + " - " + GUIStrings.WaitingForBoot;
            }

            mTimeoutTimer.StartTimer(this.HardwareInterface.CameraSlot == CameraHardwareSlots.Master ? REBOOT_MASTER_SLOT_CONNECTION_TIMEOUT_SECONDS : REBOOT_CONNECTION_TIMEOUT_SECONDS, attemptingToBootStatusText, SendStatusMessage, OnConnectionTimeout);
        }

        protected override void OnBootProcessFinished(ConditionCodes result, ConditionLocations? location, string details)
        {
            // Marking the last command successful stops the retry monitor from acting after the
            // sequence has ended.
            mRetryMonitor.CommandWasSuccessful();

            mTimeoutTimer.StopTimer();

            // When no location is given, Image is used.
            mResultsCallback?.Invoke(new ConditionInfo(result, location ?? ConditionLocations.Image, details));
        }

        protected override void OnHardwareResponse(HardwareCommands command, byte[] payload)
        {
            if (mCurrentState == BootLoaderStates.InitialBootStatusQuery && command == HardwareCommands.ResponseCmd)
            {
                // in this state these are both indications that the fastboot line is in the wrong state, they expect a reset
                Common.Log.Write(Common.Log.Type.Error, $"{mIdentifier} received {command} during bootloader, suspect FASTBOOT line is in unexpected active state");
                // The details name the camera so the report shows which slot failed.
                Finished(ConditionCodes.CameraUnexpectedInvalidCommand, details: GUIStrings.Camera + ": " + mIdentifier);
            }
            else
            {
                base.OnHardwareResponse(command, payload);
            }
        }
    }
}
