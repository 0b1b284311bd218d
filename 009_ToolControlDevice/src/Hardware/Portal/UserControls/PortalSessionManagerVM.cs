/*
 * Runs one RFID portal session for the current employee: scanned tool tags are sorted into tools
 * being taken out, which are issued on scan and held in NotSelectedCollection, and tools being
 * returned, which are returned on scan and held in SelectedCollection, while tools changed
 * elsewhere collect in a separate other-edits list. Activate sends the tags read at construction
 * through HandleScannedTags, and later rescans and the check-out final scan take the same path.
 * The user then commits a return (Finish) or a check-out, each starting a
 * ToolCribTransactionCommitProcess whose completion handler clears the commit flag before closing
 * the session and invoking the door callback. mIsCommitting and mInactivityTimedOut, set under
 * mCommitLock, block a second commit and decide whether an inactivity timeout cancels at once or
 * defers to the running commit. mSortingListActive is raised while this code moves tools itself,
 * so OnToolChangedCallback does not copy them into the other-edits list.
 */
using Common;
using Common.EventAggregator.Events;
using Database.DisplayClasses;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.RfidReaders;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.ToolCrib;
using ToolControlGUI.Printer;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using System.Windows.Input;

namespace ToolControlDevice.Hardware.Portal.UserControls
{
    /// <summary>
    /// Portal session view model built on the generic two-list tool selector, with an extra list
    /// for tools edited outside the scanned set.
    /// </summary>
    public class PortalSessionManagerVM : ToolSelectVM<ToolDisplay>
    {
        /// <summary>
        /// EPC tags from the read set passed to the constructor; they are processed on Activate,
        /// not in the constructor, and are an empty list when that read set or its tag list is
        /// null.
        /// </summary>
        private List<string> mInitialReadSetTags;
        /// <summary>
        /// Receives PortalImageTriggerEvents.Checkin each time a scan's progress overlay completes
        /// (see OnRescanWaitComplete).
        /// </summary>
        private Action<PortalImageTriggerEvents> mTakeImageCallback;
        private IMainHwInterface mHardwareInterface;
        private IPortalHAL mPortalHardware;
        /// <summary>
        /// Door callback: it receives true only after a successful check-out, and false on every
        /// other way the session ends.
        /// </summary>
        private Action<bool> mCallback;
        private PortalLogoutMonitor mAutoLogoutMonitor;
        /// <summary>
        /// True from the moment a commit starts until its completion handler runs; OnFinished
        /// refuses to close while it is set, and the commands' CanExecute checks use it to disable
        /// themselves.
        /// </summary>
        private bool mIsCommitting;
        private bool mCommitIsCheckOut;
        /// <summary>
        /// Set once by the inactivity timer and never cleared; after that no commit can start, and
        /// a failed commit closes the session instead of leaving it open for a retry.
        /// </summary>
        private bool mInactivityTimedOut;
        private CollectionViewSource mOtherEditsCollectionViewSource;
        /// <summary>
        /// While true, OnToolChangedCallback ignores change notifications, so tools this class is
        /// moving are not also added to the other-edits list.
        /// </summary>
        private bool mSortingListActive;
        /// <summary>
        /// Guards the check-and-set of mIsCommitting and mInactivityTimedOut, so a commit and a
        /// timeout cannot both claim the session.
        /// </summary>
        private object mCommitLock = new object();

        /// <summary>
        /// Passed to both commit processes.
        /// </summary>
        private List<IToolDisplay> mConfirmedTools = new List<IToolDisplay>();

