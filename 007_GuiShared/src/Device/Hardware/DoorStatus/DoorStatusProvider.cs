using System;
using Common;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.DoorStatus
{
    /// <summary>
    /// Sends the door unlock and status request commands, and reports each DoorStatus message the
    /// board sends. Commands go through the executor that owns the hardware interface.
    /// </summary>
    public class DoorStatusProvider : IDoorStatusProvider, IHardwareMessageHandler
    {
        private readonly IHardwareCommandExecuter mCommandExecutor;

        public DoorStatusProvider(IHardwareInterface hwInterface, IHardwareCommandExecuter commandExecutor)
        {
            mCommandExecutor = commandExecutor;
        }

        public event Action<DoorStatusData> DoorStatusUpdated;

        public void UnlockDoor(Action<CommandResults> callback)
        {
            mCommandExecutor.SendCommandToDevice(new UnlockDoorCommand(callback));
        }

        public void DoorStatusRequest(Action<CommandResults> callback)
        {
            mCommandExecutor.SendCommandToDevice(new DoorStatusRequestCommand(callback));
        }

        public bool HardwareMessageHandler(HardwareCommands command, byte[] payload)
        {
            if (command != HardwareCommands.DoorStatus)
            {
                return false;
            }

            // Shorter messages cannot be decoded and are only logged.
            if (payload == null || payload.Length < 2)
            {
                Log.Write(Log.Type.Warning, $"Door status message too short (payload {payload?.ToHexString()})");
                return true;
            }

            var status = new DoorStatusData(payload);
            Log.Write(status.LogInfo());
            DoorStatusUpdated?.Invoke(status);
            return true;
        }

        public bool ReportErrorStateHandler(ReportErrorStateErrors error)
        {
            return false;
        }
    }
}
