/*
 * Shows an end-of-session summary overlay that announces each block with a positive total by sound
 * when activated. It also offers a one-shot receipt print, up to two optional labelled buttons and
 * an optional scan handler. The constructor wires three AdvancedCommands to private can-execute
 * and execute methods. The receipt command finishes the overlay directly, while the optional
 * buttons and an accepted scan lead to a user cancel. Activate subscribes to processed scans only
 * when a scan callback was given, and OnFinished unsubscribes under the same condition, so the
 * subscription lasts only between those two calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared.Devices
{
    public class SessionSummaryOverlayVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Data for one summary line: a title, a total, optional per-category counts that stay null
        /// when not given, and the sound range and text format used to announce the total.
        /// </summary>
        public class SummaryBlockInfo
        {
            private string mSoundCustomFormat;

            public SummaryBlockInfo(string title, SoundFiles soundOne, SoundFiles soundMore, int totalCount, int? durableCount = null, int? consumableCount = null, int? personalCount = null, string soundCustomFormat = null)
            {
                Title = title;
                SoundOne = soundOne;
                SoundMore = soundMore;
                TotalCount = totalCount;
                DurableCount = durableCount;
                ConsumableCount = consumableCount;
                PersonalCount = personalCount;
                SoundCustomFormat = soundCustomFormat;
            }

            public string Title { get; }
            public int TotalCount { get; }
            public int? DurableCount { get; }
            public int? ConsumableCount { get; }
            public int? PersonalCount { get; }
            public SoundFiles SoundOne { get; }
            public SoundFiles SoundMore { get; }
            public string SoundCustomFormat
            {
                get
                {
                    // With no custom format, the title followed by a {0} placeholder is used,
                    // which PlaySummaryDetail fills with the total; e.g. a title "Returned" gives
                    // "Returned {0}", announced as "Returned 3".
                    return mSoundCustomFormat ??
                           Title + " {0}";
                }
                set { mSoundCustomFormat = value; }
            }
        }

        /// <summary>
        /// The base gets an empty title and a finish handler that ignores its argument and calls
        /// callback only if one was given. blocks is copied into SummaryBlocks with AddRange, so it
        /// must not be null, and later changes to the caller's list do not reach the overlay.
        /// </summary>
        public SessionSummaryOverlayVM(List<SummaryBlockInfo> blocks, IDisplayManagerInfo info, int statusChangeCount = 0, int maintenanceChangeCount = 0, int timeoutSeconds = 5, Action callback = null,
            // print receipt
            Action printReceiptCallback = null,
            // optional command
            string optionalLeftCommandLabel = null, Func<bool> optionalLeftCommandCallback = null, string optionalRightCommandLabel = null, Func<bool> optionalRightCommandCallback = null,
            // scan
            Func<UserScanData, bool> scanCallback = null, string customText = null, Brush customTextBackground = null
        )
            : base(string.Empty, info,
                HelpMenuKey.Undefined, false, timeoutSeconds,
                false, x => callback?.Invoke())
        {
            mPrintReceiptCallback = printReceiptCallback;

            SummaryBlocks.AddRange(blocks);
            mScanCallback = scanCallback;

            // The custom text area is shown only for non-empty text; CustomTextBackground may stay
            // null.
            ShowCustomText = !string.IsNullOrEmpty(customText);
            CustomText = customText;
            CustomTextBackground = customTextBackground;

            StatusChangeCount = statusChangeCount;
            MaintenanceChangeCount = maintenanceChangeCount;
            PrintReceiptCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SVSC_SummaryOverlayVM_Print_Receipt, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = o => PrintReceiptCommandCanExecute(),
                ExecuteDelegate = o => PrintReceiptCommandExecute()
            };

            // optional buttons
            OptionalLeftCommandLabel = optionalLeftCommandLabel;
            // A missing callback becomes one that returns true, so pressing a labelled button
            // without a callback simply closes the overlay as a user cancel.
            mOptionalLeftCommandCallback = optionalLeftCommandCallback ?? (() => true);
            OptionalLeftCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SVSC_SummaryOverlayVM_Optional_Left, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = o => OptionalLeftCommandCanExecute(),
                ExecuteDelegate = o => OptionalLeftCommandExecute()
            };

            OptionalRightCommandLabel = optionalRightCommandLabel;
            mOptionalRightCommandCallback = optionalRightCommandCallback ?? (() => true);
            OptionalRightCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SVSC_SummaryOverlayVM_Optional_Right, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = o => OptionalRightCommandCanExecute(),
                ExecuteDelegate = o => OptionalRightCommandExecute()
            };
        }

        private readonly Action mPrintReceiptCallback;
        /// <summary>
        /// Set on the first print so the receipt command can run at most once per overlay.
        /// </summary>
        private bool mReceiptPrinted;
        public bool ShowCustomText { get; }
        public Brush CustomTextBackground { get; }
        public string CustomText { get; }
        public override bool AllowClickThrough { get; } = true;

        public List<SummaryBlockInfo> SummaryBlocks { get; } = new List<SummaryBlockInfo>();

        public int StatusChangeCount { get; }
        public int MaintenanceChangeCount { get; }

        /// <summary>
        /// Enabled only while a print callback exists and no receipt has been printed yet.
        /// </summary>
        private bool PrintReceiptCommandCanExecute()
        {
            return mPrintReceiptCallback != null && !mReceiptPrinted;
        }

        /// <summary>
        /// The flag is set before the callback runs, so the command reports itself disabled from
        /// then on. OnFinished is called directly, so FinishType is not set to UserCancel here as
        /// it is in CancelCommandExecute.
        /// </summary>
        private void PrintReceiptCommandExecute()
        {
            mReceiptPrinted = true;
            mPrintReceiptCallback?.Invoke();
            OnFinished();
        }


        public ICommand PrintReceiptCommand { get; }

        public ICommand OptionalLeftCommand { get; }

        public string OptionalLeftCommandLabel { get; }

        private readonly Func<bool> mOptionalLeftCommandCallback;

        private bool OptionalLeftCommandCanExecute()
        {
            // Enabled only when a label was given; the callback is not consulted until the button
            // is pressed.
            return OptionalLeftCommandLabel != null;
        }

        private void OptionalLeftCommandExecute()
        {
            // A false result keeps the overlay open; true closes it as a user cancel.
            if (mOptionalLeftCommandCallback())
                CancelCommandExecute();
        }

        public ICommand OptionalRightCommand { get; }

        public string OptionalRightCommandLabel { get; }

        private readonly Func<bool> mOptionalRightCommandCallback;

        private bool OptionalRightCommandCanExecute()
        {
            return OptionalRightCommandLabel != null;
        }

        private void OptionalRightCommandExecute()
        {
            // Same rule as the left button: only a true result from the callback closes the
            // overlay.
            if (mOptionalRightCommandCallback.Invoke())
                CancelCommandExecute();
        }

        private Func<UserScanData, bool> mScanCallback;
        /// <summary>
        /// Together with mScanFinished, this lock lets at most one scan be accepted, since scans
        /// are delivered on a background thread.
        /// </summary>
        private readonly object mScanLock = new object();
        private bool mScanFinished;

        public override void Activate()
        {
            if (mScanCallback != null)
                Info.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnProcessedScan, ThreadOption.BackgroundThread, true);

            // One sound request is published per block with a positive total, in list order;
            // blocks with a zero or negative total stay silent, which also keeps num at 1 or more
            // in PlaySummaryDetail.
            SummaryBlocks.ForEach(sb =>
            {
                if (sb.TotalCount > 0)
                {
                    PlaySummaryDetail(sb.SoundCustomFormat,
                    sb.TotalCount,
                    sb.SoundOne, sb.SoundMore);
                }
            });

            base.Activate();
        }

        protected override void OnFinished()
        {
            // Mirrors the condition in Activate, so an overlay without a scan callback never
            // touches the scan event.
            if (mScanCallback != null)
                Info.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedScan);

            base.OnFinished();
        }

        private void OnProcessedScan(UserScanData scan)
        {
            // Scans after an accepted one are ignored, and a callback returning false leaves the
            // overlay open for the next scan. The flag is set before CancelCommand runs, still
            // inside the lock, so a scan waiting on the lock sees it and returns.
            lock (mScanLock)
                if (!mScanFinished)
                    if (mScanCallback?.Invoke(scan) == true)
                    {
                        mScanFinished = true;
                        CancelCommand.Execute(null);
                    }
        }

        /// <summary>
        /// Records the close as a user cancel before finishing; OnFinished then drops the scan
        /// subscription if one was made.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            Log.Write(@"User input");
            FinishType = OverlayFinishTypes.UserCancel;
            OnFinished();
        }

        /// <summary>
        /// The text sent with the sound is soundFormat filled with num; e.g. "Returned {0}" and 3
        /// give "Returned 3".
        /// </summary>
        private void PlaySummaryDetail(string soundFormat, int num, SoundFiles soundOne, SoundFiles soundMore)
        {
            // SoundOne + (num - 1) selects a numbered sound for small counts, but never above
            // soundMore; e.g. soundOne=10, soundMore=14, num=3 gives 12, num=9 gives 17 so 14 is
            // used. This only holds if the enum keeps the count sounds in order.
            SoundFiles sound = (SoundFiles)Math.Min((int)soundOne + (num - 1), (int)soundMore);

            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(sound, string.Format(soundFormat, num), SoundInfo.PlayOptions.Once));
        }
    }
}