        /// <summary>
        /// The base is given empty issue and return lists; they are filled only when Activate runs
        /// HandleScannedTags on the initial tags.
        /// </summary>
        public PortalSessionManagerVM(IDeviceInfo deviceInfo, IMainHwInterface hardwareInterface, RfidReadSet initialTagSet, Action<bool> callbackWithOpenFrontDoor, Action<PortalImageTriggerEvents> takeImageCallback) :
            base(deviceInfo, string.Empty, GUIStrings.PortalSessionIssueSectionLabel, GUIStrings.PortalSessionReturningSectionLabel, GUIStrings.Accept, new List<ToolDisplay>(), new List<ToolDisplay>(), null, null, true, false, GUIStrings.PortalSessionEmptySectionLabel, null, false)
        {
            DeviceInfo = deviceInfo;
            mHardwareInterface = hardwareInterface;
            mCallback = callbackWithOpenFrontDoor;
            mTakeImageCallback = takeImageCallback;
            // Null-conditional chain: a null read set or a null tag list leaves the session
            // starting with no tags instead of throwing.
            mInitialReadSetTags = initialTagSet?.ReadTagInfoList?.Select(ti => ti.EpcTag)?.ToList() ?? new List<string>();

            // OnToolChangedCallback is how tools edited outside this session's scans reach the
            // other-edits list.
            ToolListManager = new PortalTransactionToolListVM(deviceInfo, DeviceInfo.SessionEmployee, DeviceInfo.DeviceLocation.Id, OnToolChangedCallback);

            CheckOutCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.PortalSessionCommand_Execute, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = x => CheckOutCommandCanExecute(),
                ExecuteDelegate = x => CheckOutCommandExecute()
            };
            RescanCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.PortalSessionRescanCommand_Execute, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = x => RescanCommandCanExecute(),
                ExecuteDelegate = x => RescanCommandExecute()
            };
            DiscardChangesCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.PortalSessionTrashReasonCommandExecute, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => DiscardChangesCommandExecute(x as ToolDisplay)
            };
            // Allowed only while an employee is logged in; the execute delegate takes the selected
            // row directly.
            EditInstanceStatusCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.PortalSessionEditInstanceStatusCommandExecute, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = x => Info.IsEmployeeLoggedIn,
                ExecuteDelegate = EditInstanceStatusCommandExecute
            };
            // The collection and its view are built on the UI thread, so the WPF view is tied to
            // the dispatcher that the bound controls use.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                OtherEditsCollection = new ObservableCollectionRange<ToolDisplay>();
                // A dedicated CollectionViewSource gives this list its own view, separate from the
                // default view of the collection.
                mOtherEditsCollectionViewSource = new CollectionViewSource() { Source = OtherEditsCollection };
                OtherEditsCollectionView = mOtherEditsCollectionViewSource.View;
            });

            // Subscribes to the timeout here; OnFinished unsubscribes and disposes the monitor.
            mAutoLogoutMonitor = new PortalLogoutMonitor(DeviceInfo);
            mAutoLogoutMonitor.InactivityTimeoutEvent += OnInactivityTimeout;
            DeviceInfo.EventManager.GetEvent<SoundRequestEvent>()
                .Publish(new SoundInfo(SoundFiles.Silence, GUIStrings.PortalPostToolScanPrompt));
        }

        /// <summary>
        /// Sorts the initial tags before the base activation, so the lists already hold tools when
        /// the base code runs.
        /// </summary>
        public override void Activate()
        {
            HandleScannedTags(mInitialReadSetTags);
            base.Activate();
        }

        /// <summary>
        /// Runs when the auto-logout monitor reports inactivity; a second firing is logged and
        /// handled again rather than ignored.
        /// </summary>
        private void OnInactivityTimeout()
        {
            // The flag is set under the lock so a commit that checks it at the same time either
            // starts first or is refused.
            lock (mCommitLock)
            {
                if (mInactivityTimedOut)
                {
                    Log.Write(Log.Type.Warning, "Inactivity timer already fired, trying again.");
                }
                mInactivityTimedOut = true;
            }

            DeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.TimedOut));

            // With no commit running the session is cancelled at once, which also reports false to
            // the door callback.
            if (!mIsCommitting)
            {
                CancelCommandExecute();
                return;
            }

            // During a commit the open overlays are closed with the Continue finish type; the
            // commit's completion handler then closes the session, because mInactivityTimedOut is
            // now set.
            DeviceInfo.CloseAllOverlays(this.mCommitIsCheckOut ? OverlayFinishTypes.Continue : OverlayFinishTypes.Continue);
        }

        public IDeviceInfo DeviceInfo { get; }
        public AbstractToolDisplayListVM ToolListManager { get; }

        #region others checkout/return list

        public ObservableCollectionRange<ToolDisplay> OtherEditsCollection { get; set; }

        /// <summary>
        /// This has to be it's own Collection View so all ToolSelectionListVMs bound to the user control don't move each other's tools
        /// </summary>
        public ICollectionView OtherEditsCollectionView { get; protected set; }

        /// <summary>
        /// Starts true because the other-edits list starts empty.
        /// </summary>
        private bool mOtherEditsIsEmpty = true;

        public ICommand DiscardChangesCommand { get; }

        public ICommand EditInstanceStatusCommand { get; }
        /// <summary>
        /// Sends a tool from the other-edits list back to the tool list manager; the sorting flag
        /// stops the reload's change notification from adding it to the other-edits list again.
        /// </summary>
        private void DiscardChangesCommandExecute(ToolDisplay toolDisplay)
        {
            mSortingListActive = true;
            OtherEditsCollection.Remove(toolDisplay);

            ((PortalTransactionToolListVM)ToolListManager).ReloadTool(toolDisplay.Id);

            // The empty flag is recomputed after the removal, so removing the last entry hides the
            // section.
            OtherEditsIsEmpty = OtherEditsCollection.Count == 0;

            mSortingListActive = false;
        }

        /// <summary>
        /// A tool changed outside this session is added only if it is in none of the three lists,
        /// so each tool appears at most once.
        /// </summary>
        private void OnToolChangedCallback(ToolDisplay changedTool)
        {
            if (mSortingListActive || NotSelectedCollection.Any(ns => ns.Id == changedTool.Id) || SelectedCollection.Any(s => s.Id == changedTool.Id) || OtherEditsCollection.Any(oe => oe.Id == changedTool.Id))
            {
                return;
            }

            OtherEditsCollection.Add(changedTool);
            // The setter is called only on the empty-to-non-empty change, so later additions raise
            // no extra PropertyChanged.
            if (mOtherEditsIsEmpty == true)
            {
                OtherEditsIsEmpty = false;
            }
        }

        /// <summary>
        /// Any selection that is not a ToolDisplay, null included, does nothing.
        /// </summary>
        private void EditInstanceStatusCommandExecute(object selectedItem)
        {
            ToolDisplay toolDisplay = selectedItem as ToolDisplay;

            if (!(selectedItem is ToolDisplay))
            {
                return;
            }

            toolDisplay.LaunchQuickStatusSessionEditor(Info);
        }

        /// <summary>
        /// Unlike the two flags below, this setter raises PropertyChanged even when the value does
        /// not change.
        /// </summary>
        public bool OtherEditsIsEmpty
        {
            get { return mOtherEditsIsEmpty; }
            set
            {
                mOtherEditsIsEmpty = value;
                OnPropertyChanged("OtherEditsIsEmpty");
            }
        }

        #endregion

        /// <summary>
        /// Sorts newly scanned tags into tools to issue, tools to return and tools belonging to
        /// other employees, then hands the result to CompleteHandleScannedTags, directly or after a
        /// prompt. The sorting flag stays raised until that method finishes, so change
        /// notifications that arrive while the prompt is open are also ignored.
        /// </summary>
        private void HandleScannedTags(List<string> scannedTags)
        {
            mSortingListActive = true;
            // A working copy: tools that are matched from it are removed from it, and it later
            // replaces the other-edits list, so scanning a tool moves it out of that list.
            List<ToolDisplay> existingOtherEditsList = OtherEditsCollection.ToList();
            List<ToolDisplay> availableTools = SelectedCollection.ToList();
            availableTools.AddRange(NotSelectedCollection.ToList());
            List<ToolDisplay> toolsIssuedToEmployee = new List<ToolDisplay>();
            List<ToolDisplay> toolsIssuedToOthers = new List<ToolDisplay>();
            List<ToolDisplay> toolsNotIssued = new List<ToolDisplay>();
            List<string> mUnrecognizedTags = new List<string>();
            // Except removes tags already in either list and also collapses duplicate reads.
            // Example: scan A, A, B, C with A already selected gives B and C only.
            foreach (string newTag in scannedTags.Except(availableTools.Select(etl => etl.ToolInfo.Tag)).ToList())
            {
                // The other-edits list is searched first, so a tool being edited there keeps that
                // display object when it joins a scanned list.
                ToolDisplay matchingTool = existingOtherEditsList.FirstOrDefault(oect => oect.ToolInfo.Tag == newTag);
                if (matchingTool != null)
                {
                    existingOtherEditsList.Remove(matchingTool);
                }
                else
                {
                    matchingTool = ToolListManager.Tools.FirstOrDefault(t => t.ToolInfo.Tag == newTag);
                }

                if (matchingTool != null)
                {
                    // Kit children and tools whose issue behaviour does not allow portal issue or
                    // return are only logged; if they came from the other-edits copy they have
                    // already been removed from it, so they leave that list too.
                    if (matchingTool.IsInKit)
                    {
                        Log.Write($"Ignoring scan of kit child tag {newTag} for tool ID {matchingTool.Id}");
                    }
                    else if (!matchingTool.MasterTool.IssueBehavior.ValidToIssueOrReturnFromPortal())
                    {
                        Log.Write($"Ignoring scan of tool tag {newTag} for tool ID {matchingTool.Id} of invalid type {matchingTool.MasterTool.IssueBehavior}");
                    }
                    else if (!matchingTool.IsIssued)
                    {
                        toolsNotIssued.Add(matchingTool);
                    }
                    else if (matchingTool.IsIssuedForEmployee(DeviceInfo.CurrentEmployee.Id))
                    {
                        toolsIssuedToEmployee.Add(matchingTool);
                    }
                    else
                    {
                        // Issued to someone else; whether it is returned or not is settled in
                        // CompleteHandleScannedTags.
                        toolsIssuedToOthers.Add(matchingTool);
                    }
                }
                else
                {
                    mUnrecognizedTags.Add(newTag);
                }
            }

            if (mUnrecognizedTags.Count > 0)
            {
                Log.Write("Unrecognized tags: " + String.Join(", ", mUnrecognizedTags));
            }

            // The prompt is shown only when the configuration asks for it; otherwise other users'
            // tools are always treated as returned.
            if ((toolsIssuedToOthers.Count > 0) && (DeviceInfo.DeviceConfig.ReturnOthersToolPrompt))
            {
                List<String> lNames = toolsIssuedToOthers.Select(tito => tito.IssuedTool.Employee.DisplayName).Distinct().ToList();
                // One distinct holder is named; two or more become the generic other-users text.
                // Example: tools held by two employees, both with the same display name, still
                // count as one name.
                String userNames = lNames.Count > 1 ? GUIStrings.OtherUsers : lNames.First();
                new DialogOverlayVM(
                    question: string.Format(GUIStrings.AreYouReturningOtherUsersTool, userNames),
                    info: DeviceInfo,
                    callback: (userResponse) => { CompleteHandleScannedTags(toolsIssuedToEmployee, toolsIssuedToOthers, toolsNotIssued, existingOtherEditsList, userResponse); }
                ).Launch();
            }
            else
            {
                CompleteHandleScannedTags(toolsIssuedToEmployee, toolsIssuedToOthers, toolsNotIssued, existingOtherEditsList, true);
            }
        }

        /// <summary>
        /// Applies the sort: issues, returns and list updates happen here and nowhere else in the
        /// scan path.
        /// </summary>
        private void CompleteHandleScannedTags(List<ToolDisplay> toolsIssuedToEmployee, List<ToolDisplay> toolsIssuedToOthers, List<ToolDisplay> toolsNotIssued, List<ToolDisplay> existingOtherEditsList, bool returnOtherUsersTools)
        {
            // Issuing runs before the other users' tools are merged in below, so a declined return
            // puts those tools in the issue list without issuing them to this employee.
            toolsNotIssued.ForEach(it => it.IssueOne(DeviceInfo.CurrentEmployee, DeviceInfo.EventInfo));
            if (returnOtherUsersTools)
            {
                // Accepted: other users' tools are returned along with the employee's own.
                toolsIssuedToEmployee.AddRange(toolsIssuedToOthers);
            }
            else
            {
                toolsNotIssued.AddRange(toolsIssuedToOthers);
            }

            // Every tool in the return list is returned, other users' tools included when the user
            // accepted.
            toolsIssuedToEmployee.ForEach(it => it.Return());
            NotSelectedCollection.AddRange(toolsNotIssued, false);
            SelectedCollection.AddRange(toolsIssuedToEmployee, false);

            // The empty flags are set from the full collections, not from this scan's batch alone.
            NotSelectedIsEmpty = NotSelectedCollection.Count == 0;
            SelectedIsEmpty = SelectedCollection.Count == 0;
            // Replaces the other-edits list with the working copy, minus every tool this scan
            // matched.
            OtherEditsCollection.ClearAndAddRange(existingOtherEditsList);

            OtherEditsIsEmpty = existingOtherEditsList.Count == 0;

            mSortingListActive = false;
        }

        #region Selected/NotSelected

        /// <summary>
        /// Return commit is allowed when something is being returned or nothing is being issued,
        /// and never during a commit or after a timeout.
        /// </summary>
        protected override bool FinishCommandCanExecute()
        {
            return (SelectedCollection.Count > 0 || NotSelectedCollection.Count == 0) && !mIsCommitting && !mInactivityTimedOut;
        }

        /// <summary>
        /// Commits the session as a return: the lock claims the commit, and the issues still
        /// pending in the take-out list are then cancelled.
        /// </summary>
        protected override void FinishCommandExecute()
        {
            lock (mCommitLock)
            {
                if (mIsCommitting || mInactivityTimedOut)
                {
                    Log.Write(Log.Type.Warning, "Already started commit or inactivity timeout, exiting");
                    return;
                }
                mCommitIsCheckOut = false;
                mIsCommitting = true;
            }
            foreach (ToolDisplay tool in NotSelectedCollection)
            {
                // Only issues that can be cancelled are undone; the others stay as they are in the
                // transaction.
                if (tool.CanCancelIssue())
                {
                    tool.IssueCancel(0M);
                }
            }
            Action<(List<ToolDisplay> items, List<ToolDisplay> otherUsersItems)> callback = null;
            // A receipt callback is passed only when a supported printer is found; otherwise the
            // commit runs with a null callback and nothing is printed.
            if (ReceiptMakerGeneric.IsPrintSupported(Info.Printers, out string printerName))
            {
                callback = (z) => PrintReceiptCallback(printerName, z);
            }

            // Unlike check-out, no final-scan validator is passed, so a return commits without
            // reading the tags again.
            new ToolCribTransactionCommitProcess(ToolListManager.Tools.ToList(), mConfirmedTools, DeviceInfo, DeviceInfo.DeviceLocation.Id, DeviceInfo.CurrentEmployee, DeviceInfo.DeviceConfig, null, null, true, false, true, callback).Start(OnReturnCompleted);
        }

        /// <summary>
        /// The commit flag is cleared before OnFinished, which would otherwise refuse to close.
        /// </summary>
        private void OnReturnCompleted(CommitProcessResults result)
        {
            lock (mCommitLock)
            {
                mIsCommitting = false;
            }
            if (result.Result.Condition == ConditionCodes.Success)
            {
                Log.Write("Tool return completed");
                DeviceInfo.EventManager.GetEvent<SoundRequestEvent>()
                    .Publish(new SoundInfo(SoundFiles.Silence, GUIStrings.ReturnToolsToCrib));
                OnFinished();
                mCallback?.Invoke(false);
            }
            else
            {
                Log.Write("Tool return failed: " + result.Result.DevInfo());
                // A failed return leaves the session open for another try, unless inactivity has
                // already timed out, in which case it closes and reports false.
                if (mInactivityTimedOut)
                {
                    OnFinished();
                    mCallback?.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Skipped while a commit runs; the completion handlers clear the flag and then call this
        /// again. It unsubscribes before disposing the monitor so no timeout reaches a closed
        /// session.
        /// </summary>
        protected override void OnFinished()
        {
            if (mIsCommitting)
            {
                Log.Write("Waiting for commit to finish before closing");
                return;
            }
            mAutoLogoutMonitor.InactivityTimeoutEvent -= OnInactivityTimeout;
            mAutoLogoutMonitor.Dispose();
            ToolListManager.Dispose();
            base.OnFinished();
        }

        /// <summary>
        /// Every cancel also reports false to the door callback, so the door is not opened.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(false);
        }

        /// <summary>
        /// Moves every returning tool back to the take-out side: each return is cancelled where
        /// possible, otherwise the tool is issued to the current employee.
        /// </summary>
        protected override void ClearAllCommandExecute()
        {
            foreach (ToolDisplay tool in SelectedCollection)
            {
                ChangeFromNotIssuedToIssued(tool);
            }
            base.ClearAllCommandExecute();
            NotSelectedIsEmpty = NotSelectedCollection.Count == 0;
            SelectedIsEmpty = true;
        }

        /// <summary>
        /// Reverses a pending issue: the issue is cancelled when the tool allows it, otherwise the
        /// tool is returned. Null is ignored.
        /// </summary>
        private void ChangeFromIssuedToNotIssued(ToolDisplay tool)
        {
            if (tool != null)
            {
                if (tool.CanCancelIssue())
                {
                    tool.IssueCancel(0M);
                }
                else
                {
                    tool.Return();
                }
            }
        }

        protected override void ClearCommandExecute(ToolDisplay tool)
        {
            ChangeFromNotIssuedToIssued(tool);
            base.ClearCommandExecute(tool);
            NotSelectedIsEmpty = NotSelectedCollection.Count == 0;
            SelectedIsEmpty = SelectedCollection.Count == 0;
        }

        /// <summary>
        /// The mirror of ClearAll: every tool in the take-out list has its issue reversed before
        /// the base moves it to the return list.
        /// </summary>
        protected override void SelectAllCommandExecute()
        {
            foreach (ToolDisplay tool in NotSelectedCollection)
            {
                ChangeFromIssuedToNotIssued(tool);
            }
            base.SelectAllCommandExecute();
            NotSelectedIsEmpty = true;
            SelectedIsEmpty = SelectedCollection.Count == 0;
        }

        protected override void SelectCommandExecute(ToolDisplay tool)
        {
            ChangeFromIssuedToNotIssued(tool);
            base.SelectCommandExecute(tool);
            NotSelectedIsEmpty = NotSelectedCollection.Count == 0;
            SelectedIsEmpty = SelectedCollection.Count == 0;
        }

        /// <summary>
        /// Reverses a pending return: the return is cancelled with quantity 1 when allowed,
        /// otherwise the tool is issued to the current employee. Null is ignored.
        /// </summary>
        private void ChangeFromNotIssuedToIssued(ToolDisplay tool)
        {
            if (tool != null)
            {
                if (tool.CanCancelReturn())
                {
                    tool.ReturnCancel(1M);
                }
                else
                {
                    tool.IssueOne(DeviceInfo.CurrentEmployee, DeviceInfo.EventInfo);
                }
            }
        }

        /// <summary>
        /// This setter and the NotSelectedIsEmpty setter raise PropertyChanged only when the value
        /// changes.
        /// </summary>
        public bool SelectedIsEmpty
        {
            get { return mSelectedIsEmpty; }
            set
            {
                if (mSelectedIsEmpty != value)
                {
                    mSelectedIsEmpty = value;
                    OnPropertyChanged(nameof(SelectedIsEmpty));
                }
            }
        }

        private bool mSelectedIsEmpty;

        public bool NotSelectedIsEmpty
        {
            get { return mNotSelectedIsEmpty; }
            set
            {
                if (mNotSelectedIsEmpty != value)
                {
                    mNotSelectedIsEmpty = value;
                    OnPropertyChanged(nameof(NotSelectedIsEmpty));
                }
            }
        }

        private bool mNotSelectedIsEmpty;

        #endregion

        #region Check Out

        public ICommand CheckOutCommand { get; }
        /// <summary>
        /// Check-out is offered only when nothing is in the return list, and never during a commit
        /// or after a timeout.
        /// </summary>
        private bool CheckOutCommandCanExecute()
        {
            return SelectedCollection.Count == 0 && !mIsCommitting && !mInactivityTimedOut;
        }

        /// <summary>
        /// Commits the session as a check-out; the same lock check as the return commit keeps it
        /// from running twice or after a timeout.
        /// </summary>
        private void CheckOutCommandExecute()
        {
            lock (mCommitLock)
            {
                if (mIsCommitting || mInactivityTimedOut)
                {
                    Log.Write(Log.Type.Warning, "Already started commit or inactivity timeout, exiting");
                    return;
                }
                mCommitIsCheckOut = true;
                mIsCommitting = true;
            }
            foreach (ToolDisplay tool in SelectedCollection)
            {
                if (tool.CanCancelReturn())
                {
                    tool.ReturnCancel(1M);
                }
            }

            Action<(List<ToolDisplay> items, List<ToolDisplay> otherUsersItems)> callback = null;
            if (ReceiptMakerGeneric.IsPrintSupported(Info.Printers, out string printerName))
            {
                callback = (z) => PrintReceiptCallback(printerName, z);
            }

            // The final-scan validator is passed here, so the commit process can read the tags
            // once more before it commits.
            new ToolCribTransactionCommitProcess(ToolListManager.Tools.ToList(), mConfirmedTools, DeviceInfo, DeviceInfo.DeviceLocation.Id, DeviceInfo.CurrentEmployee, DeviceInfo.DeviceConfig, FinalScanCheckIsValidToCommit, null, true, false, true, callback).Start(OnCheckOutCompleted);
        }

        /// <summary>
        /// Prints a portal receipt for the committed tools and other users' tools; the employee,
        /// location and work location are passed as null when they are missing.
        /// </summary>
        private void PrintReceiptCallback(string printerName, (List<ToolDisplay> items, List<ToolDisplay> otherUsersItems) tools)
        {
            new ReceiptMakerGeneric().PrintPortalReceipt(Info, GUIStrings.ReceiptGenericHeader, printerName, ToolListManager.PrimaryHeader, tools.items, tools.otherUsersItems, Info.CurrentEmployee?.DisplayName, Info.CurrentLocation?.DisplayName, Info.EventInfo?.WorkLocationDisplayString);
        }

        /// <summary>
        /// Final scan for check-out: one retry with an error caption, then, if both reads fail, an
        /// abandoned condition plus an error overlay whose close leads to a window reinitialise.
        /// </summary>
        private ConditionInfo FinalScanCheckIsValidToCommit()
        {
            var tags = ScanForTags();
            if (tags == null)
            {
                Log.Write(Log.Type.Error, "Initial attempt to read tags returned null, retrying");
                tags = ScanForTags(GUIStrings.Error + ": " + GUIStrings.Retry + " " + GUIStrings.Scanning);
                if (tags == null)
                {
                    Log.Write("Retry to read tags also returned null, telling user the bad news");
                    var errorInfo = new ConditionInfo(ConditionCodes.CheckInProcessAbandoned, ConditionLocations.PortalSessionUserControlVM_FinalScanCheckIsValidToCommit, null);
                    new ErrorMessageOverlayVM(errorInfo, DeviceInfo, ShowErrorMessageThenReInit).Launch();
                    return errorInfo;
                }
                Log.Write("Retry of ScanForTags successfull, continuing");
            }
            // A successful read, first or retried, is checked for tools added since the lists were
            // built.
            return FinalScanTagsIsValidToCommit(tags);
        }

        /// <summary>
        /// Shows a restart warning, then inside a please-wait overlay reports false to the door
        /// callback and publishes the window reinitialise request.
        /// </summary>
        private void ShowErrorMessageThenReInit()
        {
            new MessageOverlayVM(GUIStrings.Error + ": " + GUIStrings.SystemRestartWarning, DeviceInfo, () =>
            {
                new PleaseWaitVM(() =>
                {
                    mCallback?.Invoke(false);
                    Thread.Sleep(200);//give it time to hit .CloseAllOverlays()
                    DeviceInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new ReinitCustomInfo());
                }, GUIStrings.PleaseWait, DeviceInfo).Launch();
            }).Launch();
        }

        /// <summary>
        /// Any read tag that is not in the take-out list and belongs to a known tool stops the
        /// check-out. Example: take-out tags X and Y, read X, Y, Z; Z matches a tool, so
        /// NewToolPortal; if Z matches none, Success.
        /// </summary>
        private ConditionInfo FinalScanTagsIsValidToCommit(List<string> tags)
        {
            mSortingListActive = true;
            var todoList = NotSelectedCollection.ToList();
            bool newTagFound = false;
            // Only the take-out list is compared, so a tag from the return list also counts as new
            // if it maps to a known tool.
            var newTags = tags.Except(todoList.Select(etl => etl.ToolInfo.Tag)).ToList();
            // Tags with no known tool are skipped; the first known tool found ends the loop.
            foreach (string newTag in newTags)
            {
                ToolDisplay tool = ToolListManager.Tools.FirstOrDefault(t => t.ToolInfo.Tag == newTag);

                if (tool != null)
                {
                    Log.Write(Log.Type.Warning, $"Detected new tool tag, cancelling check out: {tool.DisplayName}");
                    newTagFound = true;
                    break;
                }
            }

            // Lowered before HandleScannedTags, which raises and lowers the flag itself.
            mSortingListActive = false;

            if (newTagFound)
            {
                new MessageOverlayVM(GUIStrings.PortalNewTagsDuringCheckOutWarning, Info, null, timeoutSeconds: 10, hasCloseButton: true).Launch();
                // The whole read is re-sorted, so the new tools appear in the lists for the user
                // to review before retrying.
                HandleScannedTags(tags);
            }

            return new ConditionInfo(newTagFound ? ConditionCodes.NewToolPortal : ConditionCodes.Success, ConditionLocations.PortalSessionUserControlVM_FinalScanCheckIsValidToCommit);
        }

        /// <summary>
        /// Same pattern as the return handler, but success reports true, the only place the door
        /// callback receives true.
        /// </summary>
        private void OnCheckOutCompleted(CommitProcessResults result)
        {
            lock (mCommitLock)
            {
                mIsCommitting = false;
            }
            if (result.Result.Condition == ConditionCodes.Success)
            {
                Log.Write("Tool issue completed");
                DeviceInfo.EventManager.GetEvent<SoundRequestEvent>()
                    .Publish(new SoundInfo(SoundFiles.Silence, GUIStrings.PortalExitPrompt));
                OnFinished();
                mCallback?.Invoke(true);
            }
            else
            {
                Log.Write("Tool issue failed: " + result.Result.DevInfo());
                // A failed check-out keeps the session open unless inactivity has timed out.
                if (mInactivityTimedOut)
                {
                    OnFinished();
                    mCallback?.Invoke(false);
                }
            }
        }
        #endregion

        #region Check In

        public ICommand RescanCommand { get; }
        /// <summary>
        /// Rescan is allowed at any time except during a commit or after an inactivity timeout.
        /// </summary>
        private bool RescanCommandCanExecute()
        {
            return !mIsCommitting && !mInactivityTimedOut;
        }
        /// <summary>
        /// Reads the tags again with one retry; if both fail, an error overlay is shown and the
        /// lists stay as they were, with no reinitialise as in the check-out path.
        /// </summary>
        private void RescanCommandExecute()
        {
            var tags = ScanForTags(overlayText: null);
            if (tags == null)
            {
                Log.Write(Log.Type.Error, "Initial scan timed out, retrying");
                tags = ScanForTags(GUIStrings.Error + ": " + GUIStrings.Retry + " " + GUIStrings.Scanning);
                if (tags == null)
                {
                    Log.Write(Log.Type.Error, "Retry scan timed out");
                    new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.CheckInProcessAbandoned, ConditionLocations.PortalSessionRescanCommand_Execute), DeviceInfo).Launch();
                }
                else
                {
                    Log.Write(Log.Type.Error, "Retry scan succeeded");
                    HandleScannedTags(tags);
                }
            }
            else
            {
                HandleScannedTags(tags);
            }
        }

        /// <summary>
        /// Returns null when the hardware is not a PortalHardware with a tag reader, or when the
        /// reader gives no read set; callers treat null as a failed scan and retry once.
        /// </summary>
        private List<string> ScanForTags(string overlayText = null)
        {
            if (DeviceInfo?.HardwareLayer?.HardwareInterface is PortalHardware portalHardware && portalHardware.HardwareLayer?.TagReaderInterface != null)
            {
                // The same 2000 ms value sets both the progress overlay and the reader's read
                // timeout, so the bar tracks the read.
                int rfidscanTimeout = 2000;
                new ProgressBarOverlayVM(overlayText ?? GUIStrings.Scanning, OnRescanWaitComplete, DeviceInfo, rfidscanTimeout).Launch();
                var readSet = portalHardware.HardwareLayer.TagReaderInterface.ReadTags(rfidscanTimeout);
                // Only EPC strings are kept; duplicates remain and are collapsed later by Except
                // in the callers.
                return readSet?.ReadTagInfoList.Select(ti => ti.EpcTag).ToList();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Passed as the progress overlay's completion action, so every scan, including the
        /// check-out final scan, triggers a Checkin image.
        /// </summary>
        private void OnRescanWaitComplete()
        {
            mTakeImageCallback?.Invoke(PortalImageTriggerEvents.Checkin);
        }

        #endregion
    }
}
