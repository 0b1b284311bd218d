/*
 * Backs a diagnostics screen for an Impinj RFID portal reader and its andon lights, exposing
 * commands that a view binds to. Tag reads go through the generic tag reader and append a
 * timestamped summary to a growing text log. Per-antenna transmit power and receive sensitivity
 * are changed directly on the underlying Impinj reader, stepping through the power and sensitivity
 * tables the reader reports. Any such change sets a shared dirty flag that enables Save, which
 * persists the reader's current configuration string to the database and event log, or Cancel,
 * which reapplies the last saved configuration. An extended test cycles the reader through five
 * search mode and session combinations, and the andon commands toggle the green and red lights
 * independently.
 */
using Common;
using Database;
using Database.Update;
using GuiShared;
using GuiShared.ViewModels;
using Impinj.OctaneSdk;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.RfidReaders;
using ToolControlDevice.Hardware.RfidReaders.ImpinjRfidReader;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Portal.Diagnostics
{
    /// <summary>
    /// Raises property change notifications through its base so bound views follow ScanActive,
    /// TagResults, AntennaSettings and the andon flags. Several members are protected virtual so a
    /// subclass can replace how Tx, Rx and the antenna list are read and written.
    /// </summary>
    public class ImpinjRfidDiagnosticsVM : NotifyPropertyChangedBase
    {
        protected readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// Generic reader used for tag reads and for getting or setting the whole configuration as
        /// one string; when it is null the read, extended test and restore default commands report
        /// CanExecute false.
        /// </summary>
        protected readonly ITagReader mTagReader;
        /// <summary>
        /// May be null; the andon commands then stay disabled through their CanExecute test.
        /// </summary>
        protected readonly IPortalAndonController mAndonController;
        private readonly ImpinjReader mImpinjReader; //only set to non-null if our TagReader is an ImpinjTagReader; otherwise always null
        /// <summary>
        /// Position of the next mode the extended test callback will apply, kept between 0 and 4 by
        /// the wrap in that callback.
        /// </summary>
        private int mCurrentImpinjModeIndex;
        /// <summary>
        /// Working copy of the reader settings, loaded when the extended test starts and changed in
        /// place by each mode switch before being written back to the reader.
        /// </summary>
        private ImpinjReaderSettings mCurrentImpinjSettingsExtendedTest;

        #region Constructors


        public ImpinjRfidDiagnosticsVM(IDeviceInfo info, ITagReader tagReaderInterface, IPortalAndonController andonInterface)
        {
            // 2000 ms gives a first read of two seconds and an extended test duration of 2 after
            // the integer division by 1000.
            ReadTimeMilliSecs = 2000; //default to 2 seconds
            mDeviceInfo = info;
            mTagReader = tagReaderInterface;
            mAndonController = andonInterface;

            // Only an ImpinjTagReader exposes the SDK reader object; any other reader type leaves
            // mImpinjReader null and the antenna list unloaded.
            ImpinjTagReader asImpinjReader = tagReaderInterface as ImpinjTagReader;
            if (asImpinjReader != null)
            {
                mImpinjReader = asImpinjReader.GetReader();
                // Loads the Tx and Rx tables and the enabled antenna rows that the step and select
                // commands depend on.
                RefreshAntennaSettings();
            }
            else
            {
                mImpinjReader = null;
            }

            if (mTagReader == null)
            {
                // TagResults starts null, and appending to a null string yields just the appended
                // text, so these messages become the start of the log.
                TagResults += "Reader hardware not available\n";
            }
            if (mImpinjReader != null && !mImpinjReader.IsConnected)
            {
                TagResults += "Reader is not connected";
            }

            // Each command pairs an execute method with a CanExecute test, plus a condition
            // location and the DisplayOverlay handler type passed along with the error handler
            // factory.
            ToggleGreenAndonCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagTSTGrnAndon, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => mAndonController != null,
                ExecuteDelegate = x => ToggleGreenAndonCommandExecute()
            };
            ToggleRedAndonCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagTSTRedAndon, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => mAndonController != null,
                ExecuteDelegate = x => ToggleRedAndonCommandExecute()
            };
            SaveAntennaSettingsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagSaveAntC, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => SaveAntennaSettingsCommandCanExecute(),
                ExecuteDelegate = x => SaveAntennaSettingsCommandExecute()
            };
            CancelAntennaSettingsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagCancAntC, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => CancelAntennaSettingsCommandCanExecute(),
                ExecuteDelegate = x => CancelAntennaSettingsCommandExecute()
            };
            RestoreDefaultAntennaSettingsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagResAAntC, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => RestoreDefaultAntennaSettingsCommandCanExecute(),
                ExecuteDelegate = x => RestoreDefaultAntennaSettingsCommandExecute()
            };
            // The Tx and Rx commands take the bound antenna row as their parameter and ignore any
            // parameter that is not an RfidAntennaConfigSettingsDisplay.
            IncreaseTxPowerCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagIncTxPCS, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => IncreaseTxPowerCommandCanExecute(x),
                ExecuteDelegate = x => IncreaseTxPowerCommandExecute(x)
            };
            DecreaseTxPowerCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagDecTxPCS, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => DecreaseTxPowerCommandCanExecute(x),
                ExecuteDelegate = x => DecreaseTxPowerCommandExecute(x)
            };
            MaxTxPowerCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagMaxTxPCS, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => MaxTxPowerCommandCanExecute(x),
                ExecuteDelegate = x => MaxTxPowerCommandExecute(x)
            };
            SelectTxPowerCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagSelTxPCS, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SelectTxPowerCommandExecute(x)
            };

            IncreaseRxSensitivityCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagIncRxSCS, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => IncreaseRxSensitivityCommandCanExecute(x),
                ExecuteDelegate = x => IncreaseRxSensitivityCommandExecute(x)
            };
            DecreaseRxSensitivityCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagDecRxSCS, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => DecreaseRxSensitivityCommandCanExecute(x),
                ExecuteDelegate = x => DecreaseRxSensitivityCommandExecute(x)
            };
            MaxRxSensitivityCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagMaxRxSCS, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => MaxRxSensitivityCommandCanExecute(x),
                ExecuteDelegate = x => MaxRxSensitivityCommandExecute(x)
            };
            SelectRxSensitivityCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagSelRxSCS, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SelectRxSensitivityCommandExecute(x)
            };

            ReadTagsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagImpinjReadTags, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ReadTagsCommandCanExecute(),
                ExecuteDelegate = x => ReadTagsCommandExecute()
            };
            // Clears the log to an empty string rather than null, so later appends start from
            // nothing.
            ClearTagResultsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagClearTagResults, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => TagResults = string.Empty
            };

            // Shares the tag read CanExecute, so the extended test is unavailable while a scan is
            // running or when there is no tag reader.
            ExtendedAntennaTestCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagImpinjExtAnnt, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ReadTagsCommandCanExecute(),
                ExecuteDelegate = x => ExtendedAntennaTestCommandExecute()
            };

        }

        #endregion

        #region IDispose implementation
        public void Dispose()
        {
            //nothing at the moment
        }
        #endregion

        public ICommand ReadTagsCommand { get; private set; }

        #region ClearTagResultsCommand


        public ICommand ClearTagResultsCommand { get; private set; }

        #endregion

        #region Extended Antenna Test

        public ICommand ExtendedAntennaTestCommand { get; private set; }

        private void ExtendedAntennaTestCommandExecute()
        {
            // Starts from the reader's current configuration, so every mode switch changes only
            // the search mode and session and keeps the other settings, such as antenna powers, as
            // they were.
            mCurrentImpinjSettingsExtendedTest = ImpinjReaderSettingsSerializer.DeserializeFromString(mTagReader.GetConfigurationString());
            mCurrentImpinjModeIndex = 0; // = the mode: (@"DualTarget_1", @"SingleTarget_1", @"SingleTarget_2", @"SingleTarget_3", @"DualTargetBtoA_1")

            // The callback is handed to the test view, which calls it to move to the next mode;
            // the read time is passed in whole seconds by integer division, so 2500 ms becomes 2.
            var display = new TagReaderTestVM(mDeviceInfo, mTagReader, "default", ExtendedAntennaTestToggleModeCallback, 4, this.ReadTimeMilliSecs / 1000);
            new StandardOverlayVM(mDeviceInfo, ToolControlSystem.LocalizedText.GUIStrings.RfAntennaExtendedTest, display).Launch();
        }

        /// <summary>
        /// Applies the next of five search mode and session combinations to the reader and returns
        /// its name for display; resetIndex true restarts at DualTarget on session 1. Example: with
        /// the index at 3 the reader gets SingleTarget on session 3, the index moves to 4, the next
        /// call applies DualTargetBtoASelect on session 1, and after that the index wraps to 0.
        /// </summary>
        private string ExtendedAntennaTestToggleModeCallback(ITagReader reader, bool resetIndex)
        {
            if (resetIndex)
                mCurrentImpinjModeIndex = 0; //reset the mode back to zero

            string modeName;
            switch (mCurrentImpinjModeIndex)
            {
                case 0:
                    mCurrentImpinjSettingsExtendedTest.ReaderSearchMode = SearchMode.DualTarget;
                    mCurrentImpinjSettingsExtendedTest.Session = 1;
                    modeName = @"DualTarget_1";
                    break;
                case 1:
                    mCurrentImpinjSettingsExtendedTest.ReaderSearchMode = SearchMode.SingleTarget;
                    mCurrentImpinjSettingsExtendedTest.Session = 1;
                    modeName = @"SingleTarget_1";
                    break;
                case 2:
                    mCurrentImpinjSettingsExtendedTest.ReaderSearchMode = SearchMode.SingleTarget;
                    mCurrentImpinjSettingsExtendedTest.Session = 2;
                    modeName = @"SingleTarget_2";
                    break;
                case 3:
                    mCurrentImpinjSettingsExtendedTest.ReaderSearchMode = SearchMode.SingleTarget;
                    mCurrentImpinjSettingsExtendedTest.Session = 3;
                    modeName = @"SingleTarget_3";
                    break;
                case 4:
                    mCurrentImpinjSettingsExtendedTest.ReaderSearchMode = SearchMode.DualTargetBtoASelect;
                    mCurrentImpinjSettingsExtendedTest.Session = 1;
                    modeName = @"DualTargetBtoA_1";
                    break;
                default:
                    // Not reached while the wrap below keeps the index within 0 to 4.
                    throw new NotImplementedException(mCurrentImpinjModeIndex.ToString());
            }

            mCurrentImpinjModeIndex++;
            if (mCurrentImpinjModeIndex > 4)
                mCurrentImpinjModeIndex = 0;

            // The whole configuration is reserialized and written to the reader but not saved, so
            // the dirty flag is set and Save or Cancel decides whether the test mode stays.
            mTagReader.SetConfiguration(ImpinjReaderSettingsSerializer.SerializeToString(mCurrentImpinjSettingsExtendedTest));
            AntennaSettingsIsChanged = true;
            return modeName;
        }

        #endregion

        #region ReadTagsCommand

        private void ReadTagsCommandExecute()
        {
            // Disables the read and extended test commands until the finally block clears the
            // flag, even if the read throws.
            ScanActive = true;
            try
            {
                // Captured so the log header shows the duration this read was started with.
                mLastReadTimeMilliSecs = ReadTimeMilliSecs;
                if (mTagReader != null)
                {
                    // A null result is treated as a read that timed out without data.
                    RfidReadSet scan = mTagReader.ReadTags(ReadTimeMilliSecs);
                    if (scan != null)
                    {
                        // Each entry is a header with the duration and the time, formatted in the
                        // invariant culture, followed by the read set's short display text.
                        TagResults += string.Format("{0} msec @ {1}\n{2}",
                            mLastReadTimeMilliSecs,
                            DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss", CultureInfo.InvariantCulture),
                            scan.LogInfoShortDisplay());
                    }
                    else
                    {
                        TagResults += "\nRead request timed out without returning info @ " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss", CultureInfo.InvariantCulture) + "\n";
                    }
                }
                else
                {
                    Log.Write("Tag reader interface not available");
                    // Replaces the log instead of appending to it.
                    TagResults = "Reader hardware not available";
                }
            }
            finally
            {
                ScanActive = false;
            }
        }

        private bool mScanActive;
        public bool ScanActive
        {
            get
            {
                return mScanActive;
            }
            set
            {
                mScanActive = value;
                OnPropertyChanged("ScanActive");
                // Makes bound buttons requery CanExecute, so they disable while a scan runs and
                // re-enable afterwards.
                ThreadHelper.RefreshCommandCanExecute();
            }
        }

        private int mReadTimeMilliSecs;
        public int ReadTimeMilliSecs
        {
            get
            {
                return mReadTimeMilliSecs;
            }
            set
            {
                mReadTimeMilliSecs = value;
                OnPropertyChanged("ReadTimeMilliSecs");
            }
        }
        /// <summary>
        /// Holds -1 until the first read starts.
        /// </summary>
        private int mLastReadTimeMilliSecs = -1;

        private string mTagResults;
        public string TagResults
        {
            get
            {
                return mTagResults;
            }
            set
            {
                mTagResults = value;
                OnPropertyChanged("TagResults");
            }
        }

        private bool ReadTagsCommandCanExecute()
        {
            return ScanActive == false && mTagReader != null;
        }

        #endregion

        #region SaveAntennaSettingsCommand

        private bool mAntennaSettingsIsChanged;
        public bool AntennaSettingsIsChanged
        {
            get
            {
                return mAntennaSettingsIsChanged;
            }
            set
            {
                mAntennaSettingsIsChanged = value;
                OnPropertyChanged("AntennaSettingsIsChanged");
                // Save and Cancel read this flag in CanExecute, so the requery enables or disables
                // them as soon as the flag changes.
                ThreadHelper.RefreshCommandCanExecute();
            }
        }

        public ICommand SaveAntennaSettingsCommand { get; set; }
        private bool SaveAntennaSettingsCommandCanExecute()
        {
            return AntennaSettingsIsChanged;
        }
        private void SaveAntennaSettingsCommandExecute()
        {
            // The reader is the source of truth here: whatever configuration it currently holds is
            // what gets saved, not the values shown in the rows.
            var newSettings = mTagReader.GetConfigurationString();
            SaveConfigSettings(newSettings);
            AntennaSettingsIsChanged = false;
        }
        /// <summary>
        /// Persists the configuration string as the device's RfidReaderConfig parameter, writes one
        /// event log entry for each antenna port whose Rx or Tx differs from the cached
        /// configuration, then updates the cache. The cache must change last, because it supplies
        /// the old values for the comparison.
        /// </summary>
        private void SaveConfigSettings(string newSettings)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                conn.Open();
                var paramDB = new DeviceParametersDb(conn);
                Log.Write("Saving RfidReaderConfig of " + newSettings + " to database");
                paramDB.UpdateSingleParameter(ToolControlSystem.Enums.ParameterNamesDevice.RfidReaderConfig, newSettings);
            }

            ImpinjReaderSettings newImpinjReaderSettings = ImpinjReaderSettingsSerializer.DeserializeFromString(newSettings);
            ImpinjReaderSettings oldImpinjReaderSettings = null;
            // With no cached configuration, every port counts as changed and its old values are
            // logged as null.
            if (mDeviceInfo.DeviceParameters.RfidReaderConfig != null)
            {
                oldImpinjReaderSettings = ImpinjReaderSettingsSerializer.DeserializeFromString(mDeviceInfo.DeviceParameters.RfidReaderConfig);
            }


            foreach (var portConfig in newImpinjReaderSettings.AntennaSettings)
            {
                // Ports are matched by number; a port absent from the old settings is logged as
                // changed with null old values.
                var mapped = oldImpinjReaderSettings?.AntennaSettings.FirstOrDefault(oc => oc.Port == portConfig.Port);
                string logText = $"P{portConfig.Port}:";
                bool saveLog = false;
                // Example: port 2 going from Tx 30 to 31.5 with Rx unchanged produces a P2: entry
                // that holds only the Tx change field.
                if (mapped == null || portConfig.RxDbm != mapped.RxDbm)
                {
                    saveLog = true;
                    logText += " " + EventLog.FormatDataFieldForChangeWithLabel("Rx", mapped?.RxDbm.ToString(), portConfig.RxDbm.ToString());
                }

                if (mapped == null || portConfig.TxDbm != mapped.TxDbm)
                {
                    saveLog = true;
                    logText += " " + EventLog.FormatDataFieldForChangeWithLabel("Tx", mapped?.TxDbm.ToString(), portConfig.TxDbm.ToString());
                }

                // Ports with no Rx or Tx change write no entry.
                if (saveLog)
                {
                    mDeviceInfo.SaveEventLogToDatabase(ParameterLogBuilder.RFIDReaderSettingsChanged( mDeviceInfo.EventInfo, logText, null ));
                }
            }

            mDeviceInfo.DeviceParameters.RfidReaderConfig = newSettings;
        }

        #endregion

        #region CancelAntennaSettingsCommand

        public ICommand CancelAntennaSettingsCommand { get; set; }

        private bool CancelAntennaSettingsCommandCanExecute()
        {
            return AntennaSettingsIsChanged;
        }
        private void CancelAntennaSettingsCommandExecute()
        {
            // Reapplies the last saved configuration, discarding step changes and extended test
            // modes, then rebuilds the rows from the reader so the display matches it.
            mTagReader.SetConfiguration(mDeviceInfo.DeviceParameters.RfidReaderConfig);
            AntennaSettingsIsChanged = false;
            RefreshAntennaSettings();
        }

        #endregion

        #region RestoreDefaultAntennaSettingsCommand

        public ICommand RestoreDefaultAntennaSettingsCommand { get; set; }
        private bool RestoreDefaultAntennaSettingsCommandCanExecute()
        {
            return mTagReader != null;
        }

        private void RestoreDefaultAntennaSettingsCommandExecute()
        {
            // Nothing changes until the user confirms in this dialog.
            new DialogOverlayVM("Restore Factory Default Settings: RFID Antenna.\nContinue?", mDeviceInfo, OnRestoreDefaultAntennaSettingsAreYouSureResponse).Launch();
        }

        private void OnRestoreDefaultAntennaSettingsAreYouSureResponse(bool isContinue)
        {
            if (isContinue)
            {
                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.RfidReaderRestoreFactoryDefaults, mDeviceInfo, () =>
                {
                    // The configuration is set to null, and whatever the reader then reports is
                    // persisted as the new saved configuration, so the database and the cache
                    // follow the reader.
                    mTagReader.SetConfiguration(null);
                    var newSettings = mTagReader.GetConfigurationString();
                    SaveConfigSettings(newSettings);
                    AntennaSettingsIsChanged = false;
                    RefreshAntennaSettings();
                });
            }
        }


        #endregion

        #region TxPowerInc/Dec

        public ICommand IncreaseTxPowerCommand { get; private set; }
        private bool IncreaseTxPowerCommandCanExecute(object item)
        {
            return true;
        }
        private void IncreaseTxPowerCommandExecute(object item)
        {
            if (item is RfidAntennaConfigSettingsDisplay antenna)
            {
                AlterAntennaTx(antenna, isIncrease: true);
            }
        }
        /// <summary>
        /// Moves one antenna's Tx power one step up or down the reader's Tx table. It queries the
        /// live settings, changes only that port's power, applies the full settings back and
        /// mirrors the new value into the row. An antenna already set to maximum Tx power ignores
        /// increases, and a step past either end of the table changes nothing and leaves the dirty
        /// flag untouched.
        /// </summary>
        protected virtual void AlterAntennaTx(RfidAntennaConfigSettingsDisplay antenna, bool isIncrease)
        {
            Settings newSettings = mImpinjReader.QuerySettings();
            AntennaConfig settings = newSettings.Antennas.GetAntenna((ushort)antenna.PortNumber);

            if (isIncrease && settings.MaxTxPower)
                return;

            if (TryGetNewTargetTxDbm(settings.TxPowerInDbm, isIncrease, out double newTxPowerInDbm))
            {
                settings.TxPowerInDbm = newTxPowerInDbm;
                mImpinjReader.ApplySettings(newSettings);
                antenna.TxPowerDbm = newTxPowerInDbm;
                AntennaSettingsIsChanged = true;
            }
        }
        protected bool TryGetNewTargetTxDbm(double currentTxPowerInDbm, bool isIncrease, out double newTxPowerInDbm)
        {
            // Table entries carry a 1-based Index, and the list is used as if it were ordered by
            // that Index, so an entry sits at list position Index minus 1. First throws if the
            // current power matches no entry exactly. Example: from Index 5, a step up reads list
            // position 5, which is Index 6, and a step down reads position 3, which is Index 4;
            // Index 1 cannot go down and the maximum Index cannot go up.
            ushort currentIndex = mTxPowers.First(tp => tp.Dbm == currentTxPowerInDbm).Index;

            if (isIncrease && currentIndex < mMaxTxIndex)
            {
                newTxPowerInDbm = mTxPowers[currentIndex + 1 - 1].Dbm; //index into list = index -1
                return true;
            }
            else if (!isIncrease && currentIndex > 1)
            {
                newTxPowerInDbm = mTxPowers[currentIndex - 1 - 1].Dbm;
                return true;
            }

            // Returns the current value unchanged when no step is possible.
            newTxPowerInDbm = currentTxPowerInDbm;
            return false;
        }

        public ICommand DecreaseTxPowerCommand { get; private set; }
        private bool DecreaseTxPowerCommandCanExecute(object item)
        {
            return true;
        }
        private void DecreaseTxPowerCommandExecute(object item)
        {
            if (item is RfidAntennaConfigSettingsDisplay antenna)
            {
                AlterAntennaTx(antenna, isIncrease: false);
            }
        }

        public ICommand MaxTxPowerCommand { get; private set; }
        private bool MaxTxPowerCommandCanExecute(object item)
        {
            return true;
        }
        /// <summary>
        /// Sets the reader's own maximum power flag instead of choosing a table entry; the row then
        /// shows the TxPowerInDbm held by the queried settings object.
        /// </summary>
        protected virtual void MaxTxPowerCommandExecute(object item)
        {
            if (item is RfidAntennaConfigSettingsDisplay antenna)
            {
                Settings impinjSettings = mImpinjReader.QuerySettings();
                AntennaConfig existingSettings = impinjSettings.Antennas.GetAntenna((ushort)antenna.PortNumber);
                existingSettings.MaxTxPower = true;
                mImpinjReader.ApplySettings(impinjSettings);
                antenna.TxPowerDbm = existingSettings.TxPowerInDbm;
                AntennaSettingsIsChanged = true;
            }
        }

        public ICommand SelectTxPowerCommand { get; private set; }
        private void SelectTxPowerCommandExecute(object item)
        {
            if (item is RfidAntennaConfigSettingsDisplay antenna)
            {
                // Lists every table power from highest to lowest. Each option carries only its
                // text, so the chosen value is recovered by parsing that text.
                var options = mTxPowers.OrderByDescending(txp => txp.Dbm).Select(txp => new SelectableScreenObject(-1, txp.Dbm.ToString(), false)).ToList();
                new MultiItemSelectVM(mDeviceInfo, string.Format("Select Tx power for antenna port {0}", antenna.PortNumber), options, x => OnSelectTxPowerResult(antenna, x)).Launch();
            }
        }
        private void OnSelectTxPowerResult(RfidAntennaConfigSettingsDisplay antennaDisplay, List<IScreenObject> selectedItem)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.RfidReaderSetTxPower, mDeviceInfo, () =>
            {
                // A cancelled or empty selection does nothing.
                IScreenObject selectedResult = selectedItem?.FirstOrDefault();
                if (selectedResult != null)
                {
                    // Parses with the current culture, the same culture ToString used when it
                    // built the option text.
                    var resultDbm = double.Parse(selectedResult.DisplayName);
                    SetTxPower(antennaDisplay, resultDbm);
                }
            });
        }
        /// <summary>
        /// Writes one exact power to a single port and skips a port the reader does not return; the
        /// dirty flag is set only when a value was written.
        /// </summary>
        protected virtual void SetTxPower(RfidAntennaConfigSettingsDisplay antennaDisplay, double resultDbm)
        {
            Settings impinjSettings = mImpinjReader.QuerySettings();
            AntennaConfig existingSettings = impinjSettings.Antennas.GetAntenna((ushort)antennaDisplay.PortNumber);

            if (existingSettings != null)
            {
                existingSettings.TxPowerInDbm = resultDbm;
                mImpinjReader.ApplySettings(impinjSettings);
                antennaDisplay.TxPowerDbm = resultDbm;
                AntennaSettingsIsChanged = true;
            }
        }

        #endregion


        #region RxSensitivityInc/Dec

        public ICommand IncreaseRxSensitivityCommand { get; private set; }
        private bool IncreaseRxSensitivityCommandCanExecute(object item)
        {
            return true;
        }
        private void IncreaseRxSensitivityCommandExecute(object item)
        {
            if (item is RfidAntennaConfigSettingsDisplay antenna)
            {
                AlterAntennaRx(antenna, isIncrease: true);
            }
        }
        /// <summary>
        /// Works like AlterAntennaTx for receive sensitivity: it steps through the sensitivity
        /// table and ignores increases while MaxRxSensitivity is set.
        /// </summary>
        protected virtual void AlterAntennaRx(RfidAntennaConfigSettingsDisplay antenna, bool isIncrease)
        {
            Settings newSettings = mImpinjReader.QuerySettings();
            AntennaConfig settings = newSettings.Antennas.GetAntenna((ushort)antenna.PortNumber);

            if (isIncrease && settings.MaxRxSensitivity)
                return;

            if (TryGetNewTargetRxDbm(settings.RxSensitivityInDbm, isIncrease, out double newRxSesitivityInDbm))
            {
                settings.RxSensitivityInDbm = newRxSesitivityInDbm;
                mImpinjReader.ApplySettings(newSettings);
                antenna.RxSensitivityDbm = newRxSesitivityInDbm;
                AntennaSettingsIsChanged = true;
            }
        }
        protected bool TryGetNewTargetRxDbm(double currentRxSensitivityInDbm, bool isIncrease, out double newRxSensitivityInDbm)
        {
            // The direction is reversed compared with Tx: increasing sensitivity moves toward
            // Index 1 and decreasing moves toward the maximum Index. Example: from Index 3, an
            // increase reads list position 1, which is Index 2, and a decrease reads position 3,
            // which is Index 4.
            ushort currentIndex = mRxSensitivities.First(rs => rs.Dbm == currentRxSensitivityInDbm).Index;

            if (!isIncrease && currentIndex < mMaxRxIndex)
            {
                newRxSensitivityInDbm = mRxSensitivities[currentIndex + 1 - 1].Dbm; //index into list = index -1
                return true;
            }
            else if (isIncrease && currentIndex > 1)
            {
                newRxSensitivityInDbm = mRxSensitivities[currentIndex - 1 - 1].Dbm;
                return true;
            }

            newRxSensitivityInDbm = currentRxSensitivityInDbm;
            return false;
        }

        public ICommand DecreaseRxSensitivityCommand { get; private set; }
        private bool DecreaseRxSensitivityCommandCanExecute(object item)
        {
            return true;
        }
        private void DecreaseRxSensitivityCommandExecute(object item)
        {
            if (item is RfidAntennaConfigSettingsDisplay antenna)
            {
                AlterAntennaRx(antenna, isIncrease: false);
            }
        }

        public ICommand MaxRxSensitivityCommand { get; private set; }
        private bool MaxRxSensitivityCommandCanExecute(object item)
        {
            return true;
        }
        /// <summary>
        /// Sets the reader's maximum sensitivity flag and shows the RxSensitivityInDbm that the
        /// queried settings object then holds.
        /// </summary>
        protected virtual void MaxRxSensitivityCommandExecute(object item)
        {
            if (item is RfidAntennaConfigSettingsDisplay antenna)
            {
                Settings impinjSettings = mImpinjReader.QuerySettings();
                AntennaConfig existingSettings = impinjSettings.Antennas.GetAntenna((ushort)antenna.PortNumber);
                existingSettings.MaxRxSensitivity = true;
                mImpinjReader.ApplySettings(impinjSettings);
                antenna.RxSensitivityDbm = existingSettings.RxSensitivityInDbm;
                AntennaSettingsIsChanged = true;
            }
        }

        public ICommand SelectRxSensitivityCommand { get; private set; }
        private void SelectRxSensitivityCommandExecute(object item)
        {
            if (item is RfidAntennaConfigSettingsDisplay antenna)
            {
                // Options keep the table's own order, unlike the Tx list, which is sorted by
                // descending dBm.
                var options = mRxSensitivities.Select(rxs => new SelectableScreenObject(-1, rxs.Dbm.ToString(), false)).ToList();
                new MultiItemSelectVM(mDeviceInfo, string.Format("Select Rx sensitivity for antenna port {0}", antenna.PortNumber), options, x => OnSelectRxSensitivityResult(antenna, x)).Launch();
            }
        }
        private void OnSelectRxSensitivityResult(RfidAntennaConfigSettingsDisplay antennaDisplay, List<IScreenObject> selectedItem)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.RfidReaderSetRxSens, mDeviceInfo, () =>
            {
                IScreenObject selectedResult = selectedItem?.FirstOrDefault();
                if (selectedResult != null)
                {
                    var resultDbm = double.Parse(selectedResult.DisplayName);
                    SetRxSensitivity(antennaDisplay, resultDbm);
                }
            });
        }
        /// <summary>
        /// Writes one exact sensitivity to a single port and skips a port the reader does not
        /// return; the dirty flag is set only when a value was written.
        /// </summary>
        protected virtual void SetRxSensitivity(RfidAntennaConfigSettingsDisplay antennaDisplay, double resultDbm)
        {
            Settings impinjSettings = mImpinjReader.QuerySettings();
            AntennaConfig existingSettings = impinjSettings.Antennas.GetAntenna((ushort)antennaDisplay.PortNumber);

            if (existingSettings != null)
            {
                existingSettings.RxSensitivityInDbm = resultDbm;
                mImpinjReader.ApplySettings(impinjSettings);
                antennaDisplay.RxSensitivityDbm = resultDbm;
                AntennaSettingsIsChanged = true;
            }
        }

        #endregion

        #region Antenna Settings

        public List<RfidAntennaConfigSettingsDisplay> AntennaSettings { get; protected set; }
        /// <summary>
        /// Reads the feature tables and per-antenna settings from the Impinj reader and publishes a
        /// new row for each enabled antenna. The tables and maximum indices are kept for the step
        /// and select commands, so those commands need a completed refresh first.
        /// </summary>
        protected virtual void RefreshAntennaSettings()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.RfidReaderRefreshAntennaSettings, mDeviceInfo, () =>
            {
                FeatureSet features = mImpinjReader.QueryFeatureSet();
                mTxPowers = features.TxPowers;
                mRxSensitivities = features.RxSensitivities;
                // Max over Index gives the top step; when the indices are contiguous from 1, it
                // equals the table length.
                mMaxTxIndex = mTxPowers.Max(tp => tp.Index);
                mMaxRxIndex = mRxSensitivities.Max(rs => rs.Index);
                Settings impinjSettings = mImpinjReader.QuerySettings();

                List<RfidAntennaConfigSettingsDisplay> antennaSettings = new List<RfidAntennaConfigSettingsDisplay>();
                // Disabled ports get no row, so no antenna command can reach them.
                foreach (AntennaConfig existing in impinjSettings.Antennas)
                {
                    if (existing.IsEnabled)
                    {
                        RfidAntennaConfigSettingsDisplay impinjAntennaSettings = new RfidAntennaConfigSettingsDisplay(existing.PortNumber, existing.TxPowerInDbm, existing.RxSensitivityInDbm);
                        antennaSettings.Add(impinjAntennaSettings);
                    }
                }
                // The list is replaced rather than changed in place, and the change notification
                // makes bound views rebind to the new rows.
                AntennaSettings = antennaSettings;
                OnPropertyChanged("AntennaSettings");
            });
        }
        /// <summary>
        /// Filled by RefreshAntennaSettings and null until that has run.
        /// </summary>
        protected List<TxPowerTableEntry> mTxPowers;
        protected List<RxSensitivityTableEntry> mRxSensitivities;
        protected int mMaxTxIndex;
        protected int mMaxRxIndex;

        #endregion

        #region Andon Light

        public ICommand ToggleGreenAndonCommand { get; private set; }
        public ICommand ToggleRedAndonCommand { get; private set; }

        private bool mAndonGreenIsOn;
        public bool AndonGreenIsOn
        {
            get { return mAndonGreenIsOn; }
            private set
            {
                mAndonGreenIsOn = value;
                OnPropertyChanged("AndonGreenIsOn");
            }
        }

        private bool mAndonRedIsOn;
        public bool AndonRedIsOn
        {
            get { return mAndonRedIsOn; }
            private set
            {
                mAndonRedIsOn = value;
                OnPropertyChanged("AndonRedIsOn");
            }
        }

        private void ToggleGreenAndonCommandExecute()
        {
            if (mAndonController != null)
            {
                // The controller takes both light states in one call, so toggling green resends
                // red's current state unchanged.
                AndonGreenIsOn = !AndonGreenIsOn;
                mAndonController.SetAndonLightState(AndonGreenIsOn, AndonRedIsOn);
            }
            else
            {
                // Reached only if the command runs while CanExecute is false, because the command
                // is disabled when there is no controller.
                Log.Write("Andon hardware interface not available");
                TagResults += "Andon hardware interface not available\n";
            }
        }

        private void ToggleRedAndonCommandExecute()
        {
            if (mAndonController != null)
            {
                // Toggles only red and resends green's current state alongside it.
                AndonRedIsOn = !AndonRedIsOn;
                mAndonController.SetAndonLightState(AndonGreenIsOn, AndonRedIsOn);
            }
            else
            {
                Log.Write("Andon hardware interface not available");
                TagResults += "Andon hardware interface not available\n";
            }
        }

        #endregion
    }
}
