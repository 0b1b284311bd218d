/*
 * Handles the battery eject mode command in two steps: ProcessData stores whether the first
 * payload byte is non-zero, then Respond passes that flag to the eject-mode callback and replies
 * Success with no payload. Calling Respond before any ProcessData passes false.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
    public class BatteryEjectModeHandler : ICommandHandler
    {
        private readonly Action<bool> mSetEjectModeCallback;

        private bool mIsActivating;

        public bool BootModeSupport => false;

        public BatteryEjectModeHandler(Action<bool> setEjectModeCallback)
        {
            mSetEjectModeCallback = setEjectModeCallback;
        }

        public void ProcessData(byte[] data)
        {
            mIsActivating = data[0] != 0;
        }

        public string LogData() => $"{nameof(mIsActivating)}={mIsActivating}";

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            mSetEjectModeCallback?.Invoke(mIsActivating);

            new ResponseHandler(HardwareResponseCodes.Success, null).Respond(sendMessage);
        }
    }
}
