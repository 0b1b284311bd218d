/*
 * Turns decoded packets from the portal board's serial interface into events, and hands high-level
 * portal commands to a PortalCommandQueue built around this board. Every PortalControlRead payload
 * is first reported raw as ASCII text. It is then checked for a switch-state event or for number
 * pad input. Every message, whatever its command, is afterwards passed to base.ProcessResponse.
 */
using System;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.Portal;
using ToolControlDevice.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.PortalControlBoard
{
    public class ControlBoard : AbstractHardwareCommandExecutor, INumPadInputEventProvider, IPortalSwitchReadEventProvider, IPortalControlCommandExecutor
    {
        private PortalCommandQueue mPortalCommandQueue;

        public event Action<string> PollDataReported = null;
        public event Action<string> NumPadInputEvent = null;
        public event Action<PortalSwitchStates> SwitchStatesReportedEvent = null;

        public ControlBoard(HardwareInterface hwInterface) : 
            base(hwInterface, "Portal Control Board", 2, 0, true)
        {
            mPortalCommandQueue  = new PortalCommandQueue(this);
        }

        public override void Dispose()
        {
            // The queue is disposed before the base executor it was built around.
            mPortalCommandQueue.Dispose();
            base.Dispose();
        }
        protected override void OnHardwareInterfaceMessageReceivedEvent(HardwareCommands command, byte[] payload)
        {
            if (command == HardwareCommands.PortalControlRead && payload != null && payload.Length > 0)
            {
                PollDataReported?.Invoke(System.Text.Encoding.ASCII.GetString(payload));
                // A payload starting with EVENT_HEADER is an event report. Only the 14-byte report
                // with 'S' and 'W' at indexes 1 and 2 is decoded; any other event is only logged.
                if (payload[0] == HardwareInterface.EVENT_HEADER)
                {
                    if (payload.Length == 14 && 
                        payload[1] == 'S' && 
                        payload[2] == 'W')
                    {
                        // The switch report has fixed offsets. An ASCII '0' at index 5 means the
                        // light beam is broken, and an ASCII '1' at index 8 means the front door
                        // is open; any other character reads as the opposite state.
                        bool lightBeamBroken = payload[5] == '0';
                        bool frontDoorOpen = payload[8] == '1';

                        var handler = SwitchStatesReportedEvent;
                        handler?.Invoke(new PortalSwitchStates
                        {
                            FrontDoorSwitchIsOpen = frontDoorOpen,
                            LightBeamSwitchIsBroken = lightBeamBroken,
                        });
                    }
                    else
                    {
                        Common.Log.Write(System.Text.Encoding.ASCII.GetString(payload));
                    }
                }
                else if (payload[0] != 0x1B && 
                         payload[0] != 0x1C && 
                         payload.Length >= 4 && 
                         payload[0] == 0x5C && 
                         payload[1] == 0x41 && 
                         payload[2] == 0x21 && 
                         payload[3] == 0x1D)
                {
                    // Number pad input follows a fixed four-byte prefix, 0x5C 0x41 0x21 0x1D. Only
                    // the text after it is raised, so a payload of exactly four bytes raises an
                    // empty string.
                    NumPadInputEvent?.Invoke(System.Text.Encoding.ASCII.GetString(payload, 4, payload.Length - 4));
                }
            }

            // Reached for every command and payload, including null or empty ones and those
            // already raised as events above.
            base.ProcessResponse(payload, false);
        }

        public void SendCommandToDevice(AbstractPortalControlCommand portalCommand)
        {
            // The command goes to the queue; no bytes are written here.
            mPortalCommandQueue.CommandRequest(portalCommand);
        }
    }
}
