// Stand-in for System.Device.Spi: called members only; writes are accepted.
namespace System.Device.Spi
{
    public sealed class SpiConnectionSettings
    {
        public SpiConnectionSettings(int busId, int chipSelectLine)
        {
            BusId = busId;
            ChipSelectLine = chipSelectLine;
        }

        public int BusId { get; }
        public int ChipSelectLine { get; }
        public int ClockFrequency { get; set; }
    }

    public class SpiDevice : IDisposable
    {
        private SpiDevice()
        {
        }

        public static SpiDevice Create(SpiConnectionSettings settings) => new SpiDevice();

        public void Write(byte[] buffer)
        {
        }

        public void Dispose()
        {
        }
    }
}
