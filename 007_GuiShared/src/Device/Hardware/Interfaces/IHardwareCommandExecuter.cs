/*
 * Sends commands built by a command provider to the device given by DeviceId, and raises an event
 * when the connection is lost.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IHardwareCommandExecuter : IDisposable
    {
        void SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider);

        int DeviceId { get; }

        event Action ConnectionLostEvent;
    }
}
