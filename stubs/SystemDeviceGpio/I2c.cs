// Stand-in for System.Device.I2c: called members only. Each address is a register file of the
// in-memory board (Board.cs): a write's first byte is the register, a write-read reads from the
// register it names, and a plain read gives back the bytes last written.
namespace System.Device.I2c
{
    public sealed class I2cConnectionSettings
    {
        public I2cConnectionSettings(int busId, int deviceAddress)
        {
            BusId = busId;
            DeviceAddress = deviceAddress;
        }

        public int BusId { get; }
        public int DeviceAddress { get; }
    }

    public class I2cDevice : IDisposable
    {
        private readonly int mAddress;

        private I2cDevice(I2cConnectionSettings settings)
        {
            mAddress = settings.DeviceAddress;
        }

        public static I2cDevice Create(I2cConnectionSettings settings) => new I2cDevice(settings);

        public void Write(byte[] buffer)
        {
            Board.Write(mAddress, buffer);
        }

        public void Read(byte[] buffer)
        {
            Board.ReadLastWrite(mAddress, buffer);
        }

        public void WriteRead(byte[] writeBuffer, byte[] readBuffer)
        {
            Board.ReadRegisters(mAddress, writeBuffer[0], readBuffer);
        }

        public void Dispose()
        {
        }
    }
}
