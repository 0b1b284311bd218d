using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public interface ICommandHandler
    {
        /// <summary>
        /// Tells whether this handler may run while the system is in boot mode.
        /// </summary>
        bool BootModeSupport { get; }

        /// <summary>
        ///   Process the data received in the command.
        /// </summary>
        /// <param name="data">The received data</param>
        void ProcessData(byte[] data);

        /// <summary>
        ///   Respond to the command and set up the response.
        /// </summary>
        /// <param name="sendMessage">Function to send the response command's data.</param>
        void Respond(Action<HardwareCommands, byte[], string> sendMessage);

        /// <summary>
        /// Returns this command's data as a string for logging.
        /// </summary>
        string LogData();
    }
}
