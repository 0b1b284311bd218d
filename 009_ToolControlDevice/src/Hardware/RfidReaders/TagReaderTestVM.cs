/*
 * View model for an overlay that runs a repeated RFID read test and records every tag read to a
 * CSV file. Start marks the test as running, creates the file, writes two header lines and runs
 * the first scan. Each ScanTags call reads for ScanTimeSecs and writes one row per tag, then
 * either arms a one-shot timer for IdleTimeSecs, whose expiry runs the next scan, or ends the
 * test. Stop only sets a flag, which is checked when a scan ends or the timer expires, so the
 * current scan always completes and the file is closed by StopInternal. An optional callback can
 * set the reader mode before the first scan and, when toggle mode is on, before every scan.
 */
using Common;
using Common.Timers;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RfidReaders
{
    public class TagReaderTestVM : AbstractOverlayVM, IStandardOverlayContent, IDisposable
    {
        private bool mToggleModeEnabled;
        private readonly ITagReader mTagReader;
        /// <summary>
        /// Receives the reader and whether this is the first scan, and returns the mode text that
        /// is shown and logged.
        /// </summary>
        private readonly Func<ITagReader, bool, string> mModeChangeCallback;
        private bool mTestRunning;
        private bool mIsScanning;
        private int mScanTimeSecs;
        private int mIdleTimeSecs;
        private int mScanNumber;
        private int mTotalScansRequested;
        private string mCurrentModeString;
        private string mTestStatus = GUIStrings.Waiting;
        private string mStartTime;
        private string mLastScanResults;
        private FileStream mFileStream;
        private StreamWriter mStreamWriter;
        /// <summary>
        /// Created again on each Start, with the idle time in effect at that moment.
        /// </summary>
        private OneShotTimer mDeadPeriodTimer;
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// Marked volatile because Stop writes it while ScanTags and the timer callback read it,
        /// possibly on other threads.
        /// </summary>
        private volatile bool mManualStopRequested;

        /// <summary>
        /// By default the test runs 4 scans of 4 seconds each, with 15 seconds of idle time between
        /// scans; deadTimeSecs becomes IdleTimeSecs.
        /// </summary>
        public TagReaderTestVM(
          IDeviceInfo deviceInfo,
          ITagReader tagReader,
          string initialModeString = "default",
          Func<ITagReader, bool, string> modeChangeCallback = null,
          int numberScans = 4,
          int scanTimeSecs = 4,
          int deadTimeSecs = 15)
          : base(deviceInfo)
        {
            this.mDeviceInfo = deviceInfo;
            this.mTagReader = tagReader;
            this.mModeChangeCallback = modeChangeCallback;
            this.CurrentModeString = initialModeString;
            this.ScanTimeSecs = scanTimeSecs;
            this.IdleTimeSecs = deadTimeSecs;
            this.TotalScansRequested = numberScans;
            // Toggle mode can only be offered when a mode-change callback was supplied.
            this.SupportsToggleMode = this.mModeChangeCallback != null;
            this.StartCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.DeviceAntennaTestStart, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x => this.StartCommandCanExecute()),
                ExecuteDelegate = (x => this.StartCommandExecute())
            };
            this.StopCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.DeviceAntennaTestStop, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x => this.StopCommandCanExecute()),
                ExecuteDelegate = (x => this.StopCommandExecute())
            };
            this.KeyBoardEntryCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.DeviceAntennaTestSettings, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x => this.KeyBoardEntryCommandCanExecute()),
                ExecuteDelegate = (x => this.KeyBoardEntryCommandExecute((ReaderTestTouchScreenEntryModes)x))
            };
            this.ToggleModeEnableCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.DeviceAntennaTestToggleEnabled, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x => this.ToggleModeEnableCommandCanExecute()),
                ExecuteDelegate = (x => this.ToggleModeEnableCommandExecute())
            };
        }

        public ICommand StartCommand { get; }

        private bool StartCommandCanExecute() => !this.TestRunning;

        private void StartCommandExecute() => this.Start();

        public ICommand StopCommand { get; }

        /// <summary>
        /// Stop is offered once per run; after a request it stays disabled until the test actually
        /// ends.
        /// </summary>
        private bool StopCommandCanExecute() => this.TestRunning && !this.mManualStopRequested;

        private void StopCommandExecute() => this.Stop();

        public ICommand KeyBoardEntryCommand { get; }

        private bool KeyBoardEntryCommandCanExecute() => !this.TestRunning;

        /// <summary>
        /// Opens a ten-key keyboard overlay whose prompt matches the chosen setting, and passes
        /// that mode through to the completion handler.
        /// </summary>
        private void KeyBoardEntryCommandExecute(ReaderTestTouchScreenEntryModes mode) => new TouchScreenKeyboardOverlayVM(Info, TouchScreenKeyboardKeySets.TenKey, this.GetPrompt(mode), string.Empty, x => this.OnTouchScreenKeyboardEntryComplete(mode, x)).Launch();

        public string GetPrompt(ReaderTestTouchScreenEntryModes mode)
        {
            switch (mode)
            {
                case ReaderTestTouchScreenEntryModes.ScanTime:
                    return GUIStrings.ScanTime + " (" + GUIStrings.SecondsUnit + ")";
                case ReaderTestTouchScreenEntryModes.IdleTime:
                    return GUIStrings.IdleTime + " (" + GUIStrings.SecondsUnit + ")";
                case ReaderTestTouchScreenEntryModes.TotalScansRequested:
                    return GUIStrings.RequestedScans;
                default:
                    throw new NotImplementedException(mode.ToString());
            }
        }

        private void OnTouchScreenKeyboardEntryComplete(
          ReaderTestTouchScreenEntryModes mode,
          string textEntry)
        {
            // A null entry leaves every setting unchanged.
            if (textEntry == null)
                return;
            switch (mode)
            {
                case ReaderTestTouchScreenEntryModes.ScanTime:
                    int scanTimeSecs;
                    // Text that is not a number, or a value of zero or less, is ignored, and the
                    // old value is kept.
                    if (!int.TryParse(textEntry, out scanTimeSecs) || scanTimeSecs <= 0)
                        break;
                    this.ScanTimeSecs = scanTimeSecs;
                    break;
                case ReaderTestTouchScreenEntryModes.IdleTime:
                    int idleTimeSecs;
                    if (!int.TryParse(textEntry, out idleTimeSecs) || idleTimeSecs <= 0)
                        break;
                    this.IdleTimeSecs = idleTimeSecs;
                    break;
                case ReaderTestTouchScreenEntryModes.TotalScansRequested:
                    int scansRequested;
                    // Unlike the two time settings, zero or negative values are accepted here. For
                    // example, with 0 the first scan still runs, because Start always calls
                    // ScanTags, and the test ends after it because 1 < 0 is false.
                    if (!int.TryParse(textEntry, out scansRequested))
                        break;
                    this.TotalScansRequested = scansRequested;
                    break;
            }
        }

        public ICommand ToggleModeEnableCommand { get; }

        private bool ToggleModeEnableCommandCanExecute() => this.SupportsToggleMode && !this.mTestRunning;

        private void ToggleModeEnableCommandExecute() => this.ToggleModeEnabled = !this.ToggleModeEnabled;

        public bool SupportsToggleMode { get; }

        public bool ToggleModeEnabled
        {
            get => this.mToggleModeEnabled;
            set
            {
                this.mToggleModeEnabled = value;
                this.OnPropertyChanged(nameof(ToggleModeEnabled));
            }
        }

        public event Action UpdateInfoRequested;

        public bool TestRunning
        {
            get => this.mTestRunning;
            set
            {
                this.mTestRunning = value;
                this.OnPropertyChanged(nameof(TestRunning));
                // Changing the running state changes which commands are available, so their
                // enabled states are evaluated again.
                ThreadHelper.RefreshCommandCanExecute();
            }
        }

        public bool IsScanning
        {
            get => this.mIsScanning;
            set
            {
                this.mIsScanning = value;
                this.OnPropertyChanged(nameof(IsScanning));
            }
        }

        public int ScanTimeSecs
        {
            get => this.mScanTimeSecs;
            set
            {
                this.mScanTimeSecs = value;
                this.OnPropertyChanged(nameof(ScanTimeSecs));
            }
        }

        public int IdleTimeSecs
        {
            get => this.mIdleTimeSecs;
            set
            {
                this.mIdleTimeSecs = value;
                this.OnPropertyChanged(nameof(IdleTimeSecs));
            }
        }

        public int ScanNumber
        {
            get => this.mScanNumber;
            set
            {
                this.mScanNumber = value;
                this.OnPropertyChanged(nameof(ScanNumber));
            }
        }

        public int TotalScansRequested
        {
            get => this.mTotalScansRequested;
            set
            {
                this.mTotalScansRequested = value;
                this.OnPropertyChanged(nameof(TotalScansRequested));
            }
        }

        public string CurrentModeString
        {
            get => this.mCurrentModeString;
            set
            {
                this.mCurrentModeString = value;
                this.OnPropertyChanged(nameof(CurrentModeString));
            }
        }

        public string TestStatus
        {
            get => this.mTestStatus;
            set
            {
                this.mTestStatus = value;
                this.OnPropertyChanged(nameof(TestStatus));
            }
        }

        public string StartTime
        {
            get => this.mStartTime;
            set
            {
                this.mStartTime = value;
                this.OnPropertyChanged(nameof(StartTime));
            }
        }

        public string LastScanResults
        {
            get => this.mLastScanResults;
            set
            {
                this.mLastScanResults = value;
                this.OnPropertyChanged(nameof(LastScanResults));
            }
        }

        private void Start()
        {
            Log.Write("Starting extended antenna test scanning.");
            this.TestRunning = true;
            this.StartTime = DateTime.Now.ToString();
            this.TestStatus = GUIStrings.Start;
            // The timer period is in milliseconds: for example, 15 seconds gives 15000.
            this.mDeadPeriodTimer = new OneShotTimer(this.OnDeadPeriodTimerExpired, this.IdleTimeSecs * 1000);
            this.ScanNumber = 0;
            this.mManualStopRequested = false;
            DateTime now = DateTime.Now;
            // The file path comes from the device serial number, this start time and the RFID test
            // data file type; File.Create replaces any existing file at that path.
            this.mFileStream = File.Create(new FileTypesLocator(new WcfFileTransferRequest()
            {
                SerialNumber = this.mDeviceInfo.Device.SerialNumber,
                StartTime = now,
                Type = FileTypes.RfidTestData
            }, null, false).FullPath);
            this.mStreamWriter = new StreamWriter(mFileStream, Encoding.UTF8);
            // The first CSV line records the run settings; the serial number and time are escaped
            // for CSV.
            this.mStreamWriter.WriteLine(string.Format("SN#, {0}, ScanTime, {1}, Idle, {2}, #Scans, {3}, Start, {4}", new object[5]
            {
        ExportToCsvHelper.FormatStringForCsv(this.mDeviceInfo.Device.SerialNumber),
        ScanTimeSecs,
        IdleTimeSecs,
        TotalScansRequested,
        ExportToCsvHelper.FormatStringForCsv(now.ToString("yyyy MM dd HH:mm:ss"))
            }));
            // Column headings that match the per-tag rows written in ScanTags.
            this.mStreamWriter.WriteLine("SCAN#, MODE, TAG, ANTENNA, READ COUNT, RSSI");
            Action updateInfoRequested = this.UpdateInfoRequested;
            if (updateInfoRequested != null)
                updateInfoRequested();
            // The first scan runs directly inside Start; later scans run from the timer callback.
            this.ScanTags();
        }

        public void Stop()
        {
            // Repeated requests are ignored so that the log shows only one stop.
            if (this.mManualStopRequested)
                return;
            Log.Write(string.Format("Manual stop requested @ {0} of {1}", ScanNumber, TotalScansRequested));
            // Nothing is closed here; the run ends at the next scan end or timer expiry, which
            // call StopInternal.
            this.mManualStopRequested = true;
        }

        private void StopInternal()
        {
            this.TestStatus = GUIStrings.Waiting;
            Log.Write("Tag reader test stopping");
            // The file is closed before TestRunning is cleared, so the commands that become
            // available again never see an open writer.
            this.CloseFileStream();
            this.TestRunning = false;
        }

        private void CloseFileStream()
        {
            // Closing the writer flushes the rows still in its buffer to the file.
            this.mStreamWriter.Close();
            this.mStreamWriter.Dispose();
            this.mStreamWriter = null;
            this.mFileStream.Close();
            this.mFileStream.Dispose();
            this.mFileStream = null;
        }

        private void OnDeadPeriodTimerExpired()
        {
            // A stop requested during the idle wait ends the test here instead of starting another
            // scan.
            if (!this.mManualStopRequested)
            {
                this.ScanTags();
            }
            else
            {
                this.StopInternal();
            }
        }

        private void ScanTags()
        {
            ++this.ScanNumber;
            // The callback always runs before the first scan, and before later scans only when
            // toggle mode is on; its second argument is true only for scan 1.
            if (this.mModeChangeCallback != null && (this.ToggleModeEnabled || this.ScanNumber == 1))
                this.CurrentModeString = this.mModeChangeCallback(this.mTagReader, this.ScanNumber == 1);
            // The status shows progress: for example, "2/4" during the second of four scans.
            this.TestStatus = string.Format("{0}/{1}", ScanNumber, TotalScansRequested);
            Action updateInfoRequested = this.UpdateInfoRequested;
            if (updateInfoRequested != null)
                updateInfoRequested();
            Log.Write(string.Format("Starting RFID test tag scan # {0} of {1}, mode = {2}", ScanNumber, TotalScansRequested, CurrentModeString));
            this.IsScanning = true;
            // The scan time is passed in milliseconds: for example, 4 seconds gives 4000.
            RfidReadSet rfidReadSet = this.mTagReader.ReadTags(this.ScanTimeSecs * 1000);
            this.IsScanning = false;
            // When the reader returns null, the logged count is empty and no rows are written for
            // this scan.
            Log.Write(string.Format("Read {0} tags from scan {1}", rfidReadSet?.ReadTagInfoList.Count<RfidTagReadInfo>(), ScanNumber));
            if (rfidReadSet != null)
                foreach (RfidTagReadInfo readTagInfo in rfidReadSet.ReadTagInfoList)
                    this.mStreamWriter.WriteLine(string.Format("{0}, {1}, {2}, {3}, {4}, {5}", ScanNumber, ExportToCsvHelper.FormatStringForCsv(this.CurrentModeString), ExportToCsvHelper.FormatStringForCsv(readTagInfo.EpcTag), readTagInfo.Antenna, readTagInfo.ReadCount, readTagInfo.Rssi));
            // A null read set clears the displayed results.
            this.LastScanResults = rfidReadSet?.LogInfoShortDisplay();
            updateInfoRequested = this.UpdateInfoRequested;
            if (updateInfoRequested != null)
                updateInfoRequested();
            // With the default of 4 scans, scans 1 to 3 each arm the idle timer, and after scan 4
            // the check 4 < 4 fails and the test stops; that makes 4 scans with 3 idle periods.
            if (!this.mManualStopRequested && this.ScanNumber < this.TotalScansRequested)
            {
                this.mDeadPeriodTimer.Start();
            }
            else
            {
                this.StopInternal();
            }
        }

        /// <summary>
        /// The overlay cannot be finished, and it can be cancelled only when no test is running, so
        /// it stays open for the whole test.
        /// </summary>
        public bool CanFinish => false;

        public bool FinishRequest() => false;

        public bool CanCancel => !this.TestRunning;

        public bool CancelRequest() => !this.TestRunning;

        public void Dispose()
        {
        }
    }
}
