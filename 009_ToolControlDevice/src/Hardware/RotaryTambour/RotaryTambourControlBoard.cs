/*
 * Command executor for the tambour control board that checks each incoming packet for unsolicited
 * board messages before normal response handling. A door-closed notice raises DoorCloseDetected,
 * and override switch messages raise OverrideButtonStateChanged with the switch state. Everything
 * else goes to base.ProcessResponse as a reply to a pending command.
 */
using System;
using System.Text;
using GuiShared;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using Common;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    public class RotaryTambourControlBoard : AbstractHardwareCommandExecutor, IRotaryTambourController
    {
        #region Constants

        /// <summary>
        /// Matched exactly, after trimming, against the whole message.
        /// </summary>
        private const string SPONTANEOUS_DOOR_CLOSED_MESSAGE = "-FDC-OK";
        private const string OVERRIDE_BUTTON_MESSAGE_START = "OVERRIDE SWITCH";

        #endregion

        #region Events - public

        public event Action DoorCloseDetected;
        public event Action<bool> OverrideButtonStateChanged;

        #endregion

        #region C'tors - public

        public RotaryTambourControlBoard(IHardwareInterface hwInterface) : base(hwInterface, "Rotary Tambour Control Board")
        {
        }

        #endregion
        public BinFetcher.RotaryTambourBin CurrentPosition { get; set; }

        /// <summary>
        /// Payloads come from HardwareInterface with the CR terminator still attached, so they are
        /// decoded and trimmed before comparison.
        /// </summary>
        protected override void OnHardwareInterfaceMessageReceivedEvent(HardwareCommands command, byte[] payload)
        {
            var message = PayloadConvertToString(payload);

            if (string.Equals(message, SPONTANEOUS_DOOR_CLOSED_MESSAGE, StringComparison.InvariantCulture))
            {
                DoorCloseDetected?.Invoke();
            }
            else if (message.StartsWith(OVERRIDE_BUTTON_MESSAGE_START, StringComparison.InvariantCulture))
            {
                // For example, a message such as "OVERRIDE SWITCH-ON" gives true. An override
                // message ending in neither suffix is only logged and never reaches
                // ProcessResponse.
                if (message.EndsWith("-ON"))
                {
                    OverrideButtonStateChanged?.Invoke(true);
                }
                else if (message.EndsWith("-OFF"))
                {
                    OverrideButtonStateChanged?.Invoke(false);
                }
                else
                {
                    Log.Write(Log.Type.Error, $"Unexpected message received: {message}");
                }
            }
            else
            {
                base.ProcessResponse(payload, false);
            }
        }

        protected override string PayloadConvertToString(byte[] payload)
        {
            // Trim strips surrounding whitespace, including the CR terminator.
            return Encoding.ASCII.GetString(payload).Trim();
        }
    }
}
