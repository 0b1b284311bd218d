/*
 * Drives the audit of one locker compartment as a view model built on the tool-commit overlay.
 * Building it opens the compartment door through a compartment auditor, which reports back through
 * OnCompartmentAccessCompleted, while choices from the diagnostics menu arrive through
 * OnUserErrorReported. Activate arms an optional tag-scan prompt and a verification prompt, builds
 * a queue of audits and shows the first one. The Confirm and Exception commands record a response
 * for the current audit and move the queue forward. Door results, scans, verification results,
 * error reports and commands all lead to CheckForCompletion, which finishes the audit once and
 * reports success or failure through the callback, or otherwise refreshes the on-screen
 * instructions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Audit;
using ToolControlDevice.Hardware.Compartments;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.Verifications;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Audit
{
    public class SingleCompartmentAuditVM : CommitToolOverlayVM
    {
        /// <summary>
        /// Id of the tool whose tag must be scanned. It is set only when the tag prompt is armed,
        /// and OnFinished uses its presence to tell that the scan subscription must be removed.
        /// </summary>
        private int? mTagConfirmExpectedToolId;
        /// <summary>
        /// True while a tag scan is still outstanding. CheckForCompletion will not finish while it
        /// is set, and the Assume report only takes effect when it is set.
        /// </summary>
        private bool mWaitingForTagConfirm;
        /// <summary>
        /// Serializes scan handling, because scans are delivered on a background thread.
        /// </summary>
        private readonly object mScanProcessLock;
        /// <summary>
        /// Overlay shown after a wrong tag is scanned; each new scan cancels and clears it.
        /// </summary>
        private ToolDisplayWithOptionsVM mIncorrectTagOverlay;

        private readonly IDeviceInfo mDeviceInfo;
        private readonly ToolAuditMatchChecker mToolAuditMatchChecker;
        private readonly Action<bool> mCallback;
        /// <summary>
        /// Audits still to be presented, built in Activate from the audit list.
        /// </summary>
        private Queue<AuditScreenObject> mAuditQueue;
        private readonly List<AuditScreenObject> mAuditList;
        private readonly FxUserErrorReportingVM mDiagnosticsHandler;
        /// <summary>
        /// Guards the completion decision and the door and cancel flags that error reports change,
        /// so that only one caller can mark the audit completed.
        /// </summary>
        private readonly object mResultsLock;
        private AuditScreenObject mCurrentAudit;
        /// <summary>
        /// Set when the auditor reports a successful door cycle, and cleared when the user asks to
        /// reopen the door.
        /// </summary>
        private bool mDoorClosed;
        private bool mCancelling;
        private bool mHardwareError;
        /// <summary>
        /// Whether the current audit already has a recorded Confirm or Exception; this keeps a
        /// second log entry from being written for the same audit.
        /// </summary>
        private bool mCurrentAuditResponded;
        /// <summary>
        /// Keeps the close-door or confirm voice prompt from repeating on every refresh; a cancel
        /// that arrives while the door is open resets it.
        /// </summary>
        private bool mFinishPromptAudioHasPlayed;
        /// <summary>
        /// Whether CheckForCompletion may confirm the last audit on its own once the door is
        /// closed; GetNextAudit recomputes it for each audit.
        /// </summary>
        private bool mAssumeConfirmAllowed;
        private readonly WcfCompartment mTargetCompartment;
        /// <summary>
        /// Latched under mResultsLock the first time completion is decided, so OnFinished and the
        /// callback run at most once.
        /// </summary>
        private bool mCompartmentAuditCompleted;
        /// <summary>
        /// True while the verification overlay is open. It is volatile because the verification
        /// callback clears it outside any lock.
        /// </summary>
        private volatile bool mVerificationPromptActive;
        /// <summary>
        /// Audits one compartment: opens its door, runs the audits that apply to it and its tool,
        /// and calls back with true once every audit is answered and the door is closed.
        /// </summary>
        public SingleCompartmentAuditVM(IDeviceInfo deviceInfo, WcfCompartment targetCompartment, List<AuditScreenObject> auditList,
            ToolAuditMatchChecker toolAuditMatchChecker, Action<bool> callback)
            : base(deviceInfo, deviceInfo.CurrentEmployee, targetCompartment.ToolID)
        {
            mDeviceInfo = deviceInfo;
            mTargetCompartment = targetCompartment;
            mAuditList = auditList;
            mToolAuditMatchChecker = toolAuditMatchChecker;
            mCallback = callback;
            mScanProcessLock = new object();
            mResultsLock = new object();
            // Allowed until GetNextAudit recomputes it for the first audit taken from the queue.
            mAssumeConfirmAllowed = true;
            // A compartment with no ToolID holds no inventory tool, and that turns off the tag and
            // verification prompts in LaunchOptionalAuditConfirmations.
            HasInventoryTool = targetCompartment.ToolID != null;
            AltMessage = $"{GUIStrings.Compartment} {targetCompartment.CompartmentNumber}";

            // Only these six report kinds are offered in the menu, and each choice comes back
            // through OnUserErrorReported.
            mDiagnosticsHandler = new FxUserErrorReportingVM(deviceInfo, new List<FxDoorOperationCancelReasons>
            {
                FxDoorOperationCancelReasons.ReopenDoors,
                FxDoorOperationCancelReasons.CancelProcess,
                FxDoorOperationCancelReasons.Assume,
                FxDoorOperationCancelReasons.Door_Failed,
                FxDoorOperationCancelReasons.Door_Jammed,
                FxDoorOperationCancelReasons.Door_Prop_Blocked
            });
            // OnFinished clears this callback again, so reports made after finishing no longer
            // reach this instance.
            mDiagnosticsHandler.ErrorCallback = OnUserErrorReported;

            // Confirm and Exception are enabled only when there are no unsaved tool edits and an
            // audit is on screen; Diagnostics is always enabled.
            ConfirmCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.SingleCompartmentAuditVM_ConfirmCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ConfirmCommandCanExecute(),
                ExecuteDelegate = x => ConfirmCommandExecute()
            };
            ExceptionCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.SingleCompartmentAuditVM_ExceptionCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ExceptionCommandCanExecute(),
                ExecuteDelegate = x => ExceptionCommandExecute()
            };
            DiagnosticsCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.SingleCompartmentAuditVM_DiagnosticsCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => DiagnosticsCommandCanExecute(),
                ExecuteDelegate = x => DiagnosticsCommandExecute()
            };

            // The door is opened as soon as the object is built, before Activate fills the audit
            // queue; the auditor's result arrives later through OnCompartmentAccessCompleted.
            OpenDoorAndMonitor();
        }


        public override void Activate()
        {
            // The order matters. The tag and verification prompts are armed first, so their
            // waiting flags are set before GetNextAudit can reach CheckForCompletion, and the
            // queue must exist before GetNextAudit reads it.
            LaunchOptionalAuditConfirmations();
            ConstructAuditQueueFromApplicableAudits();
            GetNextAudit();
            base.Activate();
        }

        protected override void OnFinished()
        {
            // The scan subscription exists only when the tag prompt was armed, which is exactly
            // when the expected id has a value.
            if (mTagConfirmExpectedToolId.HasValue)
            {
                mDeviceInfo.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedUserScanReceived);
            }

            mDiagnosticsHandler.ErrorCallback = null;
            base.OnFinished();
        }

        /// <summary>
        /// Turns a choice from the diagnostics menu into state changes, which CheckForCompletion
        /// then acts on.
        /// </summary>
        private void OnUserErrorReported(FxDoorOperationCancelReasons userReport)
        {
            switch (userReport)
            {
                case FxDoorOperationCancelReasons.ReopenDoors:
                    // The door is reopened only after it has been reported closed. The flag is
                    // cleared first, so completion waits for the next close.
                    lock (mResultsLock)
                    {
                        if (mDoorClosed)
                        {
                            mDoorClosed = false;
                            OpenDoorAndMonitor();
                        }
                    }

                    break;
                case FxDoorOperationCancelReasons.CancelProcess:
                    // Cancel drops the current audit and any pending tag scan. Completion then
                    // follows once the door is closed or faulted, and failure is reported to the
                    // callback.
                    lock (mResultsLock)
                    {
                        mCurrentAudit = null;
                        mWaitingForTagConfirm = false;
                        mCancelling = true;
                        if (!mDoorClosed)
                        {
                            // While the door is still open, the close-door prompt is allowed to
                            // play again.
                            mFinishPromptAudioHasPlayed = false;
                        }
                    }

                    break;
                case FxDoorOperationCancelReasons.Assume:
                    // Assume stands in for a tag scan. When no scan is pending, the user is only
                    // told either that the tool was already scanned or that no scan is needed.
                    if (!mWaitingForTagConfirm)
                    {
                        if (mTagConfirmExpectedToolId.HasValue)
                        {
                            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(
                                new SoundInfo(
                                    SoundFiles.Silence,
                                    GUIStrings.ExpectedToolAlreadyScanned));
                        }
                        else
                        {
                            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(
                                new SoundInfo(
                                    SoundFiles.Silence,
                                    GUIStrings.TagScanNotRequired));
                        }
                    }
                    else if (IsChanged)
                    {
                        // Unsaved tool edits must be saved before an assumed scan is accepted.
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(
                            new SoundInfo(
                                SoundFiles.Silence,
                                GUIStrings.SaveChangesFirst));
                    }
                    else
                    {
                        // Marks the tag scan as done at the device for the selected tool, saves
                        // that change and clears the pending scan, so completion can go ahead.
                        ToolChangeVM.SelectedToolDisplay.ActivateStatus(ToolStatuses.TagScanCompleteAtDevice, mDeviceInfo.CurrentEmployee);
                        SaveChangesCommandExecute();
                        mWaitingForTagConfirm = false;
                    }
                    break;

                case FxDoorOperationCancelReasons.Door_Failed:
                case FxDoorOperationCancelReasons.Door_Jammed:
                case FxDoorOperationCancelReasons.Door_Prop_Blocked:
                    // A door fault clears any pending scan and sets the hardware error flag. This
                    // lets CheckForCompletion finish without a closed door and report failure.
                    mWaitingForTagConfirm = false;
                    mHardwareError = true;
                    break;
                case FxDoorOperationCancelReasons.NoError:
                    break;
                default:
                    Log.Write(Log.Type.Error, $"unexpected error result reported: {userReport}");
                    break;
            }

            // Every report, including NoError and unknown values, goes on to a completion check.
            CheckForCompletion();
        }

        /// <summary>
        /// Builds a new compartment auditor for the target compartment and selected tool and starts
        /// it. It shares the diagnostics handler, so door faults reach OnUserErrorReported, and the
        /// reopen path calls this method again.
        /// </summary>
        private void OpenDoorAndMonitor()
        {
            new CompartmentInventoryOpsFactory(mDeviceInfo, null)
                .CreateCompartmentAuditor(
                    mTargetCompartment.CompartmentNumber,
                    ToolChangeVM.SelectedToolDisplay,
                    mDiagnosticsHandler)
                .Start(OnCompartmentAccessCompleted, true);
        }

        private void OnCompartmentAccessCompleted(ConditionInfo result)
        {
            // Only a Success result marks the door closed. Any other condition leaves the flag as
            // it is and only reruns the completion check.
            if (result.Condition == ConditionCodes.Success)
            {
                mDoorClosed = true;
                // Unsaved edits block completion, so the user is prompted to save them.
                if (IsChanged)
                {
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(
                        new SoundInfo(
                            SoundFiles.Silence,
                            GUIStrings.SaveChangesFirst));
                }
            }

            CheckForCompletion();
        }

        /// <summary>
        /// Builds the audit queue from the filtered list. An audit with no tool type is always
        /// queued. A tool-inventory audit is queued only if the compartment type supports tool
        /// inventory. Any other audit is queued when the match checker accepts the selected tool.
        /// </summary>
        private void ConstructAuditQueueFromApplicableAudits()
        {
            var eligibleAuditItems = mAuditList.Where(a => !a.AuditType.ConfirmationType.HasFlag(default(AuditConfirmationTypes)) /* AuditConfirmationTypes.None (obsolete as error), value 0 */).ToList();
            var matchingAuditList = new List<AuditScreenObject>();

            foreach (var auditItem in eligibleAuditItems)
            {
                if (auditItem.AuditType.ToolType == AuditToolTypes.None)
                {
                    matchingAuditList.Add(auditItem);
                }
                else if (auditItem.AuditType.ToolType.HasFlag(AuditToolTypes.ToolInventoryAudit))
                {
                    if (!mTargetCompartment.Type.SupportsToolInventory())
                    {
                        continue;
                    }

                    matchingAuditList.Add(auditItem);
                    // Scanning stops at the first accepted tool-inventory audit, so audits after
                    // it in the list are not queued.
                    break;
                }
                else
                {
                    // The checker holds the audit type as state, so it must be set before each
                    // match test.
                    mToolAuditMatchChecker.SetAuditTypeForCheck(auditItem.AuditType);

                    if (mToolAuditMatchChecker.DoesToolMatchCurrentAuditType(ToolChangeVM.SelectedToolDisplay))
                    {
                        matchingAuditList.Add(auditItem);
                    }
                }
            }

            // The queue keeps the order of the input list.
            mAuditQueue = new Queue<AuditScreenObject>(matchingAuditList);
        }

        /// <summary>
        /// Runs only for a compartment that holds a tool which is not currently issued. It arms a
        /// tag scan when any audit asks for tag confirmation and the tool has a tag, and it starts
        /// verification when any audit asks for verification on open.
        /// </summary>
        private void LaunchOptionalAuditConfirmations()
        {
            if (HasInventoryTool && !ToolChangeVM.SelectedToolDisplay.IsIssued)
            {
                if (mAuditList.Any(a => a.AuditType.ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubTagConfirmWhenOpened)) &&
                    !string.IsNullOrEmpty(ToolChangeVM.SelectedToolDisplay.ToolInfo.Tag))
                {
                    // Setting both the expected id and the waiting flag holds completion until a
                    // matching scan or an Assume report arrives.
                    mTagConfirmExpectedToolId = ToolChangeVM.SelectedToolDisplay.Id;
                    mWaitingForTagConfirm = true;
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                        new SoundInfo(
                            SoundFiles.Silence,
                            GUIStrings.ScanTag));
                    // Scans are handled on a background thread, which is why the scan handler
                    // takes its own lock.
                    mDeviceInfo.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(
                        OnProcessedUserScanReceived,
                        ThreadOption.BackgroundThread,
                        true);
                }

                if (mAuditList.Any(a => a.AuditType.ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubVerifyWhenOpened)))
                {
                    List<VerificationRequest> verificationRequests = new List<VerificationRequest>();
                    VerificationType verificationType = default; // no type yet; the flags below are OR-ed in
                    bool usesVerification = false;

                    // Each configured verify setting flags the tool display and adds to the
                    // request type. For example, a tool with both issue and return verify gets one
                    // request whose type combines BeingIssued and BeingReturned.
                    if (ToolChangeVM.SelectedToolDisplay.MasterTool.IssueVerify.HasValue)
                    {
                        ToolChangeVM.SelectedToolDisplay.VerificationInfo |= VerificationStatusInfo.IssueVerificationNeeded;
                        verificationType |= VerificationType.BeingIssued;
                        usesVerification = true;
                    }

                    if (ToolChangeVM.SelectedToolDisplay.MasterTool.ReturnVerify.HasValue)
                    {
                        ToolChangeVM.SelectedToolDisplay.VerificationInfo |= VerificationStatusInfo.ReturnVerificationNeeded;
                        verificationType |= VerificationType.BeingReturned;
                        usesVerification = true;
                    }

                    if (usesVerification)
                    {
                        verificationRequests.Add(new VerificationRequest(ToolChangeVM.SelectedToolDisplay, verificationType));
                    }

                    if (verificationRequests.Count > 0)
                    {
                        // Set before launching, so completion waits for the verification callback.
                        mVerificationPromptActive = true;
                        new ToolVerificationManager(
                            mDeviceInfo,
                            verificationRequests,
                            vm => vm.Launch(),
                            null,
                            null,
                            ft =>
                            {
                                // When verification ends, the tool changes are saved first. If the
                                // door is already closed, the confirm prompt plays at most once
                                // and automatic confirmation is turned off, so the user must press
                                // Confirm.
                                SaveChangesCommandExecute();
                                if (mDoorClosed)
                                {
                                    if (mAssumeConfirmAllowed)
                                    {
                                        mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>()
                                            .Publish(new SoundInfo(SoundFiles.Silence, GUIStrings.Confirm));
                                    }

                                    mAssumeConfirmAllowed = false;
                                }

                                // Cleared before the recheck so that the check can now finish.
                                mVerificationPromptActive = false;
                                CheckForCompletion();
                            });
                    }
                }
            }
        }

        private void OnProcessedUserScanReceived(UserScanData processedData)
        {
            // Each processed scan is handled under the scan lock, and any earlier wrong-tag
            // overlay is closed first.
            lock (mScanProcessLock)
            {
                mIncorrectTagOverlay?.HardCancel(OverlayFinishTypes.OverlayInactivityTimeout);
                mIncorrectTagOverlay = null;

                // Only barcode scans that resolve to a tool display are considered. Any other
                // scan, or a scan with no tool, plays the unrecognized prompt and leaves the
                // pending state unchanged.
                if (processedData is BarCodeScanData<ToolDisplay> scannedToolData)
                {
                    var scannedTool = scannedToolData.Item;

                    if (scannedTool != null)
                    {
                        // A matching id clears the pending scan and rechecks completion.
                        if (scannedTool.Id == mTagConfirmExpectedToolId)
                        {
                            mWaitingForTagConfirm = false;
                            mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                                new SoundInfo(
                                    SoundFiles.Silence,
                                    GUIStrings.ExpectedToolScanned));
                            CheckForCompletion();
                        }
                        else
                        {
                            // A different tool keeps the scan pending and shows an overlay naming
                            // the scanned tool, with a single OK option whose action is empty.
                            mWaitingForTagConfirm = true;
                            mIncorrectTagOverlay = new ToolDisplayWithOptionsVM(
                                GUIStrings.IncorrectToolScanned,
                                null,
                                mDeviceInfo,
                                scannedTool,
                                new List<ScreenObjectSelectorDisplay>
                                {
                                    new ScreenObjectSelectorDisplay(GUIStrings.OK, () => {}, mDeviceInfo, null, true),
                                },
                                0,
                                true);
                            mIncorrectTagOverlay.Launch();
                            mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                                new SoundInfo(
                                    SoundFiles.Silence,
                                    GUIStrings.IncorrectToolScanned));
                        }
                    }
                    else
                    {
                        mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                            new SoundInfo(
                                SoundFiles.Silence,
                                GUIStrings.UnrecognizedToolScanned));
                    }
                }
                else
                {
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                        new SoundInfo(
                            SoundFiles.Silence,
                            GUIStrings.UnrecognizedToolScanned));
                }
            }
        }

        public bool HasInventoryTool { get; }

        public string AltMessage { get; }

        private string mCurrentAuditInstructions;
        public string CurrentAuditInstructions
        {
            get => mCurrentAuditInstructions;
            set
            {
                mCurrentAuditInstructions = value;
                OnPropertyChanged(nameof(CurrentAuditInstructions));
            }
        }

        /// <summary>
        /// Picks the on-screen text from the current state. It shows the current audit's custom
        /// text while an audit is on screen. Otherwise, with the door open, it shows the scan
        /// prompt if a tag is pending, or else the close-door prompt. With no audit and the door
        /// closed, the text is left unchanged.
        /// </summary>
        private void UpdateCurrentAuditInstructions()
        {
            if (mCurrentAudit != null)
            {
                CurrentAuditInstructions = CurrentAuditType.CustomText.ToString();
            }
            else if (!mDoorClosed)
            {
                if (mWaitingForTagConfirm)
                {
                    // The scan prompt is spoken on every refresh while a scan is pending, while
                    // the close-door prompt plays only once.
                    CurrentAuditInstructions = GUIStrings.ScanTag;
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(
                        new SoundInfo(
                            SoundFiles.Silence,
                            GUIStrings.ScanTag));
                }
                else
                {
                    CurrentAuditInstructions = GUIStrings.CloseDoor;

                    if (!mFinishPromptAudioHasPlayed)
                    {
                        mFinishPromptAudioHasPlayed = true;
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(
                            new SoundInfo(
                                SoundFiles.Silence,
                                GUIStrings.CloseDoor));
                    }
                }
            }
        }

        private WcfAuditType mCurrentAuditType;
        public WcfAuditType CurrentAuditType
        {
            get => mCurrentAuditType;
            set
            {
                mCurrentAuditType = value;
                OnPropertyChanged(nameof(CurrentAuditType));
            }
        }

        /// <summary>
        /// Moves to the next queued audit. With an empty queue it clears the current audit and
        /// checks for completion instead.
        /// </summary>
        private void GetNextAudit()
        {
            if (mAuditQueue.Count == 0)
            {
                mCurrentAudit = null;
                CheckForCompletion();
                return;
            }

            mCurrentAudit = mAuditQueue.Dequeue();
            CurrentAuditType = mCurrentAudit.AuditType;
            UpdateCurrentAuditInstructions();
            
            // Removes earlier log entries for this compartment from the audit, so the response
            // recorded next is its only entry here.
            mCurrentAudit.Eventlogs.RemoveAll(el => el.Drawer == mTargetCompartment.CompartmentNumber);
            mCurrentAuditResponded = false;
            // Automatic confirmation is allowed only for the last queued audit, when its audit
            // type enables it for this location type, and while the door is still open. For
            // example, with two audits queued, the first one taken leaves one in the queue, so it
            // cannot be confirmed automatically.
            mAssumeConfirmAllowed = mAuditQueue.Count == 0 && CurrentAuditType.AssumeConfirmActive(mDeviceInfo.DeviceLocation.LocationType) && !mDoorClosed;

            // Selects the tool tab that matches the audit's tool type. Statused is checked before
            // Maintenanced, and the Issued tab is the fallback.
            if (CurrentAuditType.ToolType.HasFlag(AuditToolTypes.Statused))
            {
                ToolChangeVM.StatusTabSelected = true;
            }
            else if (CurrentAuditType.ToolType.HasFlag(AuditToolTypes.Maintenanced))
            {
                ToolChangeVM.MaintenanceTabSelected = true;
            }
            else
            {
                ToolChangeVM.IssuedTabSelected = true;
            }

            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(
                AuditLockerConfirmOverlayVM.GetAudioPrompt(mCurrentAudit.AuditType.ToolType));
        }

        /// <summary>
        /// Decides under mResultsLock whether the compartment audit is done. It waits while
        /// verification or a tag scan is pending, while the door is neither closed nor faulted, or
        /// while edits are unsaved. A cancel or hardware error finishes at once; otherwise it
        /// finishes when the queue is empty and the last audit has been answered or there was none.
        /// </summary>
        private void CheckForCompletion()
        {
            var promptCompletion = false;

            lock (mResultsLock)
            {
                // Once the audit is completed, later calls from any path return without effect.
                if (mCompartmentAuditCompleted)
                {
                    return;
                }

                if (!mVerificationPromptActive && !mWaitingForTagConfirm && (mDoorClosed || mHardwareError) && !IsChanged)
                {
                    if (mCancelling || mHardwareError)
                    {
                        promptCompletion = true;
                    }
                    else if (mAuditQueue.Count == 0)
                    {
                        // With no current audit, every queued audit is answered or none applied.
                        if (mCurrentAuditResponded || mCurrentAudit == null)
                        {
                            promptCompletion = true;
                        }
                        else if (mAssumeConfirmAllowed)
                        {
                            // Automatic confirmation records a Confirm and advances. GetNextAudit
                            // then reenters this method on the same thread with an empty queue and
                            // no current audit, and that call finishes. Returning here skips the
                            // latch below so the reentrant call makes the decision.
                            ConfirmCommandExecute();
                            return;
                        }
                    }
                    else if (!mFinishPromptAudioHasPlayed)
                    {
                        // With audits still queued and the door closed, the user is prompted once
                        // to confirm.
                        mFinishPromptAudioHasPlayed = true;
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(
                            new SoundInfo(
                                SoundFiles.Silence,
                                GUIStrings.Confirm));
                    }
                }

                // Latched while still inside the lock, so only one caller goes on to finish.
                mCompartmentAuditCompleted = promptCompletion;
            }

            if (promptCompletion)
            {
                var auditSucceeded = false;

                // A hardware error takes precedence over a cancel in the reported outcome, and
                // only a normal finish reports success.
                if (mHardwareError)
                {
                    Log.Write(Log.Type.Error, $"User reported hardware error for compartment# {mTargetCompartment.CompartmentNumber}, aborting audit process");
                }
                else if (mCancelling)
                {
                    Log.Write(Log.Type.Information, $"User requested audit cancel @ compartment# {mTargetCompartment.CompartmentNumber}, aborting audit process");
                }
                else
                {
                    auditSucceeded = true;
                    Log.Write($"Compartment {mTargetCompartment.CompartmentNumber} audit complete");
                }

                // OnFinished runs before the callback; it removes the scan subscription and
                // detaches the diagnostics callback.
                OnFinished();
                mCallback?.Invoke(auditSucceeded);
            }
            else
            {
                // Not finished yet, so the instructions are refreshed to show what is still
                // needed.
                UpdateCurrentAuditInstructions();
            }
        }

        public ICommand ConfirmCommand { get; }

        /// <summary>
        /// Both response commands need an audit on screen and no unsaved edits.
        /// </summary>
        private bool ConfirmCommandCanExecute()
        {
            return !IsChanged && mCurrentAudit != null;
        }

        private void ConfirmCommandExecute()
        {
            // A second press for an audit that is already answered records nothing more, but it
            // still advances to the next audit.
            if (!mCurrentAuditResponded)
            {
                mCurrentAuditResponded = true;
                RecordAuditResponseEvent(true);
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(
                    new SoundInfo(
                        SoundFiles.Silence,
                        GUIStrings.Confirmed));
            }

            GetNextAudit();
        }

        public ICommand ExceptionCommand { get; }

        private bool ExceptionCommandCanExecute()
        {
            return !IsChanged && mCurrentAudit != null;
        }

        private void ExceptionCommandExecute()
        {
            // Follows the same flow as Confirm, except that the logged response is an exception.
            if (!mCurrentAuditResponded)
            {
                mCurrentAuditResponded = true;
                RecordAuditResponseEvent(false);
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(
                    new SoundInfo(
                        SoundFiles.Silence,
                        GUIStrings.Exception));
            }

            GetNextAudit();
        }

        public ICommand DiagnosticsCommand { get; }

        private bool DiagnosticsCommandCanExecute()
        {
            return true;
        }

        private void DiagnosticsCommandExecute()
        {
            // Opens the same report options the door auditor uses, and the chosen option returns
            // through OnUserErrorReported.
            mDiagnosticsHandler.ShowUserErrorReportingOptions();
        }

        /// <summary>
        /// Appends a compartment-audited entry to the current audit's logs, so a current audit must
        /// be set. When the selected tool is issued, its issue record supplies the employee,
        /// location, generic id and work order; otherwise those values stay null.
        /// </summary>
        private void RecordAuditResponseEvent(bool wasConfirmed)
        {
            var issuedToolRec = ToolChangeVM.SelectedToolDisplay?.IsIssued == true
                ? ToolChangeVM.SelectedToolDisplay.IssuedTool.IssuedTool
                : null;

            mCurrentAudit.Eventlogs.Add(AuditLogBuilder.CompartmentAudited(
                wasConfirmed,
                mDeviceInfo.EventInfo,
                mTargetCompartment.CompartmentNumber,
                mTargetCompartment.ToolID,
                issuedToolRec?.EmployeeId,
                issuedToolRec?.LocationId,
                null,
                issuedToolRec?.GenericId,
                issuedToolRec?.WorkOrder,
                mCurrentAuditType));
        }
    }
}
