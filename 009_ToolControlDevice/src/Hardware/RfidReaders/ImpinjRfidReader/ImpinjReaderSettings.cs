/*
 * Holds the configuration for an Impinj reader: a list of per-antenna port and power values, plus
 * an optional search mode and session. Only the antenna list goes into JSON, because the search
 * mode and session are marked JsonIgnore. GetDefaultReaderSettings builds a complete default set.
 * LogInfo turns the whole object into one log line, leaving out nullable values that are unset.
 */
using Impinj.OctaneSdk;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ToolControlDevice.Hardware.RfidReaders.ImpinjRfidReader
{
    [Serializable]
    public class ImpinjReaderSettings
    {
        public List<ImpinjAntennaSettings> AntennaSettings { get; set; }

        /// <summary>
        /// Because of JsonIgnore, these two values are not written to JSON, and after
        /// deserialization they stay null unless code sets them.
        /// </summary>
        [JsonIgnore]
        public SearchMode? ReaderSearchMode { get; set; }

        [JsonIgnore]
        public ushort? Session { get; set; }

        // Return a default set of Settings
        public static ImpinjReaderSettings GetDefaultReaderSettings()
        {
            var settings = new ImpinjReaderSettings();
            settings.ReaderSearchMode = SearchMode.DualTarget;
            settings.Session = 1;
            settings.AntennaSettings = new List<ImpinjAntennaSettings>();
            // Adds four antenna entries for ports 1 to 4. Each uses the same receive level of -50
            // dBm and transmit level of 21 dBm.
            for (int i = 1; i <= 4; i++)
            {
                settings.AntennaSettings.Add(new ImpinjAntennaSettings(i, -50d, 21d));
            }
            return settings;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            if (ReaderSearchMode.HasValue)
            {
                sb.Append($"{nameof(ReaderSearchMode)}: {ReaderSearchMode}; ");
            }
            if (Session.HasValue)
            {
                sb.Append($"{nameof(Session)}: {Session}; ");
            }
            // A null list is logged as "AntennaSettings: null" instead of failing inside
            // string.Join.
            if (AntennaSettings != null)
            {
                sb.Append("AntennaSettings: " + string.Join("; ", AntennaSettings.Select(s => s.LogInfo())) + "; ");
            }
            else
            {
                sb.Append("AntennaSettings: null; ");
            }

            return sb.ToString();
        }
    }

    [Serializable]
    public class ImpinjAntennaSettings
    {
        public int Port { get; set; }
        public double RxDbm { get; set; }
        public double TxDbm { get; set; }

        /// <summary>
        /// This constructor is not public, so outside code has to give a port and both power
        /// values.
        /// </summary>
        ImpinjAntennaSettings() { }

        public ImpinjAntennaSettings(int port, double rxDbm, double txDbm)
        {
            this.Port = port;
            this.RxDbm = rxDbm;
            this.TxDbm = txDbm;
        }


        public string LogInfo()
        {
            return $"{nameof(Port)}: {Port}; {nameof(RxDbm)}: {RxDbm}; {nameof(TxDbm)}: {TxDbm}; ";
        }
    }
}
