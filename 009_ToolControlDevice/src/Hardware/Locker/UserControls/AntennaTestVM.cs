/*
 * Runs a diagnostic test of a locker's RFID reader antennas and lets the user edit, save or
 * discard the reader's scan time. StartTest opens the power relay, or goes straight on when no
 * power controller exists. It then scans in the background once per antenna target, checks each
 * scan for the device's diagnostic tag and restores the reader to AutoTargetAll. It always closes
 * the relay, may ask the user to pick a diagnostic tag from unknown tags it read, and ends in
 * FinishTest, which reports the first recorded failure. Every step adds a monitor row that becomes
 * mCurrentMonitor, so later Finish and UpdateDetails calls act on the newest row. Scan-time
 * editing swaps the menu and compares the saved value with the working value.
 */
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI.Shared;
using ToolControlSystem.LocalizedText;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI;
using ToolControlDevice.Hardware.RfidReaders.ThingMagicReader;
using GuiShared;
using GuiShared.ViewModels;
using GuiShared.Diagnostics;
using GuiShared.Device.Hardware;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.Events.Device;
using Common;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    /// <summary>
    /// Inherited members AddTestItem, ClearTestItems, ProcessActive, Successful and
    /// mMenuOptionsCollection show the monitor rows and menus and hold the busy and result flags.
    /// </summary>
    public class AntennaTestVM : AbstractDiagnosticsVM
    {
        /// <summary>
        /// Instructions is listed last but equals 0, and the others count up from
        /// ClearDiagnosticTag = 1, so ReaderScanEditMode is 9. TestMonitorFactory passes this
        /// integer to each monitor as its id.
        /// </summary>
        public enum DiagnosticTests { ClearDiagnosticTag = 1, StartTestSentinel, OpenPowerRelay, RfidReaderWholeScan, AntennaCheck, ClosePowerRelay, ReaderSettingsRestore, TagInterfaceRepair, ReaderScanEditMode, Instructions = 0 }

        #region Create tests
        /// <summary>
        /// Builds one monitor row per test, each with a localized title, a condition location and
        /// the non-persistent flag. For AntennaCheck and ReaderScanEditMode, detail is appended to
        /// the title. For example, AntennaCheck with "2" gives Scanning + ": " + Port + " 2". A
        /// value with no case throws NotImplementedException.
        /// </summary>
        public static DiagnosticTestMonitor TestMonitorFactory(DiagnosticTests test, string detail = null)
        {
            const bool NotPersistent = false;
            switch (test)
            {
                case DiagnosticTests.ClearDiagnosticTag:
                    return new DiagnosticTestMonitor((int)test, GUIStrings.Clear + ": " + GUIStrings.Diagnostics + " " + GUIStrings.Tag, ConditionLocations.RfidClearDiagTag, NotPersistent, false);
                case DiagnosticTests.StartTestSentinel:
                    // The "T" format stamps the time of day when the monitor is built, so each
                    // test run shows when it started.
                    return new DiagnosticTestMonitor((int)test, $"{GUIStrings.Diagnostics} - {GUIStrings.Start} {DateTime.Now:T}", ConditionLocations.Diagnostics, NotPersistent, false);
                case DiagnosticTests.OpenPowerRelay:
                    return new DiagnosticTestMonitor((int)test, GUIStrings.PowerStripRelay + ": " + GUIStrings.Open, ConditionLocations.OpenRelayInstructions, NotPersistent, false);
                case DiagnosticTests.RfidReaderWholeScan:
                    return new DiagnosticTestMonitor((int)test, GUIStrings.RfidReader + ": " + GUIStrings.Test, ConditionLocations.ReaderTest, NotPersistent, false);
                case DiagnosticTests.AntennaCheck:
                    return new DiagnosticTestMonitor((int)test, GUIStrings.Scanning + ": " + GUIStrings.Port + " " + detail, ConditionLocations.ReaderTest, NotPersistent, false);
                case DiagnosticTests.ClosePowerRelay:
                    return new DiagnosticTestMonitor((int)test, GUIStrings.PowerStripRelay + ": " + GUIStrings.Close, ConditionLocations.CloseRelayInstructions, NotPersistent, false);
                case DiagnosticTests.ReaderSettingsRestore:
                    return new DiagnosticTestMonitor((int)test, GUIStrings.Restore + ": " + GUIStrings.RfidReader + " " + GUIStrings.Options, ConditionLocations.ReaderRestore, NotPersistent, false);
                case DiagnosticTests.TagInterfaceRepair:
                    return new DiagnosticTestMonitor((int)test, GUIStrings.RfidReader + ": " + GUIStrings.ResettingDevice, ConditionLocations.TagReaderRepair, NotPersistent, false);
                case DiagnosticTests.ReaderScanEditMode:
                    return new DiagnosticTestMonitor((int)test, GUIStrings.RfidReader + ": " + GUIStrings.Editing + " " + GUIStrings.ScanTime + " " + detail, ConditionLocations.ChangeRfidScanTime, NotPersistent, true);
                case DiagnosticTests.Instructions:
                    // With no detail this is the instructions heading, titled
                    // GUIStrings.Instructions, and the last argument is true. With detail, the
                    // text itself is the title and that flag is false.
                    return new DiagnosticTestMonitor((int)test, detail ?? GUIStrings.Instructions, ConditionLocations.AntennaTestInstructions, NotPersistent, detail == null);
                default:
                    throw new NotImplementedException(test.ToString());
            }
        }

        /// <summary>
        /// Replaces mCurrentMonitor with the new row before adding it to the list. Code that must
        /// finish an earlier row after more rows are added has to keep its own reference, as
        /// mOverallTestMonitor and repairMonitor do. Instruction rows pass autoStart false so they
        /// are never started.
        /// </summary>
        void SetupDiagnosticMonitor(DiagnosticTests test, string detail = null, bool autoStart = true)
        {
            mCurrentMonitor = TestMonitorFactory(test, detail);
            AddTestItem(mCurrentMonitor);
            if (autoStart)
                mCurrentMonitor.Start(true);
        }
        #endregion

        /// <summary>
        /// Passed to the extended antenna test view as its scan count per reader.
        /// </summary>
        const int AntennaScanCountPerReader = 4;

        readonly ILockerHAL mHal;
        readonly Action<object> mCallback;
        readonly IDeviceInfo mDeviceInfo;
        DiagnosticTestMonitor mCurrentMonitor;
        DiagnosticTestMonitor mOverallTestMonitor;
        ConditionCodes mTestResultCode; // map to the first failure found

        /// <summary>
        /// Detail text paired with mTestResultCode. It is set only together with the first failure
        /// and is shown on the overall monitor at the end.
        /// </summary>
        string mFailureCodeDetails;

        /// <summary>
        /// Keeps only the first failure after StartTest resets the code to Success. For example, if
        /// antenna 1 reads no tags, FailNoTractBuddyToAntennaDefined with "1" is kept, and a later
        /// FailDiagTagMissing on antenna 2 is ignored.
        /// </summary>
        void UpdateTestFailureCode(ConditionCodes failure, string details =  null)
        {
            if (mTestResultCode == ConditionCodes.Success)
            {
                mTestResultCode = failure;
                mFailureCodeDetails = details;
            }
        }

        /// <summary>
        /// The view shows one of these two lists at a time through mMenuOptionsCollection.
        /// ToggleRfidScanTimeEdit swaps between them.
        /// </summary>
        List<IMenuButtonProvider> mStandardMenuOptions;
        List<IMenuButtonProvider> mAntennaScanTimeEditMenu;

        string START_TEST_BUTTON_TEXT = "▶";
        string CLEAR_DIAGNOSTICS_CARD_BUTTON_TEXT = "💳X";
        string EXTENDED_TEST_BUTTON_TEXT = "⚙▶";
        string EDIT_SCAN_TIME_BUTTON_TEXT = "🕑✏";

        string EXIT_EDIT_SCAN_TIME_BUTTON_TEXT = "🕑✏X";
        string INCREASE_SCAN_TIME_BUTTON_TEXT = "🕑+";
        string DECREASE_SCAN_TIME_BUTTON_TEXT = "🕑-";
        string SAVE_SCAN_TIME_BUTTON_TEXT = "🕑🖫";

        /// <summary>
        /// EPC values read during a scan while no diagnostic tag is defined and that the tag
        /// database does not know. StartTest clears the list, and a value is added only once.
        /// </summary>
        readonly List<string> mDiagnosticTagCandidates = new List<string>();

        /// <summary>
        /// Both the saved and the working scan time start from the device parameter, in
        /// milliseconds. The working value changes only through the edit buttons, and the saved
        /// value changes only after a successful database write.
        /// </summary>
        public AntennaTestVM(IDeviceInfo info, ILockerHAL hal, Action<object> callback) : base(ToolControlSystem.LocalizedEnums.EnumStrings.LogActions_RfidAntennaTest, info)
        {
            mHal = hal;
            mCallback = callback;
            mDeviceInfo = info;
            mInitialRfidReadSettings = mDeviceInfo.DeviceParameters.RfidReadTimeMilliSecs;
            mCurrentRfidReadSettings = mInitialRfidReadSettings;
            mStandardMenuOptions = new List<IMenuButtonProvider>()
            {
                new MainMenuItem(START_TEST_BUTTON_TEXT, ConstructTestCommand(()=> StartTest(), ConditionLocations.Diagnostics)),
                new MainMenuItem(CLEAR_DIAGNOSTICS_CARD_BUTTON_TEXT, ConstructTestCommand(()=>ClearRfidDiagnosticsTagPromptUser(), ConditionLocations.RfidClearDiagTag)),
                new MainMenuItem(EXTENDED_TEST_BUTTON_TEXT, ConstructTestCommand(()=>OpenExtendedAntennaTest(), ConditionLocations.AntennaTestScan)),
                new MainMenuItem(EDIT_SCAN_TIME_BUTTON_TEXT, ConstructTestCommand(()=>ToggleRfidScanTimeEdit(), ConditionLocations.ChangeRfidScanTime))
            };
            // The save command watches CurrentRfidReadSettings and ProcessActive and passes them
            // to the predicate in that order. It is enabled only while no test is running and the
            // working value differs from the saved one.
            var raiseRead = mDeviceInfo.CommandFactory.Create(x => SaveRfidScanTimeSetting(), this, x => x.CurrentRfidReadSettings, x => x.ProcessActive, (x, y) => !y && x != mInitialRfidReadSettings, ConditionLocations.SaveRfidReadTime, HandlerType.DisplayOverlay_Background);
            mAntennaScanTimeEditMenu = new List<IMenuButtonProvider>()
            {
                new MainMenuItem(EXIT_EDIT_SCAN_TIME_BUTTON_TEXT, ConstructTestCommand(()=> ToggleRfidScanTimeEdit(), ConditionLocations.ChangeRfidScanTime)),
                new MainMenuItem(INCREASE_SCAN_TIME_BUTTON_TEXT, ConstructTestCommand(()=>IncreaseRfidScanTime(), ConditionLocations.IncreaseRfidScanTime)),
                new MainMenuItem(DECREASE_SCAN_TIME_BUTTON_TEXT, ConstructTestCommand(()=>DecreaseRfidScanTime(), ConditionLocations.DecreaseRfidScanTime)),
                new MainMenuItem(SAVE_SCAN_TIME_BUTTON_TEXT, raiseRead)
            };
            // The view opens on the standard menu, and the constructor raises no change
            // notification.
            mMenuOptionsCollection = mStandardMenuOptions;
        }

        /// <summary>
        /// The extended test overlay opens once the relay command reports back, whatever its
        /// result. If there is no power controller, it opens at once.
        /// </summary>
        void OpenExtendedAntennaTest()
        {
            OpenPowerRelay(x => OpenExtendedTestOverlay(), () => OpenExtendedTestOverlay());
        }

        int mInitialRfidReadSettings;
        int mCurrentRfidReadSettings;
        /// <summary>
        /// The setter raises a change notification so the save command re-checks whether it is
        /// enabled. For that reason, Increase and Decrease go through the property, not the field.
        /// </summary>
        public int CurrentRfidReadSettings { get { return mCurrentRfidReadSettings; } set { mCurrentRfidReadSettings = value; OnPropertyChanged(nameof(CurrentRfidReadSettings)); } }

        bool mIsEditingRfidScanTime;
        /// <summary>
        /// Leaving edit mode keeps any unsaved working value. CancelCommandExecute later spots the
        /// difference and asks whether to save.
        /// </summary>
        void ToggleRfidScanTimeEdit()
        {
            mIsEditingRfidScanTime = !mIsEditingRfidScanTime;
            mMenuOptionsCollection = mIsEditingRfidScanTime ? mAntennaScanTimeEditMenu : mStandardMenuOptions;
            OnPropertyChanged(nameof(MenuOptionsCollection));
            ClearTestItems();
            if (mIsEditingRfidScanTime)
                ShowRfidScanEditText();
            else
                DisplayInstructions();
        }

        /// <summary>
        /// Rebuilds the edit-mode list each time, so the status rows always show the latest values.
        /// </summary>
        void ShowRfidScanEditText(string extraMessage = null)
        {
            ClearTestItems();
            SetupDiagnosticMonitor(DiagnosticTests.ReaderScanEditMode, null, true);
            void AddMonitor(string text)
            {
                SetupDiagnosticMonitor(DiagnosticTests.Instructions, text, false);
            }
            AddMonitor($"{EXIT_EDIT_SCAN_TIME_BUTTON_TEXT} : {GUIStrings.Exit}.");
            // These limits are only shown as text here. IncreaseRfidScanTime and
            // DecreaseRfidScanTime enforce the same 6 to 20 seconds in milliseconds, and the
            // default of 8 is only displayed.
            const int minimum = 6;
            const int maximum = 20;
            const int defaultScanTime = 8;
            AddMonitor($"{GUIStrings.DeviceDefault} {defaultScanTime} sec.  {GUIStrings.Valid}: {minimum} - {maximum} sec.");
            // Integer division drops the remainder, so 8500 ms shows as 8 sec.
            AddMonitor($"{GUIStrings.SavedValue} {mInitialRfidReadSettings / 1000} sec.");
            AddMonitor($"{GUIStrings.Current} {GUIStrings.ScanTime} : {mCurrentRfidReadSettings / 1000} sec.  {INCREASE_SCAN_TIME_BUTTON_TEXT}/{DECREASE_SCAN_TIME_BUTTON_TEXT} : {GUIStrings.Change}.");
            // At this point mCurrentMonitor is the working-scan-time row just added, so the extra
            // message is appended to that row.
            if (!string.IsNullOrEmpty(extraMessage))
                mCurrentMonitor.UpdateDetails($"** {extraMessage} **");
            if (mInitialRfidReadSettings != mCurrentRfidReadSettings)
                AddMonitor($"{GUIStrings.UnsavedChangesWarning}. {SAVE_SCAN_TIME_BUTTON_TEXT} : {GUIStrings.Save} {GUIStrings.Current} {GUIStrings.ScanTime}.");
        }

        /// <summary>
        /// Steps up by one second unless the value has already reached 20000 ms. In that case it
        /// only shows OutOfRange. For example, 8000 becomes 9000 and shows "9 sec".
        /// </summary>
        void IncreaseRfidScanTime()
        {
            const int increment = 1000;
            const int max = 20000;
            if(mCurrentRfidReadSettings >= max)
            {
                ShowRfidScanEditText(GUIStrings.OutOfRange);
                return;
            }
            CurrentRfidReadSettings += increment;
            ShowRfidScanEditText($"{GUIStrings.Increase} {mCurrentRfidReadSettings / 1000} sec");
        }

        /// <summary>
        /// Steps down by one second unless the value is already at or below 6000 ms. For example,
        /// 7000 becomes 6000, and another press then shows OutOfRange.
        /// </summary>
        void DecreaseRfidScanTime()
        {
            const int decrement = 1000;
            const int min = 6000;
            if (mCurrentRfidReadSettings <= min)
            {
                ShowRfidScanEditText(GUIStrings.OutOfRange);
                return;
            }
            CurrentRfidReadSettings -= decrement;
            ShowRfidScanEditText($"{GUIStrings.Decrease} : {mCurrentRfidReadSettings / 1000} sec");
        }

        /// <summary>
        /// Takes the old and new seconds before the saved value is overwritten, so the event log
        /// records the change. For example, 8000 to 10000 is logged as 8 to 10. If the database
        /// write throws, the saved value, the event log and the reader all stay unchanged.
        /// </summary>
        void SaveRfidScanTimeSetting()
        {
            int oldTime = mInitialRfidReadSettings / 1000;
            int newTime = mCurrentRfidReadSettings / 1000;
            using (var conn = Database.DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                conn.Open();
                var db = new Database.Update.DeviceParametersDb(conn);
                Common.Log.Write($"Saving {nameof(mDeviceInfo.DeviceParameters.RfidReadTimeMilliSecs)} of {mCurrentRfidReadSettings} to database");
                db.UpdateSingleParameter(ParameterNamesDevice.RfidReadTimeMilliSecs, default(string), default(DateTime?), mCurrentRfidReadSettings);
                mInitialRfidReadSettings = mCurrentRfidReadSettings;
            }
            mDeviceInfo.SaveEventLogToDatabase(ToolControlSystem.EventLog.DbChange.ParameterLogBuilder.RFIDReadTimeChanged(mDeviceInfo.EventInfo, oldTime, newTime));
            // Applies the new scan time to the live reader so the next scans use it without a
            // restart.
            mHal.TagReaderInterface.MilliSecsToScan = mCurrentRfidReadSettings;
            ShowRfidScanEditText($"{GUIStrings.SavedValue} : {mCurrentRfidReadSettings / 1000} sec");
        }

        /// <summary>
        /// Asks the user for confirmation. The dialog passes the yes or no answer to
        /// OnClearRfidDiagnosticsTagPromptUser.
        /// </summary>
        void ClearRfidDiagnosticsTagPromptUser()
        {
            new DialogOverlayVM($"{GUIStrings.Clear}: {GUIStrings.Diagnostics} {GUIStrings.Tag}?", mDeviceInfo, OnClearRfidDiagnosticsTagPromptUser).Launch();
        }

        /// <summary>
        /// The work runs in the background error handler. A "no" answer is only logged. If anything
        /// throws, the failure handler marks the current row FailNoLongerBoundedToDevice. It uses
        /// ?. because no row may exist yet.
        /// </summary>
        void OnClearRfidDiagnosticsTagPromptUser(bool response)
        {
            ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(
                ConditionLocations.EmptyLog,
                Info,
                () =>
                {
                    Common.Log.Write($"User response: {response}");
                    if (response)
                    {
                        ClearTestItems();
                        SetupDiagnosticMonitor(DiagnosticTests.ClearDiagnosticTag);
                        // Passes null as the tag to select.
                        DiagnosticTagSelectMenuVM.SelectTag(null, mDeviceInfo);
                        mCurrentMonitor.Finish(ConditionCodes.Success);
                    }
                },
                () =>
                {
                    mCurrentMonitor?.Finish(ConditionCodes.FailNoLongerBoundedToDevice);
                });
        }

        public override void Activate()
        {
            // Switches the device to Diagnostics operating mode before the instructions are shown.
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>().Publish(GuiShared.DeviceOperatingModes.Diagnostics);
            DisplayInstructions();
        }

        protected override void OnFinished()
        {
            // Publishes Diagnostics mode again before the base finish, then tells the owner
            // through the callback, which receives null.
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>().Publish(GuiShared.DeviceOperatingModes.Diagnostics);
            base.OnFinished();
            mCallback?.Invoke(null);
        }

        /// <summary>
        /// Closing with an unsaved scan time asks whether to save. Otherwise the view closes
        /// directly.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            if(mInitialRfidReadSettings != mCurrentRfidReadSettings)
                new GuiShared.ViewModels.DialogUnsavedChangesVM(Info, OnCancelResponse).Launch();
            else
                base.CancelCommandExecute();
        }

        /// <summary>
        /// A null answer keeps the view open. True saves in the background and then closes, and
        /// false closes without saving. In the save branch, an exception from
        /// SaveRfidScanTimeSetting skips the close, so the view stays open.
        /// </summary>
        void OnCancelResponse(bool? toSave)
        {
            if(!toSave.HasValue)
                Log.Write("User canceled close");
            else if(toSave.Value)
            {
                Log.Write("User selected save value");
                ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.SaveRfidReadTime,
                    Info,
                    () =>
                    {
                        SaveRfidScanTimeSetting();
                        base.CancelCommandExecute();
                    });
            }
            else
            {
                Log.Write("User selected discard value");
                base.CancelCommandExecute();
            }
        }

        /// <summary>
        /// Adds the heading row, since null detail makes the Instructions title, and then one tip
        /// per standard button.
        /// </summary>
        void DisplayInstructions()
        {
            void AddTip(string text)
            {
                SetupDiagnosticMonitor(DiagnosticTests.Instructions, text, false);
            }
            ClearTestItems();
            AddTip(null);
            AddTip($"{START_TEST_BUTTON_TEXT} : {GUIStrings.RfidReader} {GUIStrings.Test}");
            AddTip($"{CLEAR_DIAGNOSTICS_CARD_BUTTON_TEXT} : {GUIStrings.Clear} {GUIStrings.Diagnostics} {GUIStrings.Tag}");
            AddTip($"{EDIT_SCAN_TIME_BUTTON_TEXT} : {GUIStrings.RfidReader} {GUIStrings.ScanTime}");
        }

        /// <summary>
        /// Resets the first-failure state and the candidate list so results from an earlier run
        /// cannot carry over. The sentinel row becomes the overall result row, and setting
        /// ProcessActive disables the save command until FinishTest.
        /// </summary>
        void StartTest(bool isRefresh = false)
        {
            mTestResultCode = ConditionCodes.Success;
            mFailureCodeDetails = null;
            ClearTestItems();
            mDiagnosticTagCandidates.Clear();
            SetupDiagnosticMonitor(DiagnosticTests.StartTestSentinel);
            mCurrentMonitor.ReplaceDetails($"{GUIStrings.ScanTime}: {mCurrentRfidReadSettings/1000} sec.");
            mOverallTestMonitor = mCurrentMonitor;
            ProcessActive = true;
            // If the relay opens, the scan starts from OnOpenPowerRelayResponse. Without a power
            // controller, it starts straight away through the second callback.
            OpenPowerRelay(OnOpenPowerRelayResponse, ScanTagsAndAnalyzeWrapped);
        }


        /// <summary>
        /// Sends a relay-state command with false and hands continueCallback to that command. A
        /// missing controller fails only this row and is not recorded through
        /// UpdateTestFailureCode, so it does not fail the whole test on its own.
        /// </summary>
        void OpenPowerRelay(Action<CommandResults> continueCallback, Action missingHardwareCallback)
        {
            SetupDiagnosticMonitor(DiagnosticTests.OpenPowerRelay);
            if (mHal.SystemPowerControllerInterface == null)
            {
                mCurrentMonitor.Finish(ConditionCodes.FailOpenRelayNotDefined);
                missingHardwareCallback?.Invoke();
                return;
            }
            mHal.SystemPowerControllerInterface.SendCommandToDevice(new SetRelayStateCommand(false, continueCallback));
        }

        void OnOpenPowerRelayResponse(CommandResults result)
        {
            // A relay failure is shown on this row only, and the scan goes ahead either way.
            mCurrentMonitor.Finish(result == CommandResults.Success ? ConditionCodes.Success : ConditionCodes.FailOpenSystemPowerRelay);
            ScanTagsAndAnalyzeWrapped();
        }

        void ScanTagsAndAnalyzeWrapped()
        {
            ToolControlGUI.ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DevStartingPoint, mDeviceInfo, ScanTagsAndAnalyze);
        }

        /// <summary>
        /// A missing reader fails one row and returns, but the finally block still closes the
        /// relay. Ordinary exceptions fail the current row with FailComm and let later steps run.
        /// ThingMagic.ReaderException is rethrown from the inner blocks to the outer catch, which
        /// launches the reader repair.
        /// </summary>
        void ScanTagsAndAnalyze()
        {
            try
            {
                if (mHal.TagReaderInterface == null)
                {
                    SetupDiagnosticMonitor(DiagnosticTests.RfidReaderWholeScan);
                    mCurrentMonitor.Finish(ConditionCodes.FailOpenRelayNotDefined);
                    UpdateTestFailureCode(ConditionCodes.FailOpenRelayNotDefined);
                    return;
                }
                // Stays null if reading or parsing the configuration throws. The restore step then
                // throws on it and is reported as FailComm.
                RfidConfigSettings configSettings = null;
                try
                {
                    configSettings = ThingMagicReaderSettingsSerializer.DeserializeFromString(mHal.TagReaderInterface.GetConfigurationString());
                    // Every antenna target except AutoTargetAll is scanned in turn, in enum order,
                    // using the one configuration object read above.
                    var antennaValues = Enum.GetValues(typeof(RfidAntennaTargetSettings)).Cast<RfidAntennaTargetSettings>().Where(at => at != RfidAntennaTargetSettings.AutoTargetAll);
                    foreach(RfidAntennaTargetSettings antennaTarget in antennaValues)
                    {
                        ConfigureReaderAndScanForTargetAntenna(antennaTarget, configSettings);
                    }
                }
                catch (ThingMagic.ReaderException)
                { throw; } //pass on up to tagreader handler
                catch (Exception e)
                {
                    Log.Write(e);
                    UpdateTestFailureCode(ConditionCodes.FailComm);
                    mCurrentMonitor.Finish(ConditionCodes.FailComm, e.Message);
                }
                try
                {
                    SetupDiagnosticMonitor(DiagnosticTests.ReaderSettingsRestore);
                    RestoreReaderAntennaTargetSetting(configSettings);
                    mCurrentMonitor.Finish(ConditionCodes.Success);
                }
                catch (ThingMagic.ReaderException)
                { throw; } //pass on up to tagreader handler
                catch (Exception e)
                {
                    Log.Write(e);
                    UpdateTestFailureCode(ConditionCodes.FailComm);
                    mCurrentMonitor.Finish(ConditionCodes.FailComm, e.Message);
                }
            }
            catch (ThingMagic.ReaderException e) //in the background, reset and wait
            {
                Log.Write(e);
                // mCurrentMonitor here is the row of whichever step was running when the reader
                // failed.
                mCurrentMonitor.Finish(ConditionCodes.FailOpenSystemPowerRelay, e.Message);
                UpdateTestFailureCode(ConditionCodes.FailOpenSystemPowerRelay, GUIStrings.Retry);
                SetupDiagnosticMonitor(DiagnosticTests.TagInterfaceRepair);
                // The relay-closing step in finally replaces mCurrentMonitor before the repair
                // finishes, so the repair row is captured here.
                var repairMonitor = mCurrentMonitor;
                new TagInterfaceRepair(mDeviceInfo, mHal, x => OnTagInterfaceRepairResult(x, repairMonitor)).Launch();
            }
            finally
            {
                // Runs on every path, including the early return and the repair path. It closes
                // the relay, and without a power controller it goes straight on to the diagnostic
                // tag check.
                ClosePowerRelay(OnClosePowerRelayResponse, CheckForDefineDiagnosticsTag);
            }
        }

        void OnTagInterfaceRepairResult(bool repairSucceeded, DiagnosticTestMonitor monitor)
        {
            monitor?.Finish(repairSucceeded ? ConditionCodes.Success : ConditionCodes.FailOpenSystemPowerRelay);
        }

        /// <summary>
        /// Sets the reader to one antenna, shows a progress overlay for the scan time and reads
        /// tags for that many milliseconds. Zero tags records FailNoTractBuddyToAntennaDefined, but
        /// the row's own result depends on the diagnostic tag check below.
        /// </summary>
        void ConfigureReaderAndScanForTargetAntenna(RfidAntennaTargetSettings antennaTarget, RfidConfigSettings settings)
        {
            const int MillisecondsPerSecond = 1000;
            // The port number shown and recorded is the integer value of the enum member.
            string antennaNumber = ((int)antennaTarget).ToString();
            SetupDiagnosticMonitor(DiagnosticTests.AntennaCheck, antennaNumber);
            settings.AntennaTargetSetting = antennaTarget;
            mHal.TagReaderInterface.SetConfiguration(ThingMagicReaderSettingsSerializer.SerializeToString(settings));

            new ProgressBarOverlayVM($"{GUIStrings.Scanning}: {GUIStrings.Port} {(int)antennaTarget} ({mCurrentRfidReadSettings / MillisecondsPerSecond} sec)", null, Info, mCurrentRfidReadSettings).Launch();
            var set = mHal.TagReaderInterface.ReadTags(mCurrentRfidReadSettings);
            mCurrentMonitor.UpdateDetails($"{GUIStrings.TagCount}: {set.ReadTagInfoList.Count}");
            if (set.ReadTagInfoList.Count == 0)
            {
                UpdateTestFailureCode(ConditionCodes.FailNoTractBuddyToAntennaDefined, antennaNumber);
            }
            // With no diagnostic tag defined, every antenna row fails. Each tag read that is
            // unknown to the tag database becomes a candidate for the user to choose later.
            if (mDeviceInfo.DeviceParameters.RfidDiagnosticTag == null)
            {
                string message = $"{GUIStrings.Diagnostics} {GUIStrings.Tag} {GUIStrings.NotDefined}";
                mCurrentMonitor.UpdateDetails(message);
                mCurrentMonitor.Finish(ConditionCodes.FailDiagnosticTagNotDefined, message);
                UpdateTestFailureCode(ConditionCodes.FailDiagnosticTagNotDefined, message);
                using (var conn = Database.DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                {
                    conn.Open();
                    var tagDb = new Database.Update.TagDb(conn);
                    foreach (var readTag in set.ReadTagInfoList)
                    {
                        if (tagDb.GetByTag(readTag.EpcTag) == null && !mDiagnosticTagCandidates.Contains(readTag.EpcTag))
                        {
                            mDiagnosticTagCandidates.Add(readTag.EpcTag);
                        }
                    }
                }
            }
            else
            {
                // The row passes only if the configured diagnostic tag's EPC was read on this
                // antenna.
                if (set.ReadTagInfoList.Any(t => t.EpcTag == mDeviceInfo.DeviceParameters.RfidDiagnosticTag))
                {
                    mCurrentMonitor.Finish(ConditionCodes.Success);
                }
                else
                {
                    UpdateTestFailureCode(ConditionCodes.FailDiagTagMissing, antennaNumber);
                    mCurrentMonitor.Finish(ConditionCodes.FailDiagTagMissing);
                }
            }
        }

        /// <summary>
        /// Changes the shared settings object, then writes it to the reader so normal scans read
        /// from all antennas again.
        /// </summary>
        void RestoreReaderAntennaTargetSetting(RfidConfigSettings settings)
        {
            settings.AntennaTargetSetting = RfidAntennaTargetSettings.AutoTargetAll;
            mHal.TagReaderInterface.SetConfiguration(ThingMagicReaderSettingsSerializer.SerializeToString(settings));
        }

        /// <summary>
        /// Same pattern as OpenPowerRelay but sends true. The extended test passes null for both
        /// callbacks, so nothing follows there.
        /// </summary>
        void ClosePowerRelay(Action<CommandResults> continueCallback, Action hardwareMissingCallback)
        {
            SetupDiagnosticMonitor(DiagnosticTests.ClosePowerRelay);
            if (mHal.SystemPowerControllerInterface == null)
            {
                mCurrentMonitor.Finish(ConditionCodes.FailOpenRelayNotDefined);
                hardwareMissingCallback?.Invoke();
                return;
            }
            mHal.SystemPowerControllerInterface.SendCommandToDevice(new SetRelayStateCommand(true, continueCallback));
        }

        /// <summary>
        /// A failure to close is shown on the row only and is not recorded through
        /// UpdateTestFailureCode, and the test still finishes.
        /// </summary>
        void OnClosePowerRelayResponse(CommandResults result)
        {
            mCurrentMonitor.Finish(result == CommandResults.Success ? ConditionCodes.Success : ConditionCodes.FailOpenSystemPowerRelay);
            CheckForDefineDiagnosticsTag();
        }

        /// <summary>
        /// Offers the tag selection menu only when no diagnostic tag is defined and at least one
        /// unknown tag was read. The menu calls FinishTest when done.
        /// </summary>
        void CheckForDefineDiagnosticsTag()
        {
            if (mDeviceInfo.DeviceParameters.RfidDiagnosticTag == null && mDiagnosticTagCandidates.Count > 0)
            {
                new DiagnosticTagSelectMenuVM(mDiagnosticTagCandidates, mDeviceInfo, FinishTest).Launch();
            }
            else
            {
                FinishTest();
            }
        }

        /// <summary>
        /// Success means no failure was recorded since StartTest. The result is written to the
        /// event log and to the overall row. Clearing ProcessActive lets the save command be used
        /// again.
        /// </summary>
        void FinishTest()
        {
            Successful = mTestResultCode == ConditionCodes.Success;
            mDeviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.AntennaDiagnostics(mDeviceInfo.EventInfo, Successful ? GUIStrings.Success : GUIStrings.Failed));
            if(mFailureCodeDetails != null)
                mOverallTestMonitor?.UpdateDetails(mFailureCodeDetails);
            mOverallTestMonitor?.Finish(mTestResultCode, mFailureCodeDetails);
            ProcessActive = false;
        }

        void OpenExtendedTestOverlay()
        {
            // Passes the reader, the scan count per reader and the scan time in whole seconds.
            // Closing the overlay closes the relay.
            new ToolControlGUI.Shared.StandardOverlayVM(mDeviceInfo, GUIStrings.RfAntennaExtendedTest, 
                new ToolControlDevice.Hardware.RfidReaders.TagReaderTestVM(mDeviceInfo, mHal.TagReaderInterface, "default", null, AntennaScanCountPerReader, mCurrentRfidReadSettings / 1000, 15), true, HelpMenuKey.Undefined, false, 0, true, x => OnExtendedTestClosed()).Launch();
        }

        void OnExtendedTestClosed()
        {
            // Both callbacks are null, so closing the relay here does not lead to the diagnostic
            // tag check or FinishTest.
            ClosePowerRelay(null, null);
        }

        /// <summary>
        /// Saves and then closes on the calling thread. If the save throws, the close is skipped.
        /// </summary>
        void SaveScanTimeAndCancel()
        {
            SaveRfidScanTimeSetting();
            base.CancelCommandExecute();
        }
    }
}
