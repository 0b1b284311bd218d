/*
 * Talks to one battery at a given I2C address through the shared I2C device base. Plain words are
 * read straight from a command register, while extended values are fetched indirectly through the
 * ManufacturerAccess register.
 */
using System.Threading;
using ToolControlHardware.LockBoardPi.BoardHardware;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
    public class ATC_Batt_2_04850A : AbstractI2cDeviceManager
    {
        protected override int ResetDuration_MS { get; }
        protected override int ResetRecoveryDuration_MS { get; }

        public ATC_Batt_2_04850A(byte address, II2cProvider i2cHal) : base(address, i2cHal)
        {
        }

        public int ReadWord(Batteries.ATC_Batt_2_04850A.Commands command)
        {
            return ReadWord((byte)command);
        }

        public int ReadExtendedWord(Batteries.ATC_Batt_2_04850A.Commands command)
        {
            // The sub-command goes out as two bytes, the command and then zero. After a 60 ms
            // pause the result is read back from ManufacturerAccess itself, so the pause must stay
            // between the write and the read.
            Write(Batteries.ATC_Batt_2_04850A.Commands.ManufacturerAccess, new byte[] { (byte)command, 0 });
            Thread.Sleep(60);
            return ReadWord(Batteries.ATC_Batt_2_04850A.Commands.ManufacturerAccess);
        }

        private void Write(Batteries.ATC_Batt_2_04850A.Commands command, byte[] writeBuffer)
        {
            DeviceWriteWithRetry((byte)command, writeBuffer);
        }
    }
}
