/*
 * Handles a power-off request, and only for the PC motherboard. ProcessData decodes the device,
 * the on/off state and an optional delay. Respond either rejects the request or runs the pre-kill
 * action and then the kill action on a background task, at once or after the delay.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.Mediator
{
    public class SetPowerStateHandler : ICommandHandler
    {
        private readonly Action mPreKillPower;
        private readonly Action mKillPower;
        private PeripheralIds mDevice;
        private bool mIsPowerOn;
        private int? mDelayInSec;
		public bool BootModeSupport => false;

        public SetPowerStateHandler(Action killPower, Action preKillPower = null)
        {
            mKillPower = killPower;
            mPreKillPower = preKillPower;
        }

        public string LogData()
        {
            return $"{nameof(mDevice)}={mDevice}; {nameof(mIsPowerOn)}={mIsPowerOn}; {nameof(mDelayInSec)}={mDelayInSec};";
        }

        public void ProcessData(byte[] data)
        {
            mDevice = (PeripheralIds)data[0];
            mIsPowerOn = data[1] == 1;
            if (data.Length >= 4)
            {
                // A 16-bit delay with the low byte first: bytes 0x2C and 0x01 give 44 + 256 = 300
                // seconds. A message shorter than four bytes leaves the field unchanged.
                mDelayInSec = data[2] + (data[3] * 256);
            }
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            HardwareResponseCodes responseCode;
            // Any other device, or any power-on request, gets NotSupported.
            if (mDevice != PeripheralIds.PC_Motherboard || mIsPowerOn)
            {
                responseCode = HardwareResponseCodes.NotSupported;
            }
            else if (mDelayInSec == 0)
            {
                responseCode = HardwareResponseCodes.Success;
                mPreKillPower?.Invoke();
                System.Threading.Tasks.Task.Run(() => mKillPower?.Invoke());
            }
            else if (mDelayInSec < 30 || mDelayInSec > (10 * 60))
            {
                // Delays from 1 to 29 seconds, and delays above 600, are rejected.
                responseCode = HardwareResponseCodes.BadData;
            }
            else
            {
                // Reached for delays of 30 to 600 seconds. It is also reached when no delay was
                // ever decoded: a null delay fails both comparisons above, so the sleep uses (null
                // ?? 0) and power is killed at once.
                responseCode = HardwareResponseCodes.Success;
                mPreKillPower?.Invoke();
                System.Threading.Tasks.Task.Run(() =>
                {
                    System.Threading.Thread.Sleep((mDelayInSec ?? 0) * 1000);
                    mKillPower?.Invoke();
                });
            }

            // The reply is sent right after the kill task is queued, without waiting for the task
            // to finish.
            new ResponseHandler(responseCode).Respond(sendMessage);
        }
    }
}
