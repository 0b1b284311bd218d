/*
 * Drives an overlay where the user picks a work location or, when allowed, enters a work order by
 * scan or keyboard. Activation subscribes to scan events. A scan is dropped while keyboard entry
 * is open; otherwise it is checked, offered to the subclass through HandleScanEvent, and then
 * either taken as a work order or reported as an error. The keyboard path pauses the inactivity
 * timer, then either resets the timer when no work order comes back or finishes. Both paths end in
 * Finish, which a shared lock and flag let complete once and which unsubscribes from scans.
 */
using System;
using System.Windows.Input;
using Common;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Common.EventAggregator.Events;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Locations.WorkLocations
{
    public abstract class AbstractWorkLocationSelectorVM : AbstractStandardDeviceOverlayVM, IGenericButtonSelector, IStandardDeviceOverlay, IStandardDeviceOverlay<object>
    {
        /// <summary>
        /// Guards the finish and keyboard-entry flags and all scan handling, so a scan and a
        /// keyboard result cannot both act at once.
        /// </summary>
        protected readonly object mLockObject = new object();

        private readonly bool mSpeakUserPrompt;
        protected readonly WorkOrderUiOptions mWorkOrderUiType;

        private bool mActivated;
        protected readonly Action<string> mWorkOrderCallback;
        protected bool mWorkOrderEntryEnabled;
        /// <summary>
        /// True from opening keyboard work order entry until its result arrives; scans are ignored
        /// meanwhile.
        /// </summary>
        protected bool mKeyboardEntryActive;

        /// <summary>
        /// Set once by Finish; later calls return early, so OnFinished and the callback run at most
        /// once.
        /// </summary>
        private bool mFinishReported;
        private string mUserInstructions;
        private string mErrorDisplayMessage;
        
        private string mOverrideChoicesText;

        /// <summary>
        /// Sizes the button grid from the GUI type and builds the three commands, each tied to its
        /// own condition location; Select is always enabled, while Up and Home stay disabled unless
        /// a subclass overrides their CanExecute methods.
        /// </summary>
        protected AbstractWorkLocationSelectorVM(IDisplayManagerInfo info, string promptText, bool speakUserPrompt, bool workOrderEntryEnabled, Action<string> workOrderCallback, WorkOrderUiOptions workOrderUiType, ConditionLocations upCommandLocation, ConditionLocations homeCommandLocation, ConditionLocations selectCommandLocation, int inactivityTimeoutSecs) : base(string.Empty, info, HelpMenuKey.WorkLocation, false, inactivityTimeoutSecs)
        {
            PromptText = promptText;
            mSpeakUserPrompt = speakUserPrompt;
            mWorkOrderUiType = workOrderUiType;
            mWorkOrderEntryEnabled = workOrderEntryEnabled;
            mWorkOrderCallback = workOrderCallback;
            var (rows, cols) = GenericButtonSelectorHelpers.GetGenericSelectorButtonsNumRowsAndColumns(info.GuiType);
            NumButtonRows = rows;
            NumButtonCols = cols;

            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, selectCommandLocation, HandlerType.DisplayOverlay, false) { CanExecuteDelegate = x => true, ExecuteDelegate = x => SelectCommandExecute(x) };
            UpCommand = new AdvancedCommand(info.ErrorHandlerFactory, upCommandLocation, HandlerType.DisplayOverlay, true) { CanExecuteDelegate = x => UpCommandCanExecute(), ExecuteDelegate = x => UpCommandExecute() };
            HomeCommand = new AdvancedCommand(info.ErrorHandlerFactory, homeCommandLocation, HandlerType.DisplayOverlay, true) { CanExecuteDelegate = x => HomeCommandCanExecute(), ExecuteDelegate = x => HomeCommandExecute() };
        }

        public override void Activate()
        {
            // Repeated activation is ignored, so the prompt is not replayed and the scan handler
            // is not subscribed twice.
            if (!mActivated)
            {
                mActivated = true;
                if (mSpeakUserPrompt)
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.EnterScrapLocationPrompt, PromptText, SoundInfo.PlayOptions.Once));
                // Published before subscribing, so any clearing of earlier scan data happens
                // before this overlay starts receiving scans.
                Info.EventManager.GetEvent<UserScanClearDataEvent>().Publish(null);
                // The handler runs on the publishing thread, which is why OnScanEvent takes the
                // lock itself.
                Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnScanEvent, ThreadOption.PublisherThread, true);

                base.Activate();
            }
        }

        protected void Finish(Action callback)
        {
            // C# locks are re-entrant, so callers already holding mLockObject on this thread can
            // call Finish without deadlocking.
            lock (mLockObject)
            {
                if (mFinishReported)
                    return;
                mFinishReported = true;
            }
            // Unsubscribing comes before the callback, so no further scan reaches this overlay
            // once the result is handed over.
            OnFinished();
            callback?.Invoke();
        }

        protected override void OnFinished()
        {
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnScanEvent);
            base.OnFinished();
        }

        public string PromptText { get; }
        public ObservableCollectionRange<IScreenObject> Choices { get; } = new ObservableCollectionRange<IScreenObject>();
        public int NumButtonRows { get; }
        public int NumButtonCols { get; }

        public override string UserInstructions
        {
            get => mUserInstructions;
            protected set
            {
                // Notifies only on a real change, unlike ErrorDisplayMessage and
                // OverrideChoicesText, which notify on every set, even when the same value is set
                // twice.
                if(mUserInstructions != value)
                {
                    mUserInstructions = value;
                    OnPropertyChanged();
                }
            }
        }
        public string ErrorDisplayMessage
        {
            get => mErrorDisplayMessage;
            set { mErrorDisplayMessage = value; OnPropertyChanged(); }
        }
        public string OverrideChoicesText
        {
            get => mOverrideChoicesText;
            set { mOverrideChoicesText = value; OnPropertyChanged(); }
        }

        public ICommand SelectCommand { get; }
        protected virtual void SelectCommandExecute(object obj) { }

        public ICommand UpCommand { get; }
        protected virtual bool UpCommandCanExecute() => false;
        protected virtual void UpCommandExecute() { }

        public ICommand HomeCommand { get; }

        protected virtual bool HomeCommandCanExecute() => false;

        protected virtual void HomeCommandExecute() { }


        protected override ICommand KeyboardCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
        {
            return new AdvancedCommand(Info.ErrorHandlerFactory, defaultLocation, HandlerType.DisplayOverlay, defaultWriteToFile)
            {
                CanExecuteDelegate = x => KeyboardCommandCanExecute(),
                ExecuteDelegate = x => defaultExecute()
            };
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so when work order entry is disabled the switch in
        /// DisplayKeyboardLaunchButton is never reached and cannot throw here.
        /// </summary>
        protected override bool KeyboardCommandCanExecute() => mWorkOrderEntryEnabled && DisplayKeyboardLaunchButton(mWorkOrderUiType);


        protected override void KeyboardCommandExecute()
        {
            lock (mLockObject)
            {
                // The timer is paused before the timeout check; if the overlay already finished by
                // inactivity timeout, no keyboard entry is started.
                PauseInactivityTimer();
                if (FinishType == OverlayFinishTypes.OverlayInactivityTimeout)
                    return;
                mKeyboardEntryActive = true;
                WorkOrderEntryHandler.GatherWorkOrder(Info, mWorkOrderUiType, OnKeyboardWorkOrderEntryResult);
            }
        }

        private void OnKeyboardWorkOrderEntryResult(string workOrder)
        {
            lock (mLockObject)
            {
                mKeyboardEntryActive = false;
                // A null result means no work order was entered; the inactivity timer is reset and
                // the overlay stays open for scans or another try.
                if (workOrder == null)
                {
                    ResetInactivityTimerCommand.Execute(null);
                    return;
                }

                Finish(() => mWorkOrderCallback?.Invoke(workOrder));
            }
        }

        /// <summary>
        /// Example: ScanProgressBar gives false, both touch screen options give true, and any other
        /// value throws NotImplementedException carrying the option name.
        /// </summary>
        public static bool DisplayKeyboardLaunchButton(WorkOrderUiOptions uiOption)
        {
            switch (uiOption)
            {
                case WorkOrderUiOptions.ScanProgressBar:
                    return false;
                case WorkOrderUiOptions.TouchScreen10Key:
                case WorkOrderUiOptions.TouchScreenFull:
                    return true;
                default:
                    throw new NotImplementedException(uiOption.ToString());
            }
        }

        /// <summary>
        /// Subclasses return true to claim a scan; the base work order handling is then skipped.
        /// </summary>
        protected virtual bool HandleScanEvent(UserScanData scan) { return false; }

        private void OnScanEvent(UserScanData scan)
        {
            string result;

            lock (mLockObject)
            {
                if (mKeyboardEntryActive)
                    return;
                Log.Write($"User input: {scan.ScanValue} from {scan.ScanSource}");
                // Scans failing this check are dropped silently, before the subclass or work order
                // handling sees them.
                if (!WorkOrderValidator.IsValidWorkOrderScan(scan, Info, false))
                    return;

                if (HandleScanEvent(scan))
                    return;

                if (mWorkOrderEntryEnabled)
                {
                    // On success the validator's out value, not the raw scan, goes to the
                    // callback; on failure only the error text is shown and the overlay stays
                    // open.
                    var error = WorkOrderEntryHandler.WorkOrderEntryValidator(scan.ScanValue, Info, mWorkOrderUiType, out result);
                    if (error == null)
                        Finish(() => mWorkOrderCallback?.Invoke(result));
                    else
                        ErrorDisplayMessage = error.TypeAndValueOnlyString();
                }
                else
                {
                    // With work order entry off, a scan the subclass did not claim is both
                    // displayed as an error and announced by sound.
                    ErrorDisplayMessage = GUIStrings.InvalidScanForWorkLocation;
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.InvalidScanForWorkLocationError, GUIStrings.InvalidScanForWorkLocation, SoundInfo.PlayOptions.Once));
                }
            }
        }

        ICommand IStandardDeviceOverlay<object>.FinishCommand => FinishCommand;
        ICommand IStandardDeviceOverlay<object>.CancelCommand => CancelCommand;
        ICommand IStandardDeviceOverlay<object>.HelpCommand => HelpCommand;
        ICommand IStandardDeviceOverlay<object>.QrCommand => QrCommand;
        ICommand IStandardDeviceOverlay<object>.DiagnosticsCommand => DiagnosticsCommand;
        ICommand IStandardDeviceOverlay<object>.SettingsCommand => SettingsCommand;
        ICommand IStandardDeviceOverlay<object>.AdvanceCommand => AdvanceCommand;
        ICommand IStandardDeviceOverlay<object>.KeyboardCommand => KeyboardCommand;
    }
}
