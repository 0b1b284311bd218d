// Stand-in for the lock board's chips, used through the System.Device.Gpio stand-in below when no
// board is present: GPIO pins are an in-memory table, each I2C address is a register file that
// reads back what was written, SPI writes are accepted, and the lock sensor follows the lock drive.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace System.Device
{
    internal static class Board
    {
        // lock drive: output port 0 register (0x02) of the 5 V IO expander (0x20), bit 2
        private const int LOCK_EXPANDER_ADDRESS = 0x20;
        private const int LOCK_EXPANDER_OUTPUT_PORT0 = 0x02;
        private const byte LOCK_DRIVE_BIT = 0x04;
        private const int LOCK_SENSOR_PIN = 24;
        private const int LOCK_TRAVEL_MS = 50;

        private static readonly object mLock = new object();
        // the active-low inputs (expander and SMBus interrupts, power button) idle high
        private static readonly Dictionary<int, bool> mPins = new Dictionary<int, bool> { { 4, true }, { 18, true }, { 25, true }, { 27, true } };
        private static readonly Dictionary<int, byte[]> mRegisters = new Dictionary<int, byte[]>();
        private static readonly Dictionary<int, byte[]> mLastWrites = new Dictionary<int, byte[]>();

        public static event Action<int, bool> PinChanged;

        public static bool ReadPin(int pin)
        {
            lock (mLock)
            {
                return mPins.TryGetValue(pin, out var value) && value;
            }
        }

        public static void WritePin(int pin, bool value)
        {
            bool changed;
            lock (mLock)
            {
                changed = ReadPin(pin) != value;
                mPins[pin] = value;
            }

            if (changed)
            {
                PinChanged?.Invoke(pin, value);
            }
        }

        /// <summary>
        /// The first byte is the register, the rest are written from there on.
        /// </summary>
        public static void Write(int address, byte[] data)
        {
            bool lockDriveStarted;
            lock (mLock)
            {
                var file = GetRegisterFile(address);
                var wasDriving = (file[LOCK_EXPANDER_OUTPUT_PORT0] & LOCK_DRIVE_BIT) != 0;
                for (var i = 1; i < data.Length; i++)
                {
                    file[(data[0] + i - 1) & 0xFF] = data[i];
                }
                mLastWrites[address] = (byte[])data.Clone();
                lockDriveStarted = address == LOCK_EXPANDER_ADDRESS && !wasDriving && (file[LOCK_EXPANDER_OUTPUT_PORT0] & LOCK_DRIVE_BIT) != 0;
            }

            // the motor moves the lock to its other position, and the sensor follows
            if (lockDriveStarted)
            {
                Task.Delay(LOCK_TRAVEL_MS).ContinueWith(t => WritePin(LOCK_SENSOR_PIN, !ReadPin(LOCK_SENSOR_PIN)));
            }
        }

        public static void ReadRegisters(int address, int register, byte[] buffer)
        {
            lock (mLock)
            {
                var file = GetRegisterFile(address);
                for (var i = 0; i < buffer.Length; i++)
                {
                    buffer[i] = file[(register + i) & 0xFF];
                }
            }
        }

        /// <summary>
        /// A read without a register gives back the bytes last written.
        /// </summary>
        public static void ReadLastWrite(int address, byte[] buffer)
        {
            lock (mLock)
            {
                mLastWrites.TryGetValue(address, out var last);
                for (var i = 0; i < buffer.Length; i++)
                {
                    buffer[i] = last != null && i < last.Length ? last[i] : (byte)0;
                }
            }
        }

        private static byte[] GetRegisterFile(int address)
        {
            if (!mRegisters.TryGetValue(address, out var file))
            {
                file = new byte[256];
                mRegisters[address] = file;
            }
            return file;
        }
    }
}
