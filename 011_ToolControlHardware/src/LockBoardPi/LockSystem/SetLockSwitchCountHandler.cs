/*
 * Receives two counts, turns them into LockManager's extra motor delays after the sensor change,
 * and replies Success.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.LockSystem
{
    public class SetLockSwitchCountHandler : ICommandHandler
    {
        private readonly LockManager mManager;
        private int mLockCount;
        private int mUnlockCount;
		public bool BootModeSupport => false;

        public SetLockSwitchCountHandler(LockManager manager)
        {
            mManager = manager;
        }

        public void ProcessData(byte[] data)
        {
            // Reads two UInt16 values from bytes 0–1 and 2–3 in BitConverter's platform byte
            // order. Fewer than four bytes makes the call throw.
            mLockCount = BitConverter.ToUInt16(data, startIndex: 0);
            mUnlockCount = BitConverter.ToUInt16(data, startIndex: 2);
        }

        public string LogData()
        {
            return $"{nameof(mLockCount)}={mLockCount}; {nameof(mUnlockCount)}={mUnlockCount};";
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            mManager.LockDelay_ms = ConvertFromLegacyDelay(mLockCount);
            mManager.UnlockDelay_ms = ConvertFromLegacyDelay(mUnlockCount);
            new ResponseHandler(HardwareResponseCodes.Success).Respond(sendMessage);
        }

        private int ConvertFromLegacyDelay(int legacyCount)
        {
            // Subtracts 500 and divides by 10 using integer division, with a floor of zero. For
            // example, 2000 gives 150 ms, 505 gives 0, and 400 gives -10, which is raised to 0.
            return Math.Max(0, (legacyCount - 500) / 10);
        }
    }
}
