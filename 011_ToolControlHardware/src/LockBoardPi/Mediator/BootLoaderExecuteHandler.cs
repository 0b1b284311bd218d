/*
 * Command handler with no payload that, when asked to respond, runs the action given at
 * construction instead of sending a reply; it reports that it supports boot mode.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.Mediator
{
    public class BootLoaderExecuteHandler : ICommandHandler
    {
        private readonly Action mExecute;
        public bool BootModeSupport => true;

        public BootLoaderExecuteHandler(Action executeAction)
        {
            mExecute = executeAction;
        }

        public void ProcessData(byte[] b)
        {
            // no data needed
        }

        public string LogData()
        {
            return null;
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            // Nothing is sent through sendMessage here, so any reply is left to the injected
            // action.
            mExecute();
        }
    }
}
