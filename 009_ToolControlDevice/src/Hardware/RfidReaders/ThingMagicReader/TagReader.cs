using System;
using System.Linq;
using ThingMagic;
using ThingMagic.Gen2;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RfidReaders.ThingMagicReader
{
    public class TagReader : ITagReader, IDisposable
    {
        /// <summary>
        /// Stays null until TryConnect and goes back to null in Dispose. ConfigureRegion, ReadTags
        /// and SetConfiguration log an error and return early while it is null.
        /// </summary>
        private Reader mReader;

        /// <summary>
        /// Parameter paths passed to ParamGet and ParamSet on the ThingMagic reader.
        /// </summary>
        private const string REGION_ID_PARAM = "/reader/region/id";

        private const string SUPPORTED_REGIONS_PARAM = "/reader/region/supportedRegions";

        private const string READ_POWER_PARAM = "/reader/radio/readPower";

        private const string BLF_PARAM = "/reader/gen2/blf";

        private const string SESSION_PARAM = "/reader/gen2/session";

        private const string TARGET_PARAM = "/reader/gen2/target";

        private const string TAG_ENCODING_PARAM = "/reader/gen2/tagencoding";

        private const string Q_PARAM = "/reader/gen2/q";

        private const string TARI_PARAM = "/reader/gen2/tari";

        private const string CONNECTED_PORTS_PARAM = "/reader/antenna/connectedPortList";

        private const string READ_PLAN_PARAM = "/reader/read/plan";

        private const string MODEL_PARAM = "/reader/version/model";

        private const string SERIAL_NUMBER_PARAM = "/reader/version/serial";

        private const string HARDWARE_VERSION_PARAM = "/reader/version/hardware";

        private const string HOP_TABLE_PARAM = "/reader/region/hopTable";

        private const string SOFTWARE_VERSION_PARAM = "/reader/version/software";

        /// <summary>
        /// Stays null until SetConfiguration finishes. It is replaced only at the very end, so if
        /// that method throws partway, the earlier value is kept.
        /// </summary>
        public RfidConfigSettings mCurrentSettings;

        public TagReader() { }

        /// <summary>
        /// Destroys and then disposes the reader. After the first call mReader is null, so later
        /// calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (mReader != null)
            {
                Common.Log.Write("Disposing tag reader");
                mReader.Destroy();
                mReader.Dispose();

                mReader = null;
            }
        }

        /// <summary>
        /// Needs SetConfiguration to have run first. Until then mCurrentSettings is null, and both
        /// accessors fail.
        /// </summary>
        public int MilliSecsToScan
        {
            get => mCurrentSettings.DefaultScanTimeMsecs;
            set => mCurrentSettings.DefaultScanTimeMsecs = value;
        }
    
        /// <summary>
        /// Serializes the last applied settings, whether they came from the caller's string or from
        /// the built-in defaults.
        /// </summary>
        public string GetConfigurationString()
        {
            return ThingMagicReaderSettingsSerializer.SerializeToString(mCurrentSettings);
        }

        /// <summary>
        /// Returns Success once Connect succeeds, even if reading the model fails. That failure is
        /// only logged, and Model stays null. An exception from Create or Connect gives
        /// ReaderConnectionBad. mReader may still hold the created reader, and Dispose will release
        /// it.
        /// </summary>
        public ConditionCodes TryConnect(string ipAddress)
        {
            try
            {
                var readerUrl = $"tmr://{ipAddress}";
                mReader = Reader.Create(readerUrl);
                mReader.Connect();

                try
                {
                    this.Model = (string)mReader.ParamGet(MODEL_PARAM);
                }
                catch (Exception ex)
                {
                    Common.Log.Write(ex);
                }

                return ConditionCodes.Success;
            }
            catch (Exception)
            { }

            return ConditionCodes.ReaderConnectionBad;
        }

        public string Model { get; private set; }

        /// <summary>
        /// Values are appended one by one. The first ParamGet that fails stops the rest and adds an
        /// error line, so the result keeps the lines gathered before it.
        /// </summary>
        public string GetReaderInfo()
        {
            var sb = new System.Text.StringBuilder("RFID READER INFO:\n");

            try
            {
                var modelInfo = (string)mReader.ParamGet(MODEL_PARAM);
                sb.AppendLine("model: " + modelInfo);

                var serial = (string)mReader.ParamGet(SERIAL_NUMBER_PARAM);
                sb.AppendLine("serialNumber: " + serial);

                var hardwareVersion = (string)mReader.ParamGet(HARDWARE_VERSION_PARAM);
                sb.AppendLine("hardwareVersion: " + hardwareVersion);

                var softwareVersion = (string)mReader.ParamGet(SOFTWARE_VERSION_PARAM);
                sb.AppendLine("softwareVersion: " + softwareVersion);

                var hopTable = (int[])mReader.ParamGet(HOP_TABLE_PARAM);
                sb.AppendLine("hopTable: " + string.Join<int>(",", hopTable));
            }
            catch (Exception ex)
            {
                sb.AppendLine("ERROR reading information");
                Common.Log.Write(ex);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Changes the region only when the reader reports UNSPEC, and otherwise keeps the one
        /// already set. If the supported list is empty, it throws a ToolControlException, which the
        /// Initializer turns into InconsistentState.
        /// </summary>
        public void ConfigureRegion()
        {
            if (mReader == null)
            {
                Common.Log.Write(Common.Log.Type.Error, "No reader to configure");
                return;
            }
            
            var currentRegion = (Reader.Region)mReader.ParamGet(REGION_ID_PARAM);
            Common.Log.Write("RFID Reader region is set to " + currentRegion);

            if (currentRegion == Reader.Region.UNSPEC)
            {
                var supportedRegions = (Reader.Region[])mReader.ParamGet(SUPPORTED_REGIONS_PARAM);
                Common.Log.Write("RFID Reader supported regions = " + string.Join<Reader.Region>(",", supportedRegions));

                if (supportedRegions.Length < 1)
                {
                    throw new ToolControlException(
                        new ConditionInfo(ConditionCodes.InconsistentState, ConditionLocations.RFIDConfigSettings,
                            "No supported regions"));
                }

                // Use the first supported region
                var firstSupportedRegion = supportedRegions[0];

                Common.Log.Write($"Setting reader to region {firstSupportedRegion}");

                mReader.ParamSet(REGION_ID_PARAM, firstSupportedRegion);
            }
        }

        /// <summary>
        /// Returns null when there is no reader. Otherwise it reads for the given number of
        /// milliseconds and copies each tag's EPC, count, RSSI and antenna.
        /// </summary>
        public RfidReadSet ReadTags(int millisecToRead)
        {
            if (mReader == null)
            {
                Common.Log.Write(Common.Log.Type.Error, "No reader");
                return null;
            }

            var hardwareVersion = (string)mReader.ParamGet(HARDWARE_VERSION_PARAM);

            return new RfidReadSet(
                    mReader.Read(millisecToRead)
                       .Select(t => new RfidTagReadInfo(t.EpcString, t.ReadCount, t.Rssi, t.Antenna)));
        }

        /// <summary>
        /// A null string and a string that fails to parse both fall back to the built-in defaults,
        /// and so does the JSON literal "null". A parse error is logged by message only.
        /// </summary>
        public void SetConfiguration(string serializedConfigString)
        {
            if (mReader == null)
            {
                Common.Log.Write(Common.Log.Type.Error, "No reader to configure");
                return;
            }

            RfidConfigSettings settings = null;
            
            if(serializedConfigString != null)
            {
                try
                {
                    settings = ThingMagicReaderSettingsSerializer.DeserializeFromString(serializedConfigString);
                }
                catch(Exception ex)
                {
                    Common.Log.Write(ex.Message);
                }
            }

            if(settings == null)
            {
                Common.Log.Write("No custom rfid settings provided, using device defaults");

                settings = new RfidConfigSettings()
                {
                    ReadPower = 3000,
                    Session = Session.S1,
                    Tari = Tari.TARI_25US,
                    LinkFrequency = LinkFrequency.LINK250KHZ,
                    UseDynamicQ = true, 
                    StaticQ = 7, 
                    TagEncoding = TagEncoding.M4,
                    Target = Target.A,
                    AntennaTargetSetting = RfidAntennaTargetSettings.AutoTargetAll,
                    DefaultScanTimeMsecs = 8000,
                };

            }

            Common.Log.Write(settings.LogInfo());

            // Each parameter is written and then read back. A mismatch is logged as an error, and
            // read-back exceptions are swallowed; for read power the failure is logged as a
            // warning. Exceptions from ParamSet itself are passed to the caller.
            mReader.ParamSet(READ_POWER_PARAM, settings.ReadPower);
            try
            {
                var rdPwr = (int)mReader.ParamGet(READ_POWER_PARAM);
                if (rdPwr != settings.ReadPower)
                {
                    Common.Log.Write(Common.Log.Type.Error, $"Failed to set readPower to {settings.ReadPower}, result was {rdPwr}");
                }
            }
            catch (Exception ex)
            {
                Common.Log.Write(Common.Log.Type.Warning, "Probably Izar reader, may not be able to read settings back out to confirm\n" + ex.Message);
            }

            // AutoTargetAll asks the reader which ports are connected, and Antenna1 and Antenna2
            // give single ports. Any other value throws NotImplementedException before any further
            // parameters are set.
            int[] antennaSettings;
            switch (settings.AntennaTargetSetting)
            {
                case RfidAntennaTargetSettings.AutoTargetAll:
                    antennaSettings = (int[])mReader.ParamGet(CONNECTED_PORTS_PARAM);
                    break;
                case RfidAntennaTargetSettings.Antenna1:
                    antennaSettings = new int[] { 1 };
                    break;
                case RfidAntennaTargetSettings.Antenna2:
                    antennaSettings = new int[] { 2 };
                    break;
                default:
                    throw new NotImplementedException();
            }

            SetAntennaeTargets(antennaSettings);

            mReader.ParamSet(BLF_PARAM, settings.LinkFrequency);
            try
            {
                LinkFrequency rdBlf = (LinkFrequency)mReader.ParamGet(BLF_PARAM);
                if (rdBlf != settings.LinkFrequency)
                {
                    Common.Log.Write(Common.Log.Type.Error, $"Failed to set BLF to {settings.LinkFrequency}, result was {rdBlf}");
                }
            }
            catch (Exception) 
            { }

            mReader.ParamSet(TARGET_PARAM, settings.Target);
            try
            {
                Target rdTarg = (Target)mReader.ParamGet(TARGET_PARAM);
                if (rdTarg != settings.Target)
                {
                    Common.Log.Write(Common.Log.Type.Error, $"Failed to set Target to {settings.Target}, result was {rdTarg}");
                }
            }
            catch (Exception) 
            { }


            mReader.ParamSet(TAG_ENCODING_PARAM, settings.TagEncoding); 
            try
            {
                TagEncoding rdEncding = (TagEncoding)mReader.ParamGet(TAG_ENCODING_PARAM);
                if (rdEncding != settings.TagEncoding)
                {
                    Common.Log.Write(Common.Log.Type.Error, $"Failed to set TagEncoding to {settings.TagEncoding}, result was {rdEncding}");
                }
            }
            catch(Exception)
            { }

            // Dynamic Q has no read-back check. Static Q is read back as a byte and compared.
            if (settings.UseDynamicQ)
            {
                mReader.ParamSet(Q_PARAM, new DynamicQ());
            }
            else
            {
                mReader.ParamSet(Q_PARAM, new StaticQ(settings.StaticQ));
                try
                {
                    byte rdQ = (byte)mReader.ParamGet(Q_PARAM);
                    if (rdQ != settings.StaticQ)
                    {
                        Common.Log.Write(Common.Log.Type.Error, $"Failed to set staticQ to {settings.StaticQ}, result was {rdQ}");
                    }
                }
                catch (Exception)
                { }
            }

            mReader.ParamSet(TARI_PARAM, settings.Tari);   
            try
            {
                Tari rdTari = (Tari)mReader.ParamGet(TARI_PARAM);
                if (rdTari != settings.Tari)
                {
                    Common.Log.Write(Common.Log.Type.Error, $"Failed to set Tari to {settings.Tari}, result was {rdTari}");
                }
            }
            catch (Exception)
            { }

            // Stored only after every parameter step has been done without throwing.
            mCurrentSettings = settings;
        }

        /// <summary>
        /// Builds one GEN2 SimpleReadPlan for each antenna, with no filter and a weight of 100, and
        /// combines them into a MultiReadPlan. For example, targets {1, 3} give two plans with
        /// equal weight. An empty sequence is replaced by antennas 1 and 2.
        /// </summary>
        public void SetAntennaeTargets(System.Collections.Generic.IEnumerable<int> targets)
        {
            var srps = new System.Collections.Generic.List<ReadPlan>();

            if (targets.Count() == 0)
            {
                Common.Log.Write("No antenna targets specified.  Assume antenna targets 1,2");
                targets = new System.Collections.Generic.List<int>() { 1, 2 };
            }
            else
            {
                Common.Log.Write("Setting antenna targets to " + string.Join<int>(",", targets));
            }

            foreach (var target in targets)
            {
                srps.Add(new SimpleReadPlan(
                            new System.Collections.Generic.List<int>() { target },
                            TagProtocol.GEN2,
                            null,
                            100));
            }

            mReader.ParamSet(
                READ_PLAN_PARAM,
                new MultiReadPlan(new System.Collections.Generic.List<ReadPlan>(srps)));
        }

        public void SetGpOutput(int portNumber, bool state)
        {
            throw new NotImplementedException();
        }
    }
}
