/*
 * Runs a diagnostics screen that checks the portal's badge scanners and lets the user record which
 * connected reader is the secondary one. Construction switches the device into diagnostics mode,
 * subscribes to user scans on a background thread and logs the start; OnFinished undoes those
 * three steps and then invokes the callback with null. Activate and the cancel buttons show a
 * summary made of a hardware check item, whose result picks the menu, followed by a listener item
 * that echoes each scan. The start button arms mTerminalBadgeScannerIdProcessEnabled, so the next
 * scan is handled as the identifying scan, which stores the other connected reader id as the
 * secondary id when it differs. Each time mMenuOptionsCollection is replaced, a
 * MenuOptionsCollection change notification follows so the view rebinds its buttons.
 */
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Update;
using GuiShared;
using GuiShared.BadgeScanners;
using GuiShared.Diagnostics;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Portal.Diagnostics
{
    public class PortalBadgeReaderSetupVM : AbstractDiagnosticsVM
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly Action<object> mCallback;

        /// <summary>
        /// Monitor created by the latest AddNewTestHeader call, its only assignment, so writes to
        /// it right after a header always land on that header; GetBadgeReaderInfo and the scan
        /// handler depend on this.
        /// </summary>
        private DiagnosticTestMonitor mCurrentMonitor;

        /// <summary>
        /// Scan echo item; it is set to null while identification runs, so scans then go to the
        /// Received header instead of being echoed.
        /// </summary>
        private DiagnosticTestMonitor mBadgeListener;

        /// <summary>
        /// Armed by the start button, cleared by the summary view and by the first scan handled
        /// afterwards, so each press of start processes exactly one scan.
        /// </summary>
        private bool mTerminalBadgeScannerIdProcessEnabled;

        /// <summary>
        /// Set when the hardware check reports Success; it switches scan labels from Unconfigured
        /// to Computer or Door and is not cleared anywhere in this class.
        /// </summary>
        private bool mBadgeScannersAreIdentified;

        // Buttons
        private readonly List<IMenuButtonProvider> mEmptyListMenu; // Empty collection to dodge IList interface   
        /// <summary>
        /// Shown when the hardware check allows setup: a single start button.
        /// </summary>
        private readonly List<IMenuButtonProvider> mStartProcessMenu;
        /// <summary>
        /// Shown while waiting for the identifying scan, so the only choice is returning to the
        /// summary.
        /// </summary>
        private readonly List<IMenuButtonProvider> mCancelProcessMenu;
        /// <summary>
        /// Shown after a failed identification attempt: return to the summary or start another
        /// attempt.
        /// </summary>
        private readonly List<IMenuButtonProvider> mCancelOrRestartMenu;
        private const string CANCEL_BUTTON_TEXT = "X";
        private readonly string START_SETUP_BUTTON_TEXT = "▶";

        /// <summary>
        /// The subtitle is the location name, cut to 50 characters plus "..." when longer, then the
        /// serial number in parentheses; a 60-character name shows its first 50 characters, the
        /// ellipsis and " (serial)".
        /// </summary>
        public PortalBadgeReaderSetupVM(IDeviceInfo info, Action<object> callback)
            : base(GUIStrings.Diagnostics + ": " + GUIStrings.BadgeScanner,
              info,
              (info.DeviceLocation.Name.Length > 50
              ? info.DeviceLocation.Name.Substring(0, 50) + "..."
              : info.DeviceLocation.Name)
              + " (" + info.Device.SerialNumber + ")",
              false)
        {
            mDeviceInfo = info;
            mCallback = callback;

            // Buttons
            mEmptyListMenu = new List<IMenuButtonProvider>();

            mStartProcessMenu = new List<IMenuButtonProvider>()
            {
                new MainMenuItem(START_SETUP_BUTTON_TEXT,
                    () =>
                    {
                        StartBadgeScannerIdProcess();
                    },
                    ConditionLocations.StartBadgeScannerIdProcess,
                    mDeviceInfo)
            };

            mCancelProcessMenu = new List<IMenuButtonProvider>()
            {
                new MainMenuItem(CANCEL_BUTTON_TEXT,
                    () =>
                    {
                        ShowSummaryAndInstructions();
                    },
                    ConditionLocations.CancelBadgeScannerIdProcess,
                    mDeviceInfo)
            };

            mCancelOrRestartMenu = new List<IMenuButtonProvider>()
            {
                new MainMenuItem(CANCEL_BUTTON_TEXT,
                    () =>
                    {
                        ShowSummaryAndInstructions();
                    },
                    ConditionLocations.CancelBadgeScannerIdProcess,
                    mDeviceInfo),
                new MainMenuItem(START_SETUP_BUTTON_TEXT,
                    () =>
                    {
                        StartBadgeScannerIdProcess();
                    },
                    ConditionLocations.StartBadgeScannerIdProcess,
                    mDeviceInfo)
            };

            // Starts with no buttons; Activate then runs the hardware check, which picks the real
            // menu.
            mMenuOptionsCollection = mEmptyListMenu;

            // DiagnosticsModeNotification.
            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostics);

            // Subscribe for Scan Event
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceivedEvent, ThreadOption.BackgroundThread, true);

            // Log the diagnostics started event
            mDeviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DiagnosticsModeStarted(Info.EventInfo, "Badge Reader Setup"));
        }

        public override void Activate()
        {
            ShowSummaryAndInstructions();
        }

        /// <summary>
        /// Undoes the constructor: logs the end, unsubscribes so scans stop reaching this view
        /// model, restores normal mode, and only after base cleanup invokes the callback.
        /// </summary>
        protected override void OnFinished()
        {
            // Log the diagnostics ended event
            mDeviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DiagnosticsModeEnded(Info.EventInfo, "Badge Reader Setup"));

            // Unsubscribe for Scan Event
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceivedEvent);

            // Operational Notification.
            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);

            base.OnFinished();
            mCallback?.Invoke(null);
        }

        /// <summary>
        /// Resets to the summary view; used by Activate and by both cancel buttons. The test list
        /// is cleared before the check and listener items are added again, so repeated cancels do
        /// not pile up items.
        /// </summary>
        private void ShowSummaryAndInstructions()
        {
            UpdateTestInfo();

            mBadgeListener = null;
            mTerminalBadgeScannerIdProcessEnabled = false;
            ClearTestItems();
            GetBadgeReaderInfo();
            ListenForBadgeScans();
        }

        /// <summary>
        /// Drops the listener and replaces the list with one prompt header carrying the cancel
        /// hint, so the next scan goes down the handler's identification branch.
        /// </summary>
        private void StartBadgeScannerIdProcess()
        {
            UpdateTestInfo();

            mBadgeListener = null;
            mTerminalBadgeScannerIdProcessEnabled = true;
            mMenuOptionsCollection = mCancelProcessMenu;
            OnPropertyChanged(nameof(MenuOptionsCollection));
            ClearTestItems();
            AddNewTestHeader(GUIStrings.ScanBadgeAtComputer, CANCEL_BUTTON_TEXT + ": " + GUIStrings.Cancel);
        }

        /// <summary>
        /// Runs the setup-required check into a new monitor and maps its condition:
        /// HardwareNotAvailable and MissingBadgeReadersOnDualReader add a header saying the process
        /// cannot complete, SetupRequired and Success show the start button, and any other
        /// condition adds only the check item. The check item is added last, so it appears below
        /// the header.
        /// </summary>
        private void GetBadgeReaderInfo()
        {
            var monitor = new DiagnosticTestMonitor(
                0,
                GUIStrings.CheckingFor + ": " + GUIStrings.BadgeScanner,
                ConditionLocations.DiagnosticsForBadgeScannerSetup);

            PortalHardware.CheckForBadgeReaderSetupRequired(mDeviceInfo, monitor);

            if (monitor.Result.Condition == ConditionCodes.HardwareNotAvailable)
            {
                AddNewTestHeader($"{GUIStrings.BadgeScanner}: {GUIStrings.NotAvailable}");
                mCurrentMonitor.UpdateDetails(GUIStrings.CannotCompleteProcess);
            }
            else if (monitor.Result.Condition == ConditionCodes.MissingBadgeReadersOnDualReader)
            {
                AddNewTestHeader(GUIStrings.DualBadgeScannersRequired);
                mCurrentMonitor.UpdateDetails(GUIStrings.CannotCompleteProcess);
            }
            else if (monitor.Result.Condition == ConditionCodes.SetupRequired
                || monitor.Result.Condition == ConditionCodes.Success)
            {
                // Only these two conditions replace the menu; the other outcomes leave the current
                // menu in place.
                mMenuOptionsCollection = mStartProcessMenu;
                OnPropertyChanged(nameof(MenuOptionsCollection));
                if (monitor.Result.Condition == ConditionCodes.SetupRequired)
                {
                    AddNewTestHeader(
                        START_SETUP_BUTTON_TEXT + ": "
                        + GUIStrings.PressToStartSetup + ": "
                        + GUIStrings.BadgeScanner);
                }
                else
                {
                    // With Success the readers are already identified, so the hint goes onto the
                    // check item itself and the start button serves to swap the two reader
                    // positions.
                    monitor.UpdateDetails(START_SETUP_BUTTON_TEXT + ": " + GUIStrings.ChangeDualBadgeScannerPositions);
                    mBadgeScannersAreIdentified = true;
                }
            }

            AddTestItem(monitor);
        }

        private void ListenForBadgeScans()
        {
            // Item numbered 1, added after the check item; the scan handler replaces its details
            // with each scan's description while it is not null.
            mBadgeListener = new DiagnosticTestMonitor(
                1,
                GUIStrings.ScanBadgeToCheck,
                ConditionLocations.BadgeDiagnosticsListen,
                false,
                true);

            AddTestItem(mBadgeListener);
        }

        // R3 355185 Scaffolding. Start.
        public static string UserScanDataToPortalSetupString(UserScanSources source, bool badgeReadersConfigured)
        {
            switch (source)
            {
                case UserScanSources.Keyboard:
                    return GUIStrings.Keyboard;
                case UserScanSources.Zebra:
                    return GUIStrings.BarCodeScanner;
                case UserScanSources.RfIdeasBadgeReader:
                    // R3 MKS 473
                    // Distinguish between the terminal badge scanner and the front door badge scanner
                    // Originally the terminal badge scanner was intended to be connected to the comtuer 
                    // so the source badge would be the front door. MKS 473 rearranged the devices to provide
                    // the same function but in the proper master/slave configuration. Don't change the nomenclature
                    // so that it doesn't cause problems with .NET triggers or other backend tools that depend on the
                    // badge reader id.
                    return $"{GUIStrings.BadgeScanner} ({(badgeReadersConfigured ? GUIStrings.Computer : GUIStrings.Unconfigured)})";
                case UserScanSources.BadgeReaderSecondary:
                    return $"{GUIStrings.BadgeScanner} ({(badgeReadersConfigured ? GUIStrings.Door : GUIStrings.Unconfigured)})";
                default:
                    throw new NotImplementedException(source.ToString());
            }
        }

        // R3 355185 Scaffolding. End.

        private void OnUserScanReceivedEvent(UserScanData scan)
        {
            // Runs the handler under ExceptionHelper with OnBadgeDiagReceivedFailed, on the
            // background thread chosen at subscription.
            ExceptionHelper.ExceptionDisplayHandler(
                ConditionLocations.OnBadgeDiagReceivedFailed,
                mDeviceInfo, () =>
                {
                    UpdateTestInfo();

                    // Reads as scan value, the localized From, the source label, then the source
                    // id in parentheses; a scan of 1234 on source id 7 from the primary reader
                    // after identification gives 1234, From, the badge scanner label with
                    // Computer, then (7).
                    var inputDevice = $"{scan.ScanValue} {GUIStrings.From} {UserScanDataToPortalSetupString(scan.ScanSource, mBadgeScannersAreIdentified)} ({scan.SourceId})";
                    if (mBadgeListener != null)
                    {
                        mBadgeListener.ReplaceDetails(inputDevice);
                    }

                    if (mTerminalBadgeScannerIdProcessEnabled)
                    {
                        // Disarmed first, so later scans are only echoed and the user must press
                        // start again to retry.
                        mTerminalBadgeScannerIdProcessEnabled = false;
                        AddNewTestHeader(GUIStrings.Received);
                        mCurrentMonitor.UpdateDetails(inputDevice);

                        var success = false;

                        // Only the two badge reader sources can identify a reader; any other
                        // source finishes the attempt as InvalidBarcode.
                        if (scan.ScanSource == UserScanSources.RfIdeasBadgeReader || scan.ScanSource == UserScanSources.BadgeReaderSecondary)
                        {
                            // The terminal and door badge scanners have unique Ids. Make sure the Id from the computer is
                            // expected by the software so that the scanner is correctly identified.
                            if (mDeviceInfo.LogInListenerManager.ListenerList.FirstOrDefault(i => i is RFIDeasBadgeScanner) is RFIDeasBadgeScanner rFIDeasBadgeScanner && rFIDeasBadgeScanner.ConnectedDeviceIds.Contains(scan.SourceId))
                            {
                                // When no other id is connected, the result is -1, which the
                                // test below catches as the single-reader case.
                                var secondarySensorDeviceId = rFIDeasBadgeScanner.ConnectedDeviceIds.Where(did => did != scan.SourceId).DefaultIfEmpty(-1).FirstOrDefault();
                                
                                // Check if there is actually a valid secondarySensorDeviceId
                                // In skimmer mode "device is configured as a Master Reader and in Database Synchronization mode for Slave Card Removal Skimming",
                                // and that the LCDs on the two RFID sensors for Real Scan and Skim Scan say “STANDBY” once the Full AIT software is initialized
                                // the secondarySensorDeviceId is not updated.
                                if (secondarySensorDeviceId != -1) 
                                {
                                    // Set on the scanner object even when the stored parameter
                                    // already matches.
                                    rFIDeasBadgeScanner.SecondaryScannerId = secondarySensorDeviceId;
                                    // Only a changed id touches the database and event log; an
                                    // unchanged one reports NoChange.
                                    if (mDeviceInfo.DeviceParameters.SecondaryBadgeReaderDeviceID != secondarySensorDeviceId)
                                    {
                                        mCurrentMonitor.UpdateDetails($"{GUIStrings.Update}: {GUIStrings.Database}");
                                        // Persists first, then logs with idWas read from
                                        // DeviceParameters before the in-memory value is
                                        // overwritten below; reversing those steps would log the
                                        // new id on both sides.
                                        using (DbConnection conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                                        {
                                            conn.Open();

                                            var dbDeviceParameters = new DeviceParametersDb(conn);
                                            Log.Write(
                                                string.Format("Saving {0} of {1} to database", ParameterNamesDevice.SecondaryBadgeReaderDeviceID, secondarySensorDeviceId));
                                            dbDeviceParameters.UpdateSingleParameter(
                                                ParameterNamesDevice.SecondaryBadgeReaderDeviceID,
                                                valueLong: secondarySensorDeviceId);
                                        }
                                        // Log secondary badge scanner Id change
                                        mDeviceInfo.SaveEventLogToDatabase(
                                            log: ToolControlSystem.EventLog.DbChange.ParameterLogBuilder.SecondaryBadgeScannerIdChanged(
                                                deviceInfo: mDeviceInfo.EventInfo,
                                                idWas: mDeviceInfo.DeviceParameters.SecondaryBadgeReaderDeviceID,
                                                idIs: secondarySensorDeviceId,
                                                eventTime: null));

                                        // Updated last, so the next comparison above sees the
                                        // value just saved.
                                        mDeviceInfo.DeviceParameters.SecondaryBadgeReaderDeviceID = secondarySensorDeviceId;
                                    }
                                    else
                                    {
                                        mCurrentMonitor.UpdateDetails(GUIStrings.NoChange);
                                    }

                                    mCurrentMonitor.Finish(ConditionCodes.Success);
                                    success = true;
                                }
                            }
                            else
                            {
                                // Here, and when no other id is connected, the monitor is not
                                // finished and the outcome below shows the retry menu.
                                mCurrentMonitor.UpdateDetails("badge scanner source id not expected by scan manager");
                            }
                        }
                        else
                        {
                            mCurrentMonitor.UpdateDetails($"{GUIStrings.Source}: {GUIStrings.Invalid}");
                            mCurrentMonitor.Finish(ConditionCodes.InvalidBarcode);
                        }

                        // Outcome of Scan.
                        if (success)
                        {
                            // Successful.
                            mMenuOptionsCollection = mEmptyListMenu;
                            // Success leaves nothing to press; Successful and ProcessActive report
                            // the completed run through the base class.
                            OnPropertyChanged(nameof(MenuOptionsCollection));

                            AddNewTestHeader(GUIStrings.Setup + ": " + GUIStrings.Complete);
                            mCurrentMonitor.Finish(ConditionCodes.Success);

                            Successful = true;
                            ProcessActive = false;
                        }
                        else
                        {
                            // Failure offers cancel or restart, and the retry header tells the
                            // user which button to press.
                            mMenuOptionsCollection = mCancelOrRestartMenu;
                            OnPropertyChanged(nameof(MenuOptionsCollection));
                            AddNewTestHeader(START_SETUP_BUTTON_TEXT + ": " + GUIStrings.Retry);
                        }
                    }
                },
                null);
        }

        /// <summary>
        /// Each header is a new monitor numbered 0 under DiagnosticsForBadgeScanner that becomes
        /// mCurrentMonitor; details are added only when non-null.
        /// </summary>
        private void AddNewTestHeader(string header, string details = null)
        {
            mCurrentMonitor = new DiagnosticTestMonitor(0, header, ConditionLocations.DiagnosticsForBadgeScanner);

            AddTestItem(mCurrentMonitor);

            if (details != null)
            {
                mCurrentMonitor.UpdateDetails(details);
            }
        }
    }
}
