using GuiShared.Device.Hardware.Boot;
using ToolControlHardware.Communication.Commands;
using System;
using System.Threading;
using Common;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;

namespace ToolControlDevice.Hardware.BatteryControlBoard
{
    /// <remarks>
    /// We inherit from GuiShared.Device.Hardware.Boot.BootLoaderFlashProgram versus
    /// GuiShared.Device.Hardware.Boot.Bootloader because we the image for the battery
    /// control board and are verifying with the checksum infested at boot.  For other
    /// devices that simply verify their checksum, or for battery control boards with a
    /// legacy bootloader, we use the Bootloader class.
    /// </remarks>
    public class BatteryControlBootloader: BootLoaderFlashProgram, IDisposable
    {
        /// <summary>
        /// One full set of boot status checks, with no repeat.
        /// </summary>
        const int COMMAND_RETRY_ATTEMPTS = 1;                     // Number of command sets to send (entire set of BOOT_STATUS_RESPONSE verifications, etc.
        const int COMMAND_RETRY_TIMEOUT_MILLISECONDS = 2000;      // Delay between command retry attempts
        const int DELAY_AFTER_BOOT_BEFORE_STATUS_QUERY_MILLISECONDS = 2000;          // Delay after rebooting before querying the boot status

        // Since our PSoC Bootloader does not have versioning we use a checksum to differentiate versions instead
        private const ushort BOOTLOADER_LEGACY_LOCKED_CHECKSUM = 0xF680;           // The checksum stored by the legacy bootloader to designate the application as being "locked"
        

        public BatteryControlBootloader(HardwareInterface hardwareInterface, FirmwareVersions firmwareVersions) 
            : base(
                "BatteryControlBootloader", 
                hardwareInterface, 
                firmwareVersions.BatteryControlVersion, 
                firmwareVersions.BatteryControlChecksum, 
                new FileTypesLocator(new WcfFileTransferRequest() {  Type = FileTypes.BatteryFirmware }).FullPath,
                COMMAND_RETRY_TIMEOUT_MILLISECONDS, 
                DELAY_AFTER_BOOT_BEFORE_STATUS_QUERY_MILLISECONDS, 
                COMMAND_RETRY_ATTEMPTS)
        {
        }

        /// <summary>
        /// This is only allowed from Idle. A second Start while a run is in progress throws
        /// instead of restarting it.
        /// </summary>
        public override void Start(Action<ToolControlSystem.ConditionInfo> callback)
        {
            mResultsCallback = callback;
            if (mCurrentState == BootLoaderStates.Idle)
            {
                SendStatusMessage(ToolControlSystem.LocalizedText.GUIStrings.Connecting);
                mCurrentState = BootLoaderStates.InitialBootStatusQuery;
                SendBootStatusCommand();
            }
            else
            {
                throw new InvalidOperationException("Started boot device when already in progress");
            }
        }

        /// <summary>
        /// The status message is sent first, and the reboot runs on a background task so the
        /// message can go out before the board goes silent.
        /// </summary>
        protected override void ChangeDeviceBootMode(BootStatusResponse a)
        {
            string msg;
            if (mCurrentState == BootLoaderStates.InitialBootStatusQuery)
            {
                msg = ToolControlSystem.LocalizedText.GUIStrings.ResettingDevice + " - " + ToolControlSystem.LocalizedText.GUIStrings.WaitingForBoot;
            }
            else
            {
                msg = ToolControlSystem.LocalizedText.GUIStrings.ProgramValidated + " - " + ToolControlSystem.LocalizedText.GUIStrings.WaitingForBoot;
            }
            SendStatusMessage(msg);
            // Allow message to get sent before long boot
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                Log.Write("Booting battery control board");
                SendBootExecuteCommand();
                // Gives the board time to settle after the reboot. Querying too early would miss
                // the status reply.
                Thread.Sleep(DELAY_AFTER_BOOT_BEFORE_STATUS_QUERY_MILLISECONDS);
                SendBootStatusCommand();  // Allow battery board to settle before querying.
            });
        }

        protected override void OnBootProcessFinished(ConditionCodes result, ConditionLocations? location, string details)
        {
            // Marks the retry monitor as successful for any result, Fail included, so no further
            // retries are sent after the result is reported.
            mRetryMonitor.CommandWasSuccessful();
            mResultsCallback?.Invoke(new ToolControlSystem.ConditionInfo(result,  location ?? ConditionLocations.Default, details));
        }

        /// <summary>
        /// A legacy bootloader reports this fixed locked checksum in place of the image checksum.
        /// In that case only the version is compared. Any other checksum is checked by the base
        /// class.
        /// </summary>
        protected override bool BootStatusIsValid(BootStatusResponse reportedBootStatus)
        {
            // We must check the checksum to see if we have a legacy bootloader.  In that case we ignore the checksum as it validates itself and go with only the version.
            if (reportedBootStatus.StoredChecksum == BOOTLOADER_LEGACY_LOCKED_CHECKSUM)
            {
                Log.Write("Legacy Battery Control Bootloader detected.  Skipping checksum verification.");
                return reportedBootStatus.Version == mExpectedVersion;
            }
            else
            {
                return base.BootStatusIsValid(reportedBootStatus);
            }
        }
    }
}
