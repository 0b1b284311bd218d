/*
 * Answers a lock-status query using LockManager's last sensor value; the request itself carries no
 * data.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.LockSystem
{
    public class RequestLockStatusHandler : ICommandHandler
    {
        private readonly LockManager mManager;
        public bool BootModeSupport => false;

        public RequestLockStatusHandler(LockManager manager)
        {
            mManager = manager;
        }

        public void ProcessData(byte[] b)
        {
            //No data to process
        }

        public string LogData()
        {
            //No message to log
            return string.Empty;
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            // The payload byte is the inverse of IsLocked: 1 means unlocked and 0 means locked.
            new ResponseHandler(HardwareResponseCodes.Success, new[] { (byte)(!mManager.IsLocked ? 1 : 0) }).Respond(sendMessage);
        }
    }
}
