using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Database;
using Common.EventAggregator;
using Common.EventAggregator.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlGUI.Shared;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Tools.DisplayClasses;
using System.ComponentModel;
using GuiShared;
using static GuiShared.Events;
using System.Windows.Data;
using GuiShared.ViewModels;
using ToolControlSystem.LocalizedText;
using Database.DisplayClasses;

namespace ToolControlGUI.Tools.Selectors
{
    /// <summary>
    /// View model for picking a single tool, either by tapping a grid row or by scanning its
    /// barcode. The caller's callback runs once with the chosen tool, or with null on cancel, and
    /// is then cleared.
    /// </summary>
    public class ToolSingleSelectVM : AbstractStandardDeviceOverlayVM, IToolGridDevice, IFilteredDataGridColumns
    {
        private readonly Action mDiagnosticsCallback;
        private readonly bool mDisableManualSelection;
        private readonly bool mRequireTagScanToSelectTaggedTool;

        private bool mShowingScanPrompt;
        private ToolDisplayWithOptionsVM mScanPromptVM;
        private Action<ToolDisplay> mCallback;
        /// <summary>
        /// Guards the callback, the prompt fields and selection handling. Scan events arrive on a
        /// background thread while commands run on the UI thread.
        /// </summary>
        private readonly object mScanLock = new object();

        private CollectionViewSource mFilteredViewSource;
        public ICollectionView FilteredView { get; private set; }

        private ToolDisplay mSelectedTool;
        public ToolDisplay SelectedTool
        {
            get { return mSelectedTool; }
            set
            {
                mSelectedTool = value;
                OnPropertyChanged("SelectedTool");
            }
        }
        public ICommand SelectToolAndFinishCommand { get; }
        private void SelectToolAndFinishCommandExecute(object parameter, bool wasScanned)
        {
            if (parameter is ToolDisplay selectedTool)
            {
                HandleSelectedTool(selectedTool, wasScanned);
            }
        }

        private void HandleSelectedTool(ToolDisplay selectedTool, bool tagWasScanned)
        {
            lock (mScanLock)
            {
                // A tool is accepted straight away when tag scans aren't required, when it has no
                // tag, or when the selection came from a scan. Any other path shows the bypass
                // prompt.
                if ((!mRequireTagScanToSelectTaggedTool || string.IsNullOrEmpty(selectedTool.ToolInfo.Tag)) || tagWasScanned)
                {
                    //If the user scanned a tag, make sure we wash away a needs confirm so the tool will get selected.
                    if (tagWasScanned)
                    {
                        // A scan confirms the tool, so an active needs-confirm status is cleared
                        // before the tool is handed back.
                        ToolStatusDisplay actualScanStatusDisplayOnTool = selectedTool.GetToolStatusDisplay(ToolStatuses.NeedsConfirm);
                        if (actualScanStatusDisplayOnTool != null)
                        {
                            actualScanStatusDisplayOnTool.Clear();
                        }
                    }
                    //Make sure the device is closed correctly before sending a result to the caller.
                    base.FinishCommandExecute();
                    //notify the caller
                    mCallback?.Invoke(selectedTool);
                    // The callback is cleared so that a later scan or cancel can't report a second
                    // result.
                    mCallback = null;
                    return;
                }

                //If we got here, the user tried to select a tagged tool without scanning - note that this method covers both manual selection from the grid, AND retroactive adjustment in the case of scanning the tag.
                List<ScreenObjectSelectorDisplay> buttonOptions = new List<ScreenObjectSelectorDisplay>
                {
                    new ScreenObjectSelectorDisplay(GUIStrings.BypassTagScan + "\n(" + GUIStrings.SetsNeedsConfirmStatus + ")",
                        delegate
                        {
                            // The bypass button runs later, from the prompt, so it takes the lock
                            // again itself.
                            lock (mScanLock)
                            {
                                //Put the tool "needs confirm"
                                selectedTool.ActivateStatus(ToolStatuses.NeedsConfirm, Info.CurrentEmployee);
                                //Make sure the device is closed correctly before sending a result to the caller.
                                base.FinishCommandExecute();
                                mCallback?.Invoke(selectedTool);
                                mCallback = null;
                            }
                        }, Info)
                };

                // The flag and view model let a later scan or grid finish hard-cancel this prompt
                // before handling the new selection.
                mShowingScanPrompt = true;
                mScanPromptVM = new ToolDisplayWithOptionsVM(GUIStrings.ToolsRequireTagScanForReturn, GUIStrings.ScanTag, Info, selectedTool, buttonOptions, 0, true, (finishType) =>
                {
                    // This runs however the prompt closes, including a hard cancel, so the prompt
                    // state is always reset.
                    lock (mScanLock)
                    {
                        mScanPromptVM = null;
                        mShowingScanPrompt = false;
                    }
                });
                mScanPromptVM.Launch();
            }
        }

