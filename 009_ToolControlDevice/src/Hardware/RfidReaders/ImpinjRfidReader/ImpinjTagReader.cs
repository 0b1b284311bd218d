/*
 * Wraps an Octane SDK ImpinjReader for one reader address. It covers connection, general-purpose
 * outputs, timed tag reads and reader settings. The constructor attaches the connection and
 * keepalive handlers, and Dispose stops the reader, detaches them and disconnects.
 * SetConfiguration starts from the reader's defaults, applies a serialized override and forces
 * batch-after-stop reporting with antenna, peak RSSI and seen count. ReadTags relies on that
 * reporting to collect its results. ReadTags returns null unless Connect has succeeded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using Common.Timers;
using Impinj.OctaneSdk;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.RfidReaders.ThingMagicReader;
using ToolControlSystem.Enums;


namespace ToolControlDevice.Hardware.RfidReaders.ImpinjRfidReader
{
    /// <summary>
    /// A container for all the methods used to perform tag reads using an Impinj RFID reader.
    /// This class is the main interface between the Impinj Octane SDK and the rest of the code.
    /// </summary>
    /// 
    public class ImpinjTagReader : ITagReader, IDisposable
    {
        /// <summary>
        /// Model of the reader unit.
        /// </summary>
        public string Model { get; } = "Impinj";

        /// <summary>
        /// Created once in the constructor and never replaced; every member talks to the hardware
        /// through this one instance.
        /// </summary>
        private readonly ImpinjReader mReader;
        public int MilliSecsToScan { get; set; } = 2000;
        /// <summary>
        /// Every get throws NotSupportedException.
        /// </summary>
        public RfidConfigSettings CurrentSettings { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Initializes a new instance of the ImpinjTagReader class, creating the Reader instance that is
        /// used to interface with the hardware.
        /// </summary>
        /// <param name="ipAddress">The address of the reader</param>
        public ImpinjTagReader(string ipAddress)
        {
            mReader = new ImpinjReader(ipAddress, "theReader");
            mReader.ConnectAsyncComplete += OnConnectionComplete;
            mReader.ConnectionLost += OnReaderConnectionLost;
            mReader.KeepaliveReceived += OnReaderKeepAliveReceived;
        }


        /// <summary>
        /// Connection failures never throw out of this method; they surface only as
        /// eCouldNotConnect. Calling it when already connected is a no-op that returns Success.
        /// </summary>
        public ConditionCodes Connect(bool writeLogs = true)
        {
            if (mReader.IsConnected)
            {
                Log.Write("Already connected");
                return ConditionCodes.Success;
            }

            if (writeLogs)
            {
                Log.Write($"Starting Impinj reader connection to {mReader.Address}");
            }
            try
            {
                // Connect is synchronous here. Any exception is swallowed, and the outcome is
                // judged only by IsConnected afterwards.
                mReader.Connect();
            }
            catch (Exception ex)
            {
                if (writeLogs)
                {
                    Log.Write(ex);
                }
            }

            // With writeLogs false, the state is still logged when the connection succeeds, so
            // only quiet failed attempts leave no trace.
            if (writeLogs || mReader.IsConnected)
            {
                Log.Write($"Reader connected state: {mReader.IsConnected}");
            }
            if (!mReader.IsConnected)
            {
                return ConditionCodes.eCouldNotConnect;
            }

            return ConditionCodes.Success;
        }
        /// <summary>
        /// Builds a multi-line dump of the settings under a header. It covers GPO modes, GPI
        /// enabled flags, RF mode, search mode, session, report mode, the antenna-port flag, and
        /// each antenna's Rx and Tx dBm.
        /// </summary>
        private string LogInfo(Settings s, string header)
        {
            var logInfo = new System.Text.StringBuilder(header + "\n");

            logInfo.Append("Outputs ");
            logInfo.AppendLine(string.Join(", ", s.Gpos.GpoConfigs.Select(c => $"{c.PortNumber}: {c.Mode}")));
            logInfo.Append("Inputs ");
            logInfo.AppendLine(string.Join(", ", s.Gpis.GpiConfigs.Select(c => $"{c.PortNumber}: {c.IsEnabled}")));
            logInfo.AppendLine($"{nameof(s.RfMode)}: {s.RfMode}");
            logInfo.AppendLine($"{nameof(s.SearchMode)}: {s.SearchMode}");
            logInfo.AppendLine($"{nameof(s.Session)}: {s.Session}");
            logInfo.AppendLine($"{nameof(s.Report)}: {s.Report.Mode}/ {nameof(s.Report.IncludeAntennaPortNumber)}: {s.Report.IncludeAntennaPortNumber}");
            logInfo.AppendLine(string.Join("; ", s.Antennas.AntennaConfigs.Select(ac => $"{ac.PortNumber}: Rx {ac.RxSensitivityInDbm} Tx {ac.TxPowerInDbm}")));
            return logInfo.ToString();
        }

        #region ITagReader
        public void SetGpOutput(int portNumber, bool state)
        {
            // Port numbers below 1 throw. When the reader is not connected, the call only logs an
            // error and returns.
            if (portNumber < 1)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (mReader.IsConnected)
            {
                Log.Write($"Setting Impinj Gpio port {portNumber} to {state}");
                mReader.SetGpo((ushort)portNumber, state);
            }
            else 
            {
                Log.Write(Log.Type.Error, "Impinj reader not connected");
            }

        }
        private void OnReaderKeepAliveReceived(ImpinjReader reader)
        {
            Log.Write("Keep alive received");
        }
        private void OnReaderConnectionLost(ImpinjReader reader)
        {
            Log.Write("Reader connection lost");
            // After a lost connection, the reader is explicitly disconnected, so a later Connect
            // call starts from a disconnected state.
            mReader.Disconnect();
        }

        private void OnConnectionComplete(ImpinjReader reader, ConnectAsyncResult result, string errorMessage)
        {
            Log.Write($"Connection result {result}, errorMessage {errorMessage}");
        }



        /// <summary>
        /// Stop and Disconnect each sit in their own try block. A failure in Stop is logged and
        /// does not prevent detaching the handlers or disconnecting.
        /// </summary>
        public void Dispose()
        {
            Log.Write("Disposing portal reader");
            if (mReader != null)
            {
                try
                {
                    if (mReader.IsConnected)
                    {
                        mReader.Stop();
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex.Message);
                }

                mReader.ConnectionLost -= OnReaderConnectionLost;
                mReader.ConnectAsyncComplete -= OnConnectionComplete;
                mReader.KeepaliveReceived -= OnReaderKeepAliveReceived;

                try
                {
                    if (mReader.IsConnected)
                    {
                        mReader.Disconnect();
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex.Message);
                }
            }
        }

        /// <summary>
        /// The result is set only by the local TagsReported handler. Timeline for 2000 ms: the
        /// timer stops the reader at 2000 ms and the wait gives up at 2500 ms. Without a report by
        /// then, an empty set is returned and Stop is called again. When the reader is not
        /// connected, the event is set at once and null is returned.
        /// </summary>
        public RfidReadSet ReadTags(int millisecToRead)
        {
            RfidReadSet result = null;
            using (var resetEvent = new ManualResetEvent(false))
            {
                try
                {
                    if (mReader.IsConnected)
                    {
                        Log.Write($"Starting impinj tag read operation for {millisecToRead} millisec");
                        // The handler is attached before Start, so a report cannot arrive
                        // unobserved. It is detached in the finally block, even if Start throws.
                        mReader.TagsReported += TagsReported;
                        mReader.Start();
                        // The timer stops the reader after the scan window; with BatchAfterStop report
                        // mode the report is expected at stop, which sets the event.
                        new OneShotTimer(timer => 
                        {
                            Log.Write("Impinj tag read operation time completed, stopping reader");
                            timer.Dispose();
                            mReader.Stop();
                        }, millisecToRead).Start();
                    }
                    else
                    {
                        Log.Write(Log.Type.Error, "Impinj reader not connected");
                        resetEvent.Set();
                    }

                    if (!resetEvent.WaitOne(millisecToRead+500))
                    {
                        Log.Write("Timed out waiting for reader tag report, assuming no tags in field.");
                        result = new RfidReadSet(new List<RfidTagReadInfo>(0));
                        mReader.Stop();
                    }
                }
                finally
                {
                    mReader.TagsReported -= TagsReported;
                }
                // Local function that captures result and resetEvent. EPCs become hex strings, and
                // peak RSSI is cast to int, which truncates toward zero: -55.7 dBm becomes -55.
                void TagsReported(ImpinjReader reader, TagReport report)
                {
                    var tagInfo = report.Tags.Select(t => t.Epc.ToHexString()).ToList();
                    Log.Write($"{report.Tags.Count} Tags reported:\n{string.Join("\n", tagInfo)}");
                    result = new RfidReadSet(report.Tags.Select(t => new RfidTagReadInfo(t.Epc.ToHexString(), t.TagSeenCount, (int)t.PeakRssiInDbm, t.AntennaPortNumber)));
                    resetEvent.Set();
                }
            }
            return result;
        }
        #endregion

        #region Configuration
        /// <summary>
        /// Get a custom reader info
        /// </summary>
        /// <returns></returns>
        public string GetReaderInfo()
        {
            try
            {
                // If the query fails, the exception message is returned in place of the settings
                // text.
                return LogInfo(mReader.QuerySettings(), "current settings");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return ex.Message;
            }
        }
        #endregion
        public void ConfigureRegion()
        {
        }


        /// <summary>
        /// Gets the current antenna configuration of the reader as a serialized string.
        /// </summary>
        public string GetConfigurationString()
        {
            if (mReader == null)
                return null;

            // The reader's live settings are queried here.
            var readerSettings = mReader.QuerySettings();
            // Start with a default and then overwrite the parts that also exist in the reader
            var settings = ImpinjReaderSettings.GetDefaultReaderSettings();
            foreach (var antennaConfig in readerSettings.Antennas.AntennaConfigs)
            {
                // Only ports present in both the defaults and the reader are overwritten. Default
                // ports the reader lacks keep their default values, and reader ports missing from
                // the defaults are ignored.
                var m = settings.AntennaSettings.FirstOrDefault(a => a.Port == antennaConfig.PortNumber);
                if (m != null)
                {
                    m.TxDbm = antennaConfig.TxPowerInDbm;
                    m.RxDbm = antennaConfig.RxSensitivityInDbm;
                }
            }
            return ImpinjReaderSettingsSerializer.SerializeToString(settings);
        }

        /// <summary>
        /// ReadTags depends on these flags. BatchAfterStop delivers the report when its timer stops
        /// the reader, and the other flags fill the antenna, RSSI and seen-count fields of each
        /// RfidTagReadInfo.
        /// </summary>
        private void ApplyReaderReportModeValues(Settings readerSettings)
        {
            readerSettings.Report.Mode = ReportMode.BatchAfterStop; // We require this level of reporting
            readerSettings.Report.IncludeAntennaPortNumber = true; // we require this level of reporting
            readerSettings.Report.IncludePeakRssi = true; // we require this level of reporting
            readerSettings.Report.IncludeSeenCount = true; // we require this level of reporting
        }

        /// <summary>
        /// Override settings with an xml string
        /// </summary>
        /// <param name="serializedConfigString"></param>
        public void SetConfiguration(string serializedConfigString)
        {
            // Each call starts from the reader's default settings, not its current ones, so
            // earlier applied changes are not carried over.
            var readerSettings = mReader.QueryDefaultSettings();
            Log.Write(LogInfo(readerSettings, "Default settings"));
            ApplyReaderReportModeValues(readerSettings);

            ImpinjReaderSettings settings = null;
            // A null string selects the built-in defaults. A string that fails to deserialize
            // leaves settings null, so only the reader defaults plus the forced report mode are
            // applied.
            if (serializedConfigString != null)
            {
                try
                {
                    settings = ImpinjReaderSettingsSerializer.DeserializeFromString(serializedConfigString);
                    Log.Write(settings.LogInfo());
                }
                catch (Exception ex)
                {
                    Log.Write(ex.Message);
                }
            }
            else
            {
                Log.Write("No custom rfid settings provided, using device defaults");
                settings = ImpinjReaderSettings.GetDefaultReaderSettings();
            }

            if (settings?.AntennaSettings != null)
            {
                foreach (var antenna in settings.AntennaSettings)
                {
                    // Only entries for ports 1 to 4 are applied. For example, an entry for port 5,
                    // or for a port absent from the reader's config, is ignored.
                    if(antenna.Port >= 1 && antenna.Port <= 4) // We limit which antenna ports can be overwritten
                    {
                        var readerAntennaSettings = readerSettings.Antennas.AntennaConfigs.FirstOrDefault(ac => ac.PortNumber == antenna.Port);
                        if (readerAntennaSettings != null)
                        {
                            readerAntennaSettings.TxPowerInDbm = antenna.TxDbm;
                            readerAntennaSettings.RxSensitivityInDbm = antenna.RxDbm;
                        }
                    }
                }
            }

            // SearchMode and Session are changed only when the override provides a value;
            // otherwise the reader defaults stay.
            if (settings != null)
            {
                if (settings.ReaderSearchMode.HasValue)
                {
                    readerSettings.SearchMode = settings.ReaderSearchMode.Value;
                }
            }

            if (settings != null)
            {
                if (settings.Session.HasValue)
                {
                    readerSettings.Session = settings.Session.Value;
                }
            }

            try
            {
                Log.Write(LogInfo(readerSettings, "Reader settings"));
                mReader.ApplySettings(readerSettings);
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                if (settings != null)
                {
                    Log.Write("Failed to configure reader with custom settings, attempting to use defaults");
                }
                // Fallback: fresh reader defaults with the forced report mode. An exception from
                // this second ApplySettings is not caught and propagates to the caller.
                readerSettings = mReader.QueryDefaultSettings();
                ApplyReaderReportModeValues(readerSettings);
                Log.Write(LogInfo(readerSettings, "Default settings"));
                mReader.ApplySettings(readerSettings);
            }
        }

        internal ImpinjReader GetReader()
        {
            // Exposes the wrapped reader to code in the same assembly; calls made through it
            // bypass this class's logging and checks.
            return mReader;
        }
    }
}
