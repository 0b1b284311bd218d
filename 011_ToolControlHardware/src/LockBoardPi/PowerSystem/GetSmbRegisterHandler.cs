/*
 * Serves a request to read one SMBus register from the power system. ProcessData takes a
 * three-byte payload of charge circuit, target device and register command. Respond turns these
 * into a PowerSystemManager read and replies Success with the bytes of the resulting integer. The
 * two steps must run in that order, because Respond uses only the stored fields.
 */
using System;
using Common;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
    public class GetSmbRegisterHandler : GetSmbRegister, ICommandHandler
    {
        private readonly PowerSystemManager mManager;

        private ChargeCircuit mChargeCircuit;

        private SmbTargetDevices mTargetDevice;

        private int mSmbusCommand;

        public bool BootModeSupport => false;

        public GetSmbRegisterHandler(PowerSystemManager manager)
        {
            mManager = manager;
        }

        public string LogData() => $"{nameof(mChargeCircuit)}={mChargeCircuit}; {nameof(mTargetDevice)}={mTargetDevice}; {nameof(mSmbusCommand)}={mSmbusCommand};";

        public void ProcessData(byte[] data)
        {
            mChargeCircuit = (ChargeCircuit)data[0];
            mTargetDevice = (SmbTargetDevices)data[1];
            // Only one payload byte is taken for the command, so the byte cast in Respond never
            // loses bits.
            mSmbusCommand = data[2];
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            int iChargeCircuit;

            // Maps the circuit enum to the manager's index: the UPS charger is 0 and chargers 1 to
            // 3 are 1 to 3. Any other value throws NotSupportedException before any bus access.
            switch(mChargeCircuit)
            {
                case ChargeCircuit.ChargerUPS:
                    iChargeCircuit = 0;
                    break;
                case ChargeCircuit.Charger01:
                    iChargeCircuit = 1;
                    break;
                case ChargeCircuit.Charger02:
                    iChargeCircuit = 2;
                    break;
                case ChargeCircuit.Charger03:
                    iChargeCircuit = 3;
                    break;
                default:
                    throw new NotSupportedException($"{nameof(mChargeCircuit)}={mChargeCircuit}");
            }

            int result;

            // The charging chip is read by circuit alone, while a battery read also names slot 1
            // or 2 on that circuit; an unknown target throws, so no response is sent.
            switch(mTargetDevice)
            {
                case SmbTargetDevices.ChargingChip:
                    result = mManager.ChargerRead(iChargeCircuit, (byte)mSmbusCommand);
                    break;
                case SmbTargetDevices.BatterySlot1:
                    result = mManager.BatteryRead(iChargeCircuit, 1, (byte)mSmbusCommand);
                    break;
                case SmbTargetDevices.BatterySlot2:
                    result = mManager.BatteryRead(iChargeCircuit, 2, (byte)mSmbusCommand);
                    break;
                default:
                    throw new NotSupportedException($"{nameof(mTargetDevice)}={mTargetDevice}");
            }

            new ResponseHandler(HardwareResponseCodes.Success, result.GetBytes()).Respond(sendMessage);
        }
    }
}
