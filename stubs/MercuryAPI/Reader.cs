// Stand-in for the ThingMagic MercuryAPI reader (called members only). There is no reader here:
// Connect throws a ReaderException, so callers see a reader that is not connected.
using System;
using System.Collections.Generic;

namespace ThingMagic
{
    public class ReaderException : Exception
    {
        public ReaderException(string message) : base(message) { }
    }

    public enum TagProtocol
    {
        NONE,
        ISO180006B,
        GEN2,
        ISO180006B_UCODE,
        IPX64,
        IPX256,
        ATA
    }

    public class TagFilter
    {
    }

    public abstract class ReadPlan
    {
        protected ReadPlan(int weight)
        {
            Weight = weight;
        }

        public int Weight { get; }
    }

    public class SimpleReadPlan : ReadPlan
    {
        public SimpleReadPlan(ICollection<int> antennaList, TagProtocol protocol, TagFilter filter, int weight) : base(weight)
        {
            Antennas = new List<int>(antennaList);
            Protocol = protocol;
            Filter = filter;
        }

        public List<int> Antennas { get; }
        public TagProtocol Protocol { get; }
        public TagFilter Filter { get; }
    }

    public class MultiReadPlan : ReadPlan
    {
        public MultiReadPlan(ICollection<ReadPlan> plans) : base(0)
        {
            Plans = new List<ReadPlan>(plans);
        }

        public List<ReadPlan> Plans { get; }
    }

    public class TagReadData
    {
        public string EpcString { get; set; }
        public int ReadCount { get; set; }
        public int Rssi { get; set; }
        public int Antenna { get; set; }
    }

    public class Reader : IDisposable
    {
        public enum Region
        {
            UNSPEC,
            NA,
            EU,
            KR,
            IN,
            JP,
            PRC,
            EU2,
            EU3,
            KR2,
            PRC2,
            AU,
            NZ,
            OPEN
        }

        private readonly string mUri;

        private Reader(string uri)
        {
            mUri = uri;
        }

        public static Reader Create(string uri)
        {
            return new Reader(uri);
        }

        public void Connect()
        {
            throw new ReaderException($"Could not connect to {mUri}: no ThingMagic reader here (stand-in API)");
        }

        public object ParamGet(string key) => throw new ReaderException("Reader not connected");

        public void ParamSet(string key, object value) => throw new ReaderException("Reader not connected");

        public TagReadData[] Read(int milliseconds) => throw new ReaderException("Reader not connected");

        public void Destroy() { }

        public void Dispose() { }
    }
}