        public ToolSingleSelectVM(string userInstructions, IDisplayManagerInfo info,
            IEnumerable<ToolDisplay> toolOptions, Action<ToolDisplay> callback, bool emphasizeLocationDisplay = false,
            IEnumerable<SortDescription> sortDescriptionsOverride = null, Action diagnosticsCallback = null,
            bool disableManualSelection = false, bool requireTagScanForTaggedTools = false, int inactivityTimeoutSeconds = 0) : base(userInstructions, info, HelpMenuKey.Undefined, false, inactivityTimeoutSeconds)
        {
            //Store off the callback & initalization parameters
            mCallback = callback;
            mDiagnosticsCallback = diagnosticsCallback;
            mDisableManualSelection = disableManualSelection;
            mRequireTagScanToSelectTaggedTool = requireTagScanForTaggedTools;

            //Set up the header text for the grid
            using (var dbCon = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                // The connection is only needed to build the header getter, which is kept after
                // the connection is disposed.
                dbCon.Open();
                ToolDisplayCache displayCache = new ToolDisplayCache(dbCon, Info.UserDefinedFieldCache);
                mPrimaryHeaderGetter = displayCache.PrimaryHeaderGetter;
            }

            EmphasizeLocationDisplay = emphasizeLocationDisplay;
            SelectToolAndFinishCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ToolRequiredOverlay, writeToLog: true)
            {
                CanExecuteDelegate = delegate (object x)
                {
                    //The user can't select a tool from the list if manual selection is turned off.
                    return !mDisableManualSelection;
                },
                ExecuteDelegate = delegate (object x)
                {
                    SelectToolAndFinishCommandExecute(x, false);
                }
            };

            // A null tool list becomes an empty list, so the grid simply shows nothing.
            List<ToolDisplay> toolOptionsList = toolOptions?.ToList() ?? new List<ToolDisplay>();

            // By default, rows are sorted by condition, then primary grid data, then description.
            // A caller's override replaces this order completely rather than adding to it.
            IEnumerable<SortDescription> sortDescriptions = sortDescriptionsOverride ??
            new List<SortDescription>
            {
                new SortDescription("ConditionSort", ListSortDirection.Ascending),
                new SortDescription("PrimaryGridData", ListSortDirection.Ascending),
                new SortDescription("ToolDescriptionString", ListSortDirection.Ascending)
            };

