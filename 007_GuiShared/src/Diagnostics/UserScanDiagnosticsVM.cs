/*
 * Shows a diagnostics overlay that logs each incoming user scan as a text line and also reports
 * the device's badge-scan exclusion list. While the overlay is open, the device is switched into
 * Diagnostics operating mode and scans arrive through an event subscription on a background
 * thread. When the overlay finishes, the subscription is removed, Normal mode is restored and the
 * caller's callback runs.
 */
using Common;
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using System.Windows.Input;

namespace GuiShared.Diagnostics
{
    public class UserScanDiagnosticsVM : ViewModels.AbstractStandardDeviceOverlayBaseVM
    {
        #region private members

        private readonly Action<object> mCallback;
        private string mTestInfo;
        private string mResults = string.Empty;
        #endregion


        #region constructors

        public UserScanDiagnosticsVM(IDisplayManagerBase info, Action<object> callback) :
            base($"{GUIStrings.Diagnostics}: {GUIStrings.UserScanInputs}", info)
        {
            mCallback = callback;
            TestInfo = Info.IdAndTimeStamp();
            // The command replaces Results outright rather than appending, so "clearing" drops
            // every logged scan line and leaves only the exclusion line; executing it right away
            // seeds the display with that line.
            ClearResultsCommand = info.CommandFactory.Create(x => Results = LocalAdmin(),
                ConditionLocations.UserScanDiagnosticsVM_new_RelayCommand,  HandlerType.DisplayOverlay_Background, true);

            ClearResultsCommand.Execute(null);
            // Diagnostics mode set here is paired with the Normal mode published in OnFinished;
            // changing one without the other leaves the device in the wrong mode.
            Info.EventManager.GetEvent<Events.ChangeDeviceOperatingModeEvent>().
                Publish(DeviceOperatingModes.Diagnostics);
            Info.EventManager.GetEvent<Events.UserScanReceivedEvent>().
                Subscribe(OnUserScanReceivedEvent, Common.EventAggregator.Events.ThreadOption.BackgroundThread, true);
        }
        #endregion


        #region overrides
        protected override void OnFinished()
        {
            // Unsubscribing first means no scan is appended after teardown begins; the callback is
            // invoked last, always with null.
            Info.EventManager.GetEvent<Events.UserScanReceivedEvent>().Unsubscribe(OnUserScanReceivedEvent);
            Info.EventManager.GetEvent<Events.ChangeDeviceOperatingModeEvent>().
                Publish(DeviceOperatingModes.Normal);
            base.OnFinished();
            mCallback?.Invoke(null);
        }
        #endregion


        #region public properties
        public ICommand ClearResultsCommand { get; }

        public string Results
        {
            get => mResults;

            set
            {
                mResults = value;
                OnPropertyChanged("Results");
            }
        }

        public string TestInfo
        {
            get => mTestInfo;

            private set
            {
                mTestInfo = value;
                OnPropertyChanged("TestInfo");
            }
        }

        public bool DisplayTestInfo => true;
        #endregion


        #region event handling
        private void OnUserScanReceivedEvent(UserScanData scan)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.UserScanDiagnosticsVM_OnUserScanEvent, Info,
                () =>
                    {
                        // Each scan adds one newline-terminated line built from value, source and
                        // source id, which is also written to the log, and the timestamp is
                        // refreshed.
                        string res = $"{scan.ScanValue} {GUIStrings.From} {scan.ScanSource} ({scan.SourceId})\n";
                        Results += res;
                        Log.Write(res);
                        TestInfo = Info.IdAndTimeStamp();
                    });
        }

        private string LocalAdmin()
        {
            try
            {
                if (Info is IDeviceInfoBase d)
                {
                    // A non-empty list is joined with ", ", e.g. A and B give "A, B"; a missing
                    // DeviceConfig gives "ERROR"; otherwise the empty symbol is shown, which
                    // includes a present config whose Options is null.
                    string exclusions = d.DeviceConfig?.Options?.ExcludedFromEmployeeBadgeScan?.Count > 0 ?
                        String.Join(", ", d.DeviceConfig?.Options?.ExcludedFromEmployeeBadgeScan) :
                        d.DeviceConfig is null ? "ERROR" : EventLog.EMPTY_SYMBOL;
                    return $"ExcludedFromEmployeeBadgeScan = {exclusions}\n";
                }
                else
                {
                    // A display manager that is not an IDeviceInfoBase has no config, so the
                    // results start empty.
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return "ERROR";
            }
        }
        #endregion
    }
}
