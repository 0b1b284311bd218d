/*
 * Provides the RFID diagnostics view model used when the reader is an emulator: each antenna edit
 * goes through the reader's serialized configuration string, not through separate power and
 * sensitivity calls. Every edit deserializes the whole configuration, finds the antenna entry
 * whose Port matches the display row, changes one value, writes the entire configuration back,
 * then mirrors the value onto the display row and sets AntennaSettingsIsChanged.
 * RefreshAntennaSettings builds fixed Tx and Rx tables that the max and step commands rely on, and
 * rebuilds the display rows from the current configuration.
 */
using Impinj.OctaneSdk;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.RfidReaders.ImpinjRfidReader;
using ToolControlGUI;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Portal.Diagnostics
{

    /// <summary>
    /// The tables mTxPowers and mRxSensitivities and the indices mMaxTxIndex and mMaxRxIndex come
    /// from RefreshAntennaSettings, so the max commands assume it has run first.
    /// </summary>
    public class EmulatorRfidDiagnosticsVM : ImpinjRfidDiagnosticsVM
    {
        public EmulatorRfidDiagnosticsVM(IDeviceInfo deviceInfo, ITagReader tagReaderInterface, IPortalAndonController andonInterface)
            : base(deviceInfo, tagReaderInterface, andonInterface)
        {
            // Fills the tables and the antenna rows as soon as base construction is done, so the
            // view has data before any user action.
            RefreshAntennaSettings();
        }

        protected override void AlterAntennaTx(RfidAntennaConfigSettingsDisplay antenna, bool isIncrease)
        {
            // The full configuration is read and written back, not just one antenna, so settings
            // for the other ports survive the edit.
            ImpinjReaderSettings settings = ImpinjReaderSettingsSerializer.DeserializeFromString(mTagReader.GetConfigurationString());
            // If no configured antenna has this port, nothing is written and the display row keeps
            // its old value.
            ImpinjAntennaSettings antennaSettings = settings.AntennaSettings.FirstOrDefault(a => a.Port == antenna.PortNumber);
            
            // When TryGetNewTargetTxDbm returns false, the configuration, the display row and the
            // changed flag are all left untouched.
            if (antennaSettings != null && TryGetNewTargetTxDbm(antennaSettings.TxDbm, isIncrease, out double newTxDbm))
            {
                antennaSettings.TxDbm = newTxDbm;
                // The reader is updated before the display row, so the row only shows a value that
                // has already been written.
                mTagReader.SetConfiguration(ImpinjReaderSettingsSerializer.SerializeToString(settings));
                antenna.TxPowerDbm = newTxDbm;
                AntennaSettingsIsChanged = true;
            }
        }

        protected override void MaxTxPowerCommandExecute(object item)
        {
            if (item is RfidAntennaConfigSettingsDisplay antenna)
            {
                ImpinjReaderSettings settings = ImpinjReaderSettingsSerializer.DeserializeFromString(mTagReader.GetConfigurationString());
                ImpinjAntennaSettings antennaSettings = settings.AntennaSettings.FirstOrDefault(a => a.Port == antenna.PortNumber);

                if (antennaSettings != null)
                {
                    // With the table from RefreshAntennaSettings this is 32.5 dBm, the last of its
                    // 91 entries.
                    double maxValue = mTxPowers.Max(t => t.Dbm);
                    // When the value is already at the maximum the write is skipped and
                    // AntennaSettingsIsChanged is not set.
                    if (antennaSettings.TxDbm != maxValue)
                    {
                        antennaSettings.TxDbm = maxValue;
                        mTagReader.SetConfiguration(ImpinjReaderSettingsSerializer.SerializeToString(settings));
                        antenna.TxPowerDbm = maxValue;
                        AntennaSettingsIsChanged = true;
                    }
                }
            }
        }

        protected override void SetTxPower(RfidAntennaConfigSettingsDisplay antennaDisplay, double resultDbm)
        {
            ImpinjReaderSettings settings = ImpinjReaderSettingsSerializer.DeserializeFromString(mTagReader.GetConfigurationString());
            ImpinjAntennaSettings antennaSettings = settings.AntennaSettings.FirstOrDefault(a => a.Port == antennaDisplay.PortNumber);

            // An unchanged value causes no write, so requesting the current power does not mark
            // the settings as changed.
            if (antennaSettings != null && antennaSettings.TxDbm != resultDbm)
            {
                antennaSettings.TxDbm = resultDbm;
                mTagReader.SetConfiguration(ImpinjReaderSettingsSerializer.SerializeToString(settings));
                antennaDisplay.TxPowerDbm = resultDbm;
                AntennaSettingsIsChanged = true;
            }
        }

        protected override void SetRxSensitivity(RfidAntennaConfigSettingsDisplay antennaDisplay, double resultDbm)
        {
            ImpinjReaderSettings settings = ImpinjReaderSettingsSerializer.DeserializeFromString(mTagReader.GetConfigurationString());
            ImpinjAntennaSettings antennaSettings = settings.AntennaSettings.FirstOrDefault(a => a.Port == antennaDisplay.PortNumber);

            if (antennaSettings != null && antennaSettings.RxDbm != resultDbm)
            {
                antennaSettings.RxDbm = resultDbm;
                mTagReader.SetConfiguration(ImpinjReaderSettingsSerializer.SerializeToString(settings));
                antennaDisplay.RxSensitivityDbm = resultDbm;
                AntennaSettingsIsChanged = true;
            }
        }

        protected override void AlterAntennaRx(RfidAntennaConfigSettingsDisplay antenna, bool isIncrease)
        {
            ImpinjReaderSettings settings = ImpinjReaderSettingsSerializer.DeserializeFromString(mTagReader.GetConfigurationString());
            ImpinjAntennaSettings antennaSettings = settings.AntennaSettings.FirstOrDefault(a => a.Port == antenna.PortNumber);

            // Works the same way as AlterAntennaTx, but changes RxDbm.
            if (antennaSettings != null && TryGetNewTargetRxDbm(antennaSettings.RxDbm, isIncrease, out double newTxDbm))
            {
                antennaSettings.RxDbm = newTxDbm;
                mTagReader.SetConfiguration(ImpinjReaderSettingsSerializer.SerializeToString(settings));
                antenna.RxSensitivityDbm = newTxDbm;
                AntennaSettingsIsChanged = true;
            }
        }

        protected override void MaxRxSensitivityCommandExecute(object item)
        {
            if (item is RfidAntennaConfigSettingsDisplay antenna)
            {
                ImpinjReaderSettings settings = ImpinjReaderSettingsSerializer.DeserializeFromString(mTagReader.GetConfigurationString());
                ImpinjAntennaSettings antennaSettings = settings.AntennaSettings.FirstOrDefault(a => a.Port == antenna.PortNumber);

                if (antennaSettings != null)
                {
                    // The lowest dBm in the table is used, which is -80 with the table built in
                    // RefreshAntennaSettings.
                    double minValue = mRxSensitivities.Min(t => t.Dbm);
                    if (antennaSettings.RxDbm != minValue)
                    {
                        antennaSettings.RxDbm = minValue;
                        mTagReader.SetConfiguration(ImpinjReaderSettingsSerializer.SerializeToString(settings));
                        antenna.RxSensitivityDbm = minValue;
                        AntennaSettingsIsChanged = true;
                    }
                }
            }
        }

        protected override void RefreshAntennaSettings()
        {
            // All table and row building runs inside the delegate given to
            // ThreadHelper.BackgroundTaskWithDisplayHandler, tagged with the RfidReaderDiagnostics
            // location.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.RfidReaderDiagnostics, mDeviceInfo, () =>
            {
                mTxPowers = new List<TxPowerTableEntry>();
                ushort index = 1;

                // The steps of 0.25 add exactly in binary floating point, so the loop yields 10,
                // 10.25, … 32.5: 91 entries with indices 1 to 91.
                for (double power = 10; power <= 32.5; power += 0.25)
                {
                    mTxPowers.Add(new TxPowerTableEntry { Dbm = power, Index = index++ });
                }

                mRxSensitivities = new List<RxSensitivityTableEntry>();
                index = 1;
                // -80 is entry 1 and sits on its own before the evenly stepped range.
                mRxSensitivities.Add(new RxSensitivityTableEntry { Dbm = -80, Index = index++ });
                // Adds -70 through -30 in 1 dB steps, giving 41 more entries with indices 2 to 42.
                for (double power = -70; power <= -30; power++)
                {
                    mRxSensitivities.Add(new RxSensitivityTableEntry { Dbm = power, Index = index++ });
                }

                // With the tables above, these come to 91 for Tx and 42 for Rx.
                mMaxTxIndex = mTxPowers.Max(tp => tp.Index);
                mMaxRxIndex = mRxSensitivities.Max(rs => rs.Index);

                // Without a reader the tables are still built, but AntennaSettings keeps its
                // previous value and no change is raised.
                if (mTagReader != null)
                {
                    ImpinjReaderSettings settings = ImpinjReaderSettingsSerializer.DeserializeFromString(mTagReader.GetConfigurationString());

                    List<RfidAntennaConfigSettingsDisplay> antennaSettings = new List<RfidAntennaConfigSettingsDisplay>();

                    foreach (ImpinjAntennaSettings a in settings.AntennaSettings)
                    {
                        // One display row per configured antenna, in configuration order, holding
                        // that antenna's current Tx and Rx values.
                        antennaSettings.Add(new RfidAntennaConfigSettingsDisplay(a.Port, a.TxDbm, a.RxDbm));
                    }

                    AntennaSettings = antennaSettings;
                    // AntennaSettings is replaced with a new list and then announced explicitly,
                    // so bound views pick up the new rows.
                    OnPropertyChanged(nameof(AntennaSettings));
                }

            });
        }
    }
}