            //Launching on the UI thread with exceptions shared with the calling thread is required because the source
            //object is a UI Element object. 
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(delegate {
                mFilteredViewSource = new CollectionViewSource();
                //Set the default item source
                mFilteredViewSource.Source = toolOptionsList;
                FilteredView = mFilteredViewSource.View;

                foreach (SortDescription description in sortDescriptions)
                {
                    FilteredView.SortDescriptions.Add(description);
                }
            });
            // Scans are handled on a background thread. The subscription is removed in OnFinished.
            Info.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnProcessedScanEvent, ThreadOption.BackgroundThread, true);
        }

        private void OnProcessedScanEvent(UserScanData scan)
        {
            if (scan is BarCodeScanData<ToolDisplay> toolScan && toolScan.Item != null)
            {
                //The view source was created on the UI thread, so look up the scanned tool among the options there.
                // This runs before the lock is taken: a finish or cancel on the UI thread waits on
                // the lock, so the UI thread must not be waited on while it is held.
                ToolDisplay scannedTool = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread<ToolDisplay>(delegate
                {
                    // The source is always the List set in the constructor. Matching is by Id,
                    // so only tools offered in this list can be picked by scan.
                    if (mFilteredViewSource.Source is List<ToolDisplay> toolOptions)
                    {
                        return toolOptions.FirstOrDefault(t => t.Id == toolScan.Item.Id);
                    }
                    return null;
                });

                lock (mScanLock)
                {
                    if (scannedTool != null)
                    {
                        //If we were showing the confirm screen, close it down because the user scanned a different tool
                        if (mShowingScanPrompt)
                        {
                            // Any open bypass prompt is closed first, so the new scan replaces it
                            // instead of stacking a second prompt.
                            mScanPromptVM?.HardCancel(OverlayFinishTypes.HardCancel);
                        }

                        //Note: this method will handle whether the user can check this tool out and whether the tool is actually
                        //selected or it is shown a confirm selection screen.
                        HandleSelectedTool(scannedTool, true);
                    }
                    else
                    {
                        //If we didn't find it within the options, make a warning sound!
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.CannotSelectThatItem));
                    }
                }
            }
        }

        /// <summary>
        /// Closing this overlay also closes any open bypass prompt, so its button can't fire after
        /// a result has been sent.
        /// </summary>
        protected override void OnFinished()
        {
            //If we were showing the confirm screen, close it down because the user selected a tool from the grid
            if (mShowingScanPrompt)
            {
                mScanPromptVM?.HardCancel(OverlayFinishTypes.HardCancel);
            }
            Info.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedScanEvent);
            base.OnFinished();
        }

        protected override bool DiagnosticsCommandCanExecute() => mDiagnosticsCallback != null;
        protected override void DiagnosticsCommandExecute() { mDiagnosticsCallback?.Invoke(); }
        /// <summary>
        /// With manual selection disabled, only a scan can complete the selection.
        /// </summary>
        protected override bool FinishCommandCanExecute() => !mDisableManualSelection && SelectedTool != null;
        /// <summary>
        /// The grid selection goes through the same tag-scan check as a tap, treated as not
        /// scanned.
        /// </summary>
        protected override void FinishCommandExecute() => HandleSelectedTool(SelectedTool, false);

        protected override void CancelCommandExecute()
        {
            // Holding the lock keeps a cancel from racing a scan that is completing a selection.
            // Whichever runs first invokes the callback, and the other then finds it null.
            lock (mScanLock)
            {
                //Make sure the device is closed correctly before sending a result to the caller.
                base.CancelCommandExecute();
                //notify the caller that the user canceled
                mCallback?.Invoke(null);
                mCallback = null;
            }
        }

        private Func<string> mPrimaryHeaderGetter;
        public string PrimaryHeader => mPrimaryHeaderGetter.Invoke();
        public bool EmphasizeLocationDisplay { get; }

        public bool IsFilterVisible => false;
    }

    /// <summary>
    /// Overlay that shows a tool's ID card with a row of option buttons. Each button's original
    /// command runs after the overlay closes.
    /// </summary>
    public class ToolDisplayWithOptionsVM : AbstractStandardDeviceOverlayVM
    {
        private const int MAX_BUTTON_COLUMNS = 3;

        private readonly bool mSupportsCancel;

        public ToolIdCardVM ToolIdCard { get; }
        public string SecondaryInstructions { get; }
        public int NumColumns { get; protected set; }

        public List<ScreenObjectSelectorDisplay> Options { get; protected set; }

        protected ToolDisplayWithOptionsVM(string userInstructions, string secondaryInstructions, IDisplayManagerInfo info, ToolDisplay tool,
            int inactivityTimeoutSeconds = 0, bool allowCancel = true, Action<OverlayFinishTypes> closedCallback = null) : base(userInstructions, info, HelpMenuKey.Undefined, false, inactivityTimeoutSeconds, false, closedCallback)
        {
            mSupportsCancel = allowCancel;
            SecondaryInstructions = secondaryInstructions;
            ToolIdCard = new ToolIdCardVM(info);
            // On a device at the tool's current location, the card shows the tool's location info.
            // Everywhere else it shows the home location path.
            if (info.GuiType.IsDevice() && info.EventInfo.DeviceLocationId == tool.ToolInfo.DeviceLocationID)
            {
                ToolIdCard.ChangeSelection(tool, tool.LocationInfo);
            }
            else
            {
                ToolIdCard.ChangeSelection(tool, tool.HomeLocationPath);
            }
        }

        public ToolDisplayWithOptionsVM(string userInstructions, string secondaryInstructions, IDisplayManagerInfo info, ToolDisplay tool, List<ScreenObjectSelectorDisplay> buttonOptions,
            int inactivityTimeoutSeconds = 0, bool allowCancel = true, Action<OverlayFinishTypes> closedCallback = null) : this(userInstructions, secondaryInstructions, info, tool, inactivityTimeoutSeconds, allowCancel, closedCallback)
        {
            Options = WrapOptionsInCommand(buttonOptions);
            NumColumns = CalculateNumDisplayedButtonColumns();
        }

        protected override bool CancelCommandCanExecute() => mSupportsCancel;

        protected List<ScreenObjectSelectorDisplay> WrapOptionsInCommand(List<ScreenObjectSelectorDisplay> buttonOptions)
        {
            AdvancedCommand command = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ReturnToolOptionsOverlay, writeToLog: false)
            {
                CanExecuteDelegate = delegate (object x) { return true; },
                ExecuteDelegate = delegate (object x){ SelectionMade(x as ScreenObjectSelectorDisplay); }
            };
            // Each option is wrapped around the original, so SelectionMade can reach the original
            // through ScreenObject and run its own command.
            return buttonOptions.Select(c => new ScreenObjectSelectorDisplay(c, command, c.Background, c.IsVisible)).ToList();
        }

        /// <summary>
        /// Example: 2 buttons give 2 columns, while 5 buttons give 3 columns and wrap onto a second
        /// row.
        /// </summary>
        protected int CalculateNumDisplayedButtonColumns()
        {
            // If we have less than 4 buttons, we can go with whatever number of columns we have as buttons.
            // Otherwise, we need to display exactly 3 columns.
            if (Options.Count <= MAX_BUTTON_COLUMNS)
            {
                return Options.Count;
            }

            return MAX_BUTTON_COLUMNS;
        }

        private void SelectionMade(ScreenObjectSelectorDisplay selection)
        {
            Common.Log.Write("User Input: " + selection?.DisplayName);

            // The overlay is finished before the option's command runs. This lets the command send
            // a result or open another overlay after this one has closed.
            if (IsSelectionTriggerScreenClose(selection))
            {
                OnFinished();
            }

            ScreenObjectSelectorDisplay accessoryOption = selection.ScreenObject as ScreenObjectSelectorDisplay;
            accessoryOption.SelectCommand.Execute(accessoryOption);
        }

        protected virtual bool IsSelectionTriggerScreenClose(ScreenObjectSelectorDisplay selection)
        {
            return true;
        }
    }
}
