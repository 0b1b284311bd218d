/*
 * Holds one tag read result: the EPC string, read count, signal strength and antenna number. It
 * can be built from explicit values, from a ThingMagic TagReadData, or from a single test tag
 * string. The test constructor fixes the count at 1, RSSI at 42 and the antenna at 1.
 */
namespace ToolControlDevice.Hardware.RfidReaders
{
    public class RfidTagReadInfo
    {
        public string EpcTag;

        public int ReadCount;

        public int Rssi;

        public int Antenna;

        public RfidTagReadInfo(string epcTag, int readCount, int rssi, int antenna)
        {
            this.EpcTag = epcTag;
            this.ReadCount = readCount;
            this.Rssi = rssi;
            this.Antenna = antenna;
        }

        public RfidTagReadInfo(ThingMagic.TagReadData readerOutput)
        {
            this.EpcTag = readerOutput.EpcString;
            this.ReadCount = readerOutput.ReadCount;
            this.Rssi = readerOutput.Rssi;
            this.Antenna = readerOutput.Antenna;
        }

        public RfidTagReadInfo(string testTag)
        {
            this.EpcTag = testTag;
            this.ReadCount = 1;
            this.Rssi = 42;
            this.Antenna = 1;
        }
    }
}
