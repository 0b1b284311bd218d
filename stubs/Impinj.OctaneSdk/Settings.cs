// Stand-in for the Impinj Octane SDK settings types (called members only).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Impinj.OctaneSdk
{
    public enum SearchMode
    {
        ReaderSelected = 0,
        SingleTarget = 1,
        DualTarget = 2,
        TagFocus = 3,
        SingleTargetReset = 5,
        DualTargetBtoASelect = 6
    }

    public enum ReportMode
    {
        WaitForQuery,
        Individual,
        BatchAfterStop
    }

    public enum GpoMode
    {
        Normal,
        Pulsed
    }

    public class Settings
    {
        public GpoConfigGroup Gpos { get; } = new GpoConfigGroup();
        public GpiConfigGroup Gpis { get; } = new GpiConfigGroup();
        public uint RfMode { get; set; }
        public SearchMode SearchMode { get; set; }
        public ushort Session { get; set; }
        public ReportConfig Report { get; } = new ReportConfig();
        public AntennaConfigGroup Antennas { get; } = new AntennaConfigGroup();
    }

    public class ReportConfig
    {
        public ReportMode Mode { get; set; }
        public bool IncludeAntennaPortNumber { get; set; }
        public bool IncludePeakRssi { get; set; }
        public bool IncludeSeenCount { get; set; }
    }

    public class GpoConfig
    {
        public ushort PortNumber { get; set; }
        public GpoMode Mode { get; set; }
    }

    public class GpoConfigGroup
    {
        public List<GpoConfig> GpoConfigs { get; } = new List<GpoConfig>();
    }

    public class GpiConfig
    {
        public ushort PortNumber { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class GpiConfigGroup
    {
        public List<GpiConfig> GpiConfigs { get; } = new List<GpiConfig>();
    }

    public class AntennaConfig
    {
        public ushort PortNumber { get; set; }
        public bool IsEnabled { get; set; }
        public double TxPowerInDbm { get; set; }
        public bool MaxTxPower { get; set; }
        public double RxSensitivityInDbm { get; set; }
        public bool MaxRxSensitivity { get; set; }
    }

    public class AntennaConfigGroup : IEnumerable<AntennaConfig>
    {
        public List<AntennaConfig> AntennaConfigs { get; } = new List<AntennaConfig>();

        public AntennaConfig GetAntenna(ushort portNumber) => AntennaConfigs.FirstOrDefault(a => a.PortNumber == portNumber);

        public IEnumerator<AntennaConfig> GetEnumerator() => AntennaConfigs.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TxPowerTableEntry
    {
        public ushort Index { get; set; }
        public double Dbm { get; set; }
    }

    public class RxSensitivityTableEntry
    {
        public ushort Index { get; set; }
        public double Dbm { get; set; }
    }

    public class FeatureSet
    {
        public List<TxPowerTableEntry> TxPowers { get; set; } = new List<TxPowerTableEntry>();
        public List<RxSensitivityTableEntry> RxSensitivities { get; set; } = new List<RxSensitivityTableEntry>();
    }
}
