using System;

namespace ToolControlHardware.Communication.Commands
{
    /// <summary>
    /// Received messages are reported through MessageReceived as a command code and its payload.
    /// </summary>
    public interface ICommandExchanger : IDisposable
    {
        event Action<HardwareCommands, byte[]> MessageReceived;
        event Action<ICommandExchanger, bool> ConnectionChangedEvent;
        /// <summary>
        /// Sends a command with the current header strategy used by this instance of the class.
        /// </summary>
        void CommandSend(HardwareCommands command, byte[] data);
        /// <summary>
        /// Starts setting up communications. <see cref="Connected"/> when connection with hardware is established
        /// </summary>
        void StartConnecting();

        /// <summary>
        /// Changes are also reported through ConnectionChangedEvent.
        /// </summary>
        bool Connected { get; }
    }
}
