/*
 * Camera board executor that receives messages from a HardwareInterface and turns each incoming
 * command into an event or a log entry. ROI payloads are decoded into tool and tag detection data,
 * and archive image pieces are forwarded raw, followed by a completion event. Command responses go
 * back to the base executor so that its retry handling sees them. A boot status is treated as a
 * FASTBOOT fault and, when the reported checksums match and the board is in boot mode, answered
 * with a boot command to try to recover. On disconnect the executor restarts connecting before the
 * base class handles the change.
 */
using System;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class CameraHW : AbstractHardwareCommandExecutor, IHardwareCommandExecutorWithErrorEvent, IImageEventProvider, IToolDetectEventProvider
    {
        /// <summary>
        /// Passed to the base executor as its command retry count; responses reach that retry logic
        /// only through the ResponseCmd case below.
        /// </summary>
        private const int COMMAND_RETRY_ATTEMPTS = 1;

        #region IImageEventProvider

        /// <summary>
        /// No buffering happens here: each ArchiveImage payload is raised as it arrives, and
        /// ImageSetCompleteEvent carries only the device id when the transfer-complete message
        /// comes in.
        /// </summary>
        public event Action<int, byte[]> ImagePieceReceivedEvent;
        public event Action<int> ImageSetCompleteEvent;
        #endregion

        #region IToolDetectEventProvider

        public event Action<int, ToolDetectionRoiData> ToolDetectionReceivedEvent;
        public event Action<int, TagDetectionRoiData> TagDetectionReceivedEvent;

        #endregion

        public event Action<ToolControlSystem.ConditionInfo> HardwareErrorEvent;

        public int CameraBoardVersion { get; }

        public CameraHW(HardwareInterface hwInterface, int cameraId, int cameraBoardVersion) : base(hwInterface, $"Camera {cameraId}", COMMAND_RETRY_ATTEMPTS, cameraId)
        {
            CameraBoardVersion = cameraBoardVersion;
        }

        protected override void OnHardwareInterfaceMessageReceivedEvent(HardwareCommands command, byte[] payload)
        {
            switch (command)
            {
                case HardwareCommands.DrawerROIData:
                    // The payload is decoded by the ToolDetectionRoiData constructor before the
                    // null check on listeners is known to matter, so decoding happens only when a
                    // subscriber exists.
                    ToolDetectionReceivedEvent?.Invoke(DeviceId, new ToolDetectionRoiData(payload));
                    break;

                case HardwareCommands.ReportTagData:
                    TagDetectionReceivedEvent?.Invoke(DeviceId, new TagDetectionRoiData(payload));
                    break;

                case HardwareCommands.ArchiveImage:
                    ImagePieceReceivedEvent?.Invoke(DeviceId, payload);
                    break;

                case HardwareCommands.ArchiveImageTransferComplete:
                    ImageSetCompleteEvent?.Invoke(DeviceId);
                    break;

                case HardwareCommands.Heartbeat:
                    break;

                case HardwareCommands.ReportBootStatus:
                    // The camera boot loader will send out a boot status when booted while it is in an abnormal state.  Camera firmware should never send out a boot status while running in normal mode.  Consider a boot status a fault/error.
                    Common.Log.Write(Common.Log.Type.Error, $"Camera {DeviceId} received boot status command post boot.  Probably a FASTBOOT fault.");
                    var bootStatus = new BootStatusResponse(payload);
                    Common.Log.Write(bootStatus.LogInfo());
                    // The error event is raised before the recovery attempt, so listeners learn of
                    // the FASTBOOT fault even if the boot command below brings the camera back.
                    HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.FASTBOOT, ToolControlSystem.Enums.ConditionLocations.CameraHW, DeviceId.ToString()));

                    // perform some quick checks to see if camera automatically went into boot loader due to hardware fault and can be recovered with a boot command
                    if ((bootStatus.CalculatedChecksum == bootStatus.StoredChecksum) && (bootStatus.BootModeStatus == BootStatusResponse.BootModeStatusValues.BootMode))
                    {
                        Common.Log.Write($"Camera {DeviceId} checksums match and in boot mode, will tell camera to boot to try and recover");
                        // Sent straight through the hardware interface rather than through the
                        // base executor, so no response is awaited and no retry is made for it.
                        mHardwareInterface.CommandSend(HardwareCommands.BootLoaderExecute, new[] { (byte)0xa3 });
                    }
                    else
                    {
                        // On a checksum mismatch or any mode other than boot mode, nothing is sent
                        // to the camera; the fault has already been reported above.
                        Common.Log.Write(Common.Log.Type.Error, $"Camera {DeviceId} not a valid boot status, something is really wrong");
                    }
                    break;

                case HardwareCommands.ResponseCmd:
                    // Pass this down to the abstract hardware executor instance to allow the command retry count to work properly
                    base.ProcessResponse(payload, false);
                    break;

                default:
                    // Unknown commands are logged with their payload length and otherwise dropped.
                    Common.Log.Write(Common.Log.Type.Warning, $"Camera {DeviceId} ignoring command {command} payload size {payload.Length}");
                    break;
            }
        }

        protected override void OnHardwareInterfaceConnectionChangedEvent(object sender, bool isConnected)
        {
            // Reconnecting only happens when the interface is a HardwareInterface; for any other
            // implementation the cast yields null and nothing is restarted.
            if (!isConnected)
            {
                (mHardwareInterface as HardwareInterface)?.StartConnecting();
            }
            // The base handler runs after the reconnect has been started, on both connect and
            // disconnect.
            base.OnHardwareInterfaceConnectionChangedEvent(sender, isConnected);
        }
    }
}
