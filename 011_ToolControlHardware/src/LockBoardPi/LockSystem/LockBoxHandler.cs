/*
 * Handles a lock or unlock command. ProcessData records the direction, and Respond starts that run
 * on LockManager; the reply goes out only when the manager's callback reports a result.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.LockSystem
{
    public class LockBoxHandler : ICommandHandler
    {
        private readonly LockManager mManager;
        private bool mIsUnlock;
        public bool BootModeSupport => false;

        public LockBoxHandler(LockManager manager)
        {
            mManager = manager;
        }

        public string LogData() => mIsUnlock ? "Unlock" : "Lock";

        public void ProcessData(byte[] data)
        {
            // Any nonzero first byte requests an unlock, and zero requests a lock.
            mIsUnlock = data[0] != 0;
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            if (mIsUnlock)
            {
                // The reply may be sent at once, when the manager answers Busy or the box is
                // already in place. Otherwise it comes later, from the timeout timer or from a
                // task started on a sensor change.
                mManager.Unlock(result =>
                {
                    new ResponseHandler(result).Respond(sendMessage);
                });
            }
            else
            {
                mManager.Lock(result =>
                {
                    new ResponseHandler(result).Respond(sendMessage);
                });
            }
        }
    }
}
