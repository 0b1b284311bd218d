// Stand-in for the Impinj Octane SDK tag report types (called members only).
using System.Collections.Generic;

namespace Impinj.OctaneSdk
{
    public class TagData
    {
        private readonly string mHex;

        public TagData(string hex)
        {
            mHex = hex;
        }

        public string ToHexString() => mHex;
    }

    public class Tag
    {
        public TagData Epc { get; set; }
        public ushort TagSeenCount { get; set; }
        public double PeakRssiInDbm { get; set; }
        public ushort AntennaPortNumber { get; set; }
    }

    public class TagReport
    {
        public List<Tag> Tags { get; } = new List<Tag>();
    }
}
