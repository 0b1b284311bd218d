/*
 * Drives the charger controller at the fixed I2C address 0x0A and exposes its register numbers and
 * the bit masks used to decode words read from them. Reads go straight through the base class. The
 * only public write wraps the private write in InvokeWithVerification with a check supplied by the
 * caller.
 */
using System;
using ToolControlHardware.LockBoardPi.BoardHardware;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
    public class LTC1760 : AbstractI2cDeviceManager
    {
        protected override int ResetDuration_MS { get; }
        protected override int ResetRecoveryDuration_MS { get; }

        public LTC1760(II2cProvider i2cHal) : base(0x0A, i2cHal)
        {
        }

        public enum Commands
        {
            BatterySystemState = 0x01,
            BatterySystemStateCont = 0x02,
            LTC = 0x3c,
        }

        [Flags]
        public enum LTCFlags
        {
            PowerOff = 0x8000,
        }

        /// <summary>
        /// Example: a BatterySystemState word of 0x1011 has the SmbBat1, ChargeBat1 and PresentBat1
        /// bits set and every battery 2 bit clear.
        /// </summary>
        [Flags]
        public enum BatterySystemStateFlags
        {
            SmbBat2 = 0x2000,
            SmbBat1 = 0x1000,
            PowerByBat2 = 0x0200,
            PowerByBat1 = 0x0100,
            ChargeBat2 = 0x0020,
            ChargeBat1 = 0x0010,
            PresentBat2 = 0x0002,
            PresentBat1 = 0x0001,
        }

        [Flags]
        public enum BatterySystemStateContFlags
        {
            CalibrateBat2 = 0x0200,
            CalibrateBat1 = 0x0100,
            Calibrate = 0x0040,
            ChargerPowerOnReset = 0x0020,
            ChargingInhibit = 0x0010,
            CalibrateRequest = 0x0008,
            CalibrateRequestSupport = 0x0004,
            PowerNotGood = 0x0002,
            AC_Present = 0x0001,
        }

        public int ReadWord(Commands command)
        {
            return ReadWord((byte)command);
        }

        private void Write(Commands command, byte[] writeBuffer)
        {
            DeviceWriteWithRetry((byte)command, writeBuffer);
        }

        /// <summary>
        /// The isVerified check is handed to the base helper together with the write, which itself
        /// goes through DeviceWriteWithRetry.
        /// </summary>
        public void Write(Commands command, byte[] writeBuffer, Func<bool> isVerified)
        {
            InvokeWithVerification(() => Write(command, writeBuffer), isVerified);
        }
    }
}
