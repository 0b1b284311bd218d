/*
 * Drives a 16-bit I2C I/O expander with two 8-bit ports, using register reads and writes inherited
 * from AbstractI2cDeviceManager. Configure and Output write a port's configuration or output
 * register and then cache the byte. Change builds the new output byte from that cache with set and
 * clear masks, so the cache must hold the last value written or other pins would change. LogInfo
 * reads back a series of register pairs into one block of text.
 */
using System;
using System.Text;
using ToolControlHardware.LockBoardPi.BoardHardware;

namespace ToolControlHardware.LockBoardPi.IO_Expander
{
    public class PCAL6416A : AbstractI2cDeviceManager
    {
        /// <summary>
        /// Register addresses. LogInfo_CombinedPorts relies on each port 1 register, and each drive
        /// strength B half, sitting at the address right after the port 0 or A register.
        /// </summary>
        private enum Commands
        {
            InputPort0 = 0x00,                   // Input port 0 register
            InputPort1 = 0x01,                   // Input port 1 register
            OutputPort0 = 0x02,                  // Output port 0 register
            OutputPort1 = 0x03,                  // Output port 1 register
            PolarityInversionPort0 = 0x04,      // Polarity inversion port 0 register
            PolarityInversionPort1 = 0x05,      // Polarity inversion port 1 register
            ConfigurationPort0 = 0x06,          // Configuration port 0 register
            ConfigurationPort1 = 0x07,          // Configuration port 1 register
            OutputDriveStrengthPort0A = 0x40,    // Output drive strength port 0 A (lower)
            OutputDriveStrengthPort0B = 0x41,    // Output drive strength port 0 B (upper)
            OutputDriveStrengthPort1A = 0x42,    // Output drive strength port 1 A (lower)
            OutputDriveStrengthPort1B = 0x43,    // Output drive strength port 1 B (upper)
            InputLatchRegisterPort0 = 0x44,          // Input latch register port 0
            InputLatchRegisterPort1 = 0x45,          // Input latch register port 1
            PullUpPullDownEnablePort0 = 0x46,        // Pull-up / pull-down enable register port 0
            PullUpPullDownEnablePort1 = 0x47,        // Pull-up / pull-down enable register port 1
            PullUpPullDownSelectionPort0 = 0x48,     // Pull-up / pull-down selection register port 0
            PullUpPullDownSelectionPort1 = 0x49,     // Pull-up / pull-down selection register port 1
            InterruptMaskPort0 = 0x4A,               // Interrupt mask register port 0
            InterruptMaskPort1 = 0x4B,               // Interrupt mask register port 1
            InterruptStatusPort0 = 0x4C,             // Interrupt status register port 0
            InterruptStatusPort1 = 0x4D,             // Interrupt status register port 1
            OutputPortConfiguration = 0x4F              // Output port configuration register
        }

        public enum Ports
        {
            Port0 = 0,
            Port1 = 1
        }

        /// <summary>
        /// Serializes the read-modify-write in Change, so two concurrent changes cannot both start
        /// from the same cached value.
        /// </summary>
        private readonly object mLockObject = new object();

        protected override int ResetDuration_MS { get; } = 100;
        protected override int ResetRecoveryDuration_MS { get; } = 500;

        /// <summary>
        /// Caches indexed by (byte)Ports, so only entries 0 and 1 are used. Both start at 0xFF
        /// until a write replaces them.
        /// </summary>
        private readonly byte[] mPortConfig = { 0xFF, 0xFF, 0xFF };
        private readonly byte[] mPortOutput = { 0xFF, 0xFF, 0xFF };

        /// <summary>
        /// The base class gets two actions: one drives the reset line false and the other drives it
        /// true. A null resetPinAction makes both do nothing.
        /// </summary>
        public PCAL6416A(byte address
            , Action<bool> resetPinAction
            , II2cProvider i2cHal
        )
            : base(address
                , i2cHal
                , () => { resetPinAction?.Invoke(false); }
                , () => { resetPinAction?.Invoke(true); }
            )
        {
        }

        public void Configure(Ports port, byte config)
        {
            Commands command;
            switch (port)
            {
                case Ports.Port0:
                    command = Commands.ConfigurationPort0;
                    break;
                case Ports.Port1:
                    command = Commands.ConfigurationPort1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Invalid Port");
            }
            DeviceWriteWithRetry((byte)command, config);
            // The cache is updated only after the write returns, so a write that throws leaves the
            // previous value in place.
            mPortConfig[(byte)port] = config;
        }

        /// <summary>
        /// With set true, pinMask bits go high and differentialPinMask bits go low; with set false
        /// the roles swap. Example: cached 0xF0, set true, pinMask 0x01 and differentialPinMask
        /// 0x10 give (0xF0 | 0x01) &amp; ~0x10 = 0xE1.
        /// </summary>
        public void Change(bool set, Ports port, byte pinMask, byte differentialPinMask = 0x00)
        {
            if (set)
            {
                Change(port, pinMask, differentialPinMask);
            }
            else
            {
                Change(port, differentialPinMask, pinMask);
            }
        }

        private void Change(Ports port, byte setPinMask, byte clearPinMask)
        {
            lock (mLockObject)
            {
                // The clear mask is applied after the set mask, so a bit present in both masks
                // ends low.
                Output(port, (byte)((mPortOutput[(byte)port] | setPinMask) & (~clearPinMask)));
            }
        }

        public void Output(Ports port, byte newOutput)
        {
            Commands command;
            switch (port)
            {
                case Ports.Port0:
                    command = Commands.OutputPort0;
                    break;
                case Ports.Port1:
                    command = Commands.OutputPort1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Invalid Port");
            }
            DeviceWriteWithRetry((byte)command, newOutput);
            mPortOutput[(byte)port] = newOutput;
        }

        public string LogInfo()
        {
            var sb = new StringBuilder();

            sb.AppendLine(LogInfo_CombinedPorts(Commands.ConfigurationPort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.InputLatchRegisterPort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.InputPort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.InterruptMaskPort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.InterruptStatusPort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.OutputDriveStrengthPort0A, true));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.OutputPort0));
            // This single register is printed in decimal, unlike the hex pairs around it.
            sb.AppendLine($"{Commands.OutputPortConfiguration}: {ReadByte(Commands.OutputPortConfiguration)}");
            sb.AppendLine(LogInfo_CombinedPorts(Commands.PolarityInversionPort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.PullUpPullDownEnablePort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.PullUpPullDownSelectionPort0));

            return sb.ToString();
        }

        private string LogInfo_CombinedPorts(Commands command, bool twoByte = false)
        {
            var sb = new StringBuilder();
            // Drops the last five characters of the enum name, so ConfigurationPort0 becomes
            // Configuration.
            var cmdString = command.ToString().Substring(0, command.ToString().Length - 5);
            if (!twoByte)
            {
                // Port 1 is read at command + 1; for example ConfigurationPort0 is 0x06 and
                // ConfigurationPort1 is 0x07.
                sb.Append($"{cmdString}: P0={ReadByte(command):X}; P1={ReadByte(command + 1):X};");
            }
            else
            {
                // Reads four consecutive registers from command onward: 0x40 and 0x41 for port 0,
                // and 0x42 and 0x43 for port 1.
                sb.Append($"{cmdString}: P0={ReadByte(command):X} {ReadByte(command + 1):X}; P1={ReadByte(command + 2):X} {ReadByte(command + 3):X};");
            }

            return sb.ToString();
        }

        private byte ReadByte(Commands command)
        {
            return ReadByte((byte)command);
        }
    }
}
