/*
 * Handles a command that switches one LED group. ProcessData stores the requested state and group,
 * and Respond applies it through IlluminationManager and then replies Success.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.IlluminationSystem
{
    public class SetSystemLedHandler : ICommandHandler
    {
        private const int FRONT_LEDS_COMMAND_CODE = 0x41;
        private readonly IlluminationManager mManager;
        private bool mIsOn;
        private bool mIsFrontLeds;
		public bool BootModeSupport => false;

        public SetSystemLedHandler(IlluminationManager manager)
        {
            mManager = manager;
        }

        public void ProcessData(byte[] data)
        {
            // Needs at least two bytes. Only 0x01 in byte 0 means on, and any byte 1 other than
            // 0x41 selects the rear LEDs.
            mIsOn = data[0] == 0x01;
            mIsFrontLeds = data[1] == FRONT_LEDS_COMMAND_CODE;
        }

        public string LogData()
        {
            return $"{nameof(mIsOn)}={mIsOn}; {nameof(mIsFrontLeds)}={mIsFrontLeds};";
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            if (mIsFrontLeds)
            {
                mManager.FrontLeds = mIsOn;
            }
            else
            {
                mManager.RearLeds = mIsOn;
            }
            // Success is sent even when the manager ignored the write in bypass mode.
            new ResponseHandler(HardwareResponseCodes.Success).Respond(sendMessage);
        }
    }
}
