/*
 * Sends commands with byte payloads over a hardware link and raises events for received messages
 * and connection changes.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IHwCommInterface<TCmd> : IDisposable
    {
        event Action<TCmd, byte[]> MessageReceived;
        event Action<ICommandExchanger, bool> ConnectionChangedEvent;

        void CommandSend(TCmd command, byte[] data);
    }
}
