/*
 * Reads a requested system mode from the first payload byte and hands it, with a callback, to the
 * injected mode setter. The callback sends whatever response code the setter reports.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public class SetSystemModeHandler : ICommandHandler
    {
        private readonly Action<SystemModes, Action<HardwareResponseCodes>> mSetSystemMode;
        private SystemModes mMode;
        public bool BootModeSupport => false;

        public SetSystemModeHandler(Action<SystemModes, Action<HardwareResponseCodes>> setSystemMode)
        {
            mSetSystemMode = setSystemMode;
        }

        public void ProcessData(byte[] data)
        {
            // Only the first byte is read, and an empty array throws, which the manager turns into
            // a BadData reply.
            mMode = (SystemModes) data[0];
        }

        public string LogData()
        {
            return $"{nameof(mMode)}: {mMode}";
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            mSetSystemMode(mMode, (code) =>
            {
                var handler = new ResponseHandler( code);
                handler.Respond(sendMessage);
            });
        }
    }
}
