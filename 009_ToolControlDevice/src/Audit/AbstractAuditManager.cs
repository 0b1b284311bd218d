/*
 * Drives a badge-authorised audit overlay in two rounds. The operator picks audit types loaded for
 * the current location and scans badges to start the device-specific audit that a subclass runs,
 * then scans the same badges again to confirm it. Construction logs the start, switches the device
 * into audit mode and routes login badge scans to OnBadgeScan; Dispose undoes the routing and the
 * mode. Each scan runs on a background task and is dispatched by the shared flags PrimaryScanned,
 * SecondaryScanned, DualAuditors and mDeviceAuditCompleted. mIgnoreBadgeScans blocks scans before
 * selection and while the subclass audit runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.Device.Employees;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database;
using Database.Getters;
using GuiShared.Device.Login;
using static GuiShared.Events;
using ToolControlDevice.StateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Audit
{
    /// <summary>
    /// Subclasses implement BeginDeviceSpecificAudit and report back through
    /// OnDeviceSpecificAuditSuccess. The owner's callback runs after either a confirmed completion
    /// or a cancel.
    /// </summary>
    public abstract class AbstractAuditManager : AbstractOverlayVM, IAuditBadgeScanView, IDisposable
    {
        protected IDeviceInfo mDeviceInfo;
        /// <summary>
        /// False during the start round and true once the subclass reports success. It decides
        /// whether a matching badge scan begins the audit or confirms it, and ResetAuditProcess
        /// clears it.
        /// </summary>
        private bool mDeviceAuditCompleted = false;
        /// <summary>
        /// While true, OnBadgeScan drops every scan. ResetAuditProcess and CallBeginDeviceAudit set
        /// it, and it is cleared when audits are selected or the device audit succeeds.
        /// </summary>
        protected bool mIgnoreBadgeScans = false;
        /// <summary>
        /// Invoked after a confirmed completion or a cancel so the owner can continue.
        /// </summary>
        protected Action mCallback;

        /// <summary>
        /// Receives the selected audits sorted by GetSelectedAuditsInExecutionOrder. Badge scans
        /// are already ignored when this is called, so the implementation must call
        /// OnDeviceSpecificAuditSuccess to re-enable them for the confirmation round.
        /// </summary>
        protected abstract void BeginDeviceSpecificAudit(List<AuditScreenObject> auditsInExecutionOrder);

        #region Properties and Fields

        private bool mDualAuditors;
        /// <summary>
        /// True until every required badge is in. With dual auditors and only the primary scanned
        /// it stays true; with a single auditor it turns false as soon as the primary is scanned.
        /// The scanned-flag setters raise change notifications for it.
        /// </summary>
        public bool IsWaitingForBadgeScan => !PrimaryScanned || (DualAuditors && !SecondaryScanned);

        /// <summary>
        /// Set when audits are selected if any selected type requires two users. It governs whether
        /// a secondary badge is demanded in both rounds.
        /// </summary>
        public bool DualAuditors
        {
            get { return mDualAuditors; }
            private set { mDualAuditors = value; OnPropertyChanged(); }
        }

        public IStateManager HardwareLayer { get; }
        public string Title { get; }
        /// <summary>
        /// Filled in the constructor from the audit types for the current location, sorted by
        /// display name; the selection state lives on each wrapper.
        /// </summary>
        public List<SelectableScreenObject> AuditTypes { get; }

        private bool mAuditSelectionDone;
        public bool AuditSelectionDone
        {
            get { return mAuditSelectionDone; }
            private set { mAuditSelectionDone = value; OnPropertyChanged(); }
        }

        private EmployeeIdCardVM mPrimaryAuditorCard;
        public EmployeeIdCardVM PrimaryAuditorCard
        {
            get { return mPrimaryAuditorCard; }
            private set { if (mPrimaryAuditorCard != value) { mPrimaryAuditorCard = value; OnPropertyChanged(); } }
        }
        
        private string mBadgeScanTitle;
        public string BadgeScanTitle
        {
            get { return mBadgeScanTitle; }
            private set { mBadgeScanTitle = value; OnPropertyChanged(); }
        }

        private bool mPrimaryScanned;
        public bool PrimaryScanned
        {
            get { return mPrimaryScanned; }
            private set { if (mPrimaryScanned != value) { mPrimaryScanned = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsWaitingForBadgeScan)); } }
        }

        private EmployeeIdCardVM mSecondaryAuditorCard;
        public EmployeeIdCardVM SecondaryAuditorCard
        {
            get { return mSecondaryAuditorCard; }
            private set { if (mSecondaryAuditorCard != value) { mSecondaryAuditorCard = value; OnPropertyChanged(); } }
        }

        private bool mSecondaryScanned;
        public bool SecondaryScanned
        {
            get { return mSecondaryScanned; }
            private set { if (mSecondaryScanned != value) { mSecondaryScanned = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsWaitingForBadgeScan)); } }
        }

        private bool mShowUserDirections;
        public bool ShowUserDirections
        {
            get { return mShowUserDirections; }
            protected set { if (mShowUserDirections != value) { mShowUserDirections = value; OnPropertyChanged(); } }
        }
        
        private bool mEnableAuditRestart;
        /// <summary>
        /// Subclasses turn this on to allow RestartAuditCommand, whose CanExecute reads it.
        /// </summary>
        public bool EnableAuditRestart
        {
            get { return mEnableAuditRestart; }
            protected set { if (mEnableAuditRestart != value) { mEnableAuditRestart = value; OnPropertyChanged(); } }
        }

        public string UserDirections
        {
            get { return mUserDirections; }
            protected set { mUserDirections = value; OnPropertyChanged(); }

        }

        private string mUserDirections = string.Empty;

        private string mNoAuditsText;
        public string NoAuditsText
        {
            get { return mNoAuditsText; }
            set { mNoAuditsText = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Shows the text and also publishes it with the Invalid sound, so it is spoken as well as
        /// displayed.
        /// </summary>
        protected void UserDirectionsSetAndSpeak(string userDirections)
        {
            UserDirections = userDirections;
            mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>()
                .Publish(new SoundInfo(SoundFiles.Invalid, userDirections));
        }

        public AbstractAuditManager(IDeviceInfo deviceInfo, Action onAuditCompleted) : base(deviceInfo)
        {
            mDeviceInfo = deviceInfo;
            mCallback = onAuditCompleted;
            Title = GUIStrings.Select + ": " + GUIStrings.AuditTypes;
            HardwareLayer = mDeviceInfo.HardwareLayer;

            // The Started entry is written before any audit type is chosen, so a later cancel
            // pairs it with a Failed entry.
            mDeviceInfo.SaveEventLogToDatabase(AuditLogBuilder.Started(mDeviceInfo.EventInfo));

            mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AuditIsAboutToBegin));

            var auditorCard = new EmployeeIdCardVM(mDeviceInfo, null);
            PrimaryAuditorCard = auditorCard;
            using (var connection = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                connection.Open();
                // Filters by CurrentLocation, whereas the permission check and the execution
                // ordering later use DeviceLocation.
                AuditTypes = new WcfAuditTypeGetter(connection).FilterByLocation(mDeviceInfo.CurrentLocation.Id)
                    .OrderBy(a => a.DisplayName).Select(x => new SelectableScreenObject(new AuditScreenObject(x )))
                    .ToList();
            }

            // Null hides the empty-list message; the text is set only when the location has no
            // audit types.
            NoAuditsText = AuditTypes.Count > 0 ? null : GUIStrings.NoAuditText;

            // The primary card shows the logged-in employee, and ProcessPrimaryBadgeScan compares
            // scans against CurrentEmployee.
            PrimaryAuditorCard.ChangeSelectionId(mDeviceInfo.CurrentEmployee.Id);

            // Puts every flag into the selection state, which includes ignoring scans until audits
            // are chosen.
            ResetAuditProcess();
            mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Audit);

            // Routes login badge scans to OnBadgeScan. Dispose publishes the matching request with
            // false and no handler.
            mDeviceInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, "AbstractAuditManager", "Device audit manager", OnBadgeScan));

            CancelCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.AuditManagerCancelCommand, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => CancelCommandExecute()
            };
            RestartAuditCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory,
                ConditionLocations.AuditManagerRestartCommand, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = x => EnableAuditRestart,
                ExecuteDelegate = x => ResetAuditProcess()
            };
            // Enabled only when at least one audit type is selected.
            AuditsSelectedCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory,
                ConditionLocations.AuditManagerAuditsSelectedCommand, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = x => AuditTypes.Any(a => a.IsSelected),
                ExecuteDelegate = x => AuditsSelectedCommandExecute()
            };
        }

        private void ResetAuditProcess()
        {
            // This is only true when called through RestartAuditCommand, because the constructor
            // runs this before any subclass can set the flag.
            if (EnableAuditRestart)
            {
                Log.Write("User requested audit restart");
            }
            EnableAuditRestart = false;
            ShowUserDirections = false;
            PrimaryScanned = false;
            SecondaryScanned = false;
            DualAuditors = false;
            // Scans stay ignored until OnAuditsSelected, so a badge presented during selection
            // cannot start an audit.
            mIgnoreBadgeScans = true;
            // A fresh secondary card discards any second auditor from the previous attempt, so the
            // next round must choose one again.
            SecondaryAuditorCard = new EmployeeIdCardVM(mDeviceInfo, null);
            AuditSelectionDone = false;
            mDeviceAuditCompleted = false;
        }

        private void AuditsSelectedCommandExecute()
        {
            OnAuditsSelected();
        }

        protected virtual void OnAuditsSelected()
        {
            // For example, selecting one single-user type and one dual-user type makes the whole
            // audit need two auditors.
            DualAuditors = AuditTypes.Any(at => at.IsSelected && ((AuditScreenObject)at.WrappedScreenObject).AuditType.DualUser);
            BadgeScanTitle = GUIStrings.Audit + ": " + GUIStrings.Start;
            mIgnoreBadgeScans = false;
            AuditSelectionDone = true;
            mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ScanYourBadgeToBeginAudit));
        }

        private void OnBadgeScan(UserScanData scanData)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.AuditManagerBadgeScanBackgroundTask, mDeviceInfo, () =>
            {
                // Checked inside the background task, so a scan queued before the flag changed
                // still sees its current value.
                if (mIgnoreBadgeScans)
                {
                    return;
                }

                bool[] employeePermissions = BadgeScanHelpers.BadgePermissionCheck(mDeviceInfo, scanData, mDeviceInfo.DeviceLocation.Id, out WcfEmployee employee);

                if (employee == null)
                {
                    // PrimaryScanned picks the wording and the re-prompt. Before the primary scan
                    // it asks the user to scan to begin; after it, it asks for the second
                    // officer's badge.
                    Log.Write("Badge not found in the database for " + (PrimaryScanned ? "Secondary" : "Primary") + " auditor badge scan.");
                    new TimedTextOverlayVM(GUIStrings.Audit, GUIStrings.Invalid + ": " + GUIStrings.Badge, mDeviceInfo, 3).Launch();
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.InvalidBadge));
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(PrimaryScanned ? SoundFiles.PleasePresentYourStampingOfficersBadgeForAudit : SoundFiles.ScanYourBadgeToBeginAudit));
                    return;
                }

                // In each round the primary badge is taken first, and a second badge is only
                // considered after it.
                if (!PrimaryScanned)
                {
                    ProcessPrimaryBadgeScan(scanData);
                    return;
                }

                // Scans that arrive when no badge is awaited fall through and are dropped.
                if (!SecondaryScanned && DualAuditors)
                {
                    ProcessSecondaryBadgeScan(scanData, employee, employeePermissions);
                }
            } );
        }

        private void ProcessPrimaryBadgeScan(UserScanData scanData)
        {
            // The badge must belong to the logged-in employee. The first callback handles a match
            // and the second a mismatch.
            AbstractLogInPermissionChecker.BadgeMatchesEmployee(mDeviceInfo, mDeviceInfo.CurrentEmployee, scanData,
                () =>
                {
                    Log.Write("Primary auditor badge scanned");
                    PrimaryScanned = true;
                    // With two auditors, the primary scan only records itself and prompts for the
                    // second badge. The secondary scan then starts or confirms the audit.
                    if (DualAuditors)
                    {
                        mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PleasePresentYourStampingOfficersBadgeForAudit));
                        return;
                    }

                    // With a single auditor, this scan starts the device audit in the first round
                    // and finishes the audit in the confirmation round.
                    if (!mDeviceAuditCompleted)
                    {
                        CallBeginDeviceAudit();
                        return;
                    }

                    PostConfirmationCleanup();
                }, () =>
                {
                    Log.Write("Badge does not match primary auditor badge.");
                    new TimedTextOverlayVM(GUIStrings.Audit, GUIStrings.ScanBadge + ": " + GUIStrings.PrimaryAuditor, mDeviceInfo, 3).Launch();
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.InvalidBadge));
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ScanYourBadgeToBeginAudit));
                } );
        }

        private void ProcessSecondaryBadgeScan(UserScanData scanData, WcfEmployee employee, bool[] employeePermissions)
        {
            // The start round chooses the second auditor here; in the confirmation round the same
            // person must scan again.
            if (!mDeviceAuditCompleted)
            {
                // The permission array is indexed by the Permissions enum, and a null array counts
                // as no permission.
                if (employeePermissions == null || !employeePermissions[(int)Permissions.ApproveAudit])
                {
                    Log.Write("Employee does not have audit permission for secondary auditor badge scan.");
                    new TimedTextOverlayVM(GUIStrings.Audit, GUIStrings.PermissionError, mDeviceInfo, 3).Launch();
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.InvalidBadge));
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PleasePresentYourStampingOfficersBadgeForAudit));
                    return;
                }

                // The callbacks are inverted compared with the primary check: a match with the
                // primary auditor is the rejection, and any other badge is accepted.
                AbstractLogInPermissionChecker.BadgeMatchesEmployee(mDeviceInfo, PrimaryAuditorCard.Employee, scanData,
                    () =>
                    {
                        Log.Write("Secondary auditor cannot be the same as the primary auditor.");
                        new TimedTextOverlayVM(GUIStrings.Audit, GUIStrings.Badge + ": " + GUIStrings.AlreadyInUse, mDeviceInfo, 3).Launch();
                        mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.InvalidBadge));
                        mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PleasePresentYourStampingOfficersBadgeForAudit));
                    }, () =>
                    {
                        Log.Write("Secondary auditor badge scanned (" + employee.DisplayName + ")");
                        SecondaryAuditorCard.ChangeSelectionId(employee.Id);
                        SecondaryScanned = true;
                        // Records who acted as second user before the device audit starts.
                        mDeviceInfo.SaveEventLogToDatabase(AuditLogBuilder.SecondUser(mDeviceInfo.EventInfo, employee.Id));
                        CallBeginDeviceAudit();
                    });
                return;
            }

            // In the confirmation round, only the employee stored on SecondaryAuditorCard is
            // accepted.
            AbstractLogInPermissionChecker.BadgeMatchesEmployee(mDeviceInfo, SecondaryAuditorCard.Employee, scanData,
                () =>
                {
                    Log.Write("Secondary auditor badge scan confirmed");
                    SecondaryScanned = true;
                    PostConfirmationCleanup();
                }, () =>
                {
                    Log.Write("Badge does not match secondary auditor badge.");
                    new TimedTextOverlayVM(GUIStrings.Audit, GUIStrings.ScanBadge + ": " + GUIStrings.SecondaryAuditor, mDeviceInfo, 3).Launch();
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.InvalidBadge));
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PleasePresentYourStampingOfficersBadgeForAudit));
                } );
        }

        protected void CallBeginDeviceAudit()
        {
            // Clears both scanned flags so the confirmation round after the device audit needs
            // fresh scans, and blocks scans until OnDeviceSpecificAuditSuccess.
            mIgnoreBadgeScans = true;
            PrimaryScanned = false;
            SecondaryScanned = false;
            BeginDeviceSpecificAudit(GetSelectedAuditsInExecutionOrder());
        }

        protected List<AuditScreenObject> GetSelectedAuditsInExecutionOrder()
        {
            // Sorting on booleans puts false before true, so the descending sort puts
            // individual-tool confirmation audits first; among equals, audits not assuming
            // confirm-active come first. Example: A(individual, assume), B(neither), C(assume
            // only) gives A, B, C. LINQ sorting is stable, so ties keep display-name order.
            return AuditTypes.Where(x => x.IsSelected).Select(y => y.WrappedScreenObject as AuditScreenObject)
                .OrderByDescending(a => a.AuditType.IsIndividualToolConfirmation(mDeviceInfo.DeviceLocation.LocationType)).ThenBy(a => a.AuditType.AssumeConfirmActive(mDeviceInfo.DeviceLocation.LocationType)).ToList();
        }

        protected void OnDeviceSpecificAuditSuccess()
        {
            // Opens the confirmation round. PrimaryScanned was cleared in CallBeginDeviceAudit, so
            // the primary badge is asked for again.
            mDeviceAuditCompleted = true;
            BadgeScanTitle = GUIStrings.Audit + ": " + GUIStrings.Complete;
            mIgnoreBadgeScans = false;
            mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ScanYourBadgeToBeginAudit));
        }

        protected virtual void PostConfirmationCleanup()
        {
            // Close(true) shows the success overlay and disposes, which restores normal mode
            // before the Completed entry is logged and the callback runs.
            Close(true);
            mDeviceInfo.SaveEventLogToDatabase(AuditLogBuilder.Completed(mDeviceInfo.EventInfo));
            mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AuditIsSuccessful));
            mCallback?.Invoke();
        }

        #endregion Properties and Fields

        #region Cancel Command

        public ICommand CancelCommand { get; }
        public ICommand RestartAuditCommand { get; }
        public ICommand AuditsSelectedCommand { get; }

        /// <summary>
        /// Also reached through Close(false). Dispose runs after the callback, so the callback
        /// still sees the scan routing and audit mode in place.
        /// </summary>
        protected virtual void CancelCommandExecute()
        {
            mDeviceInfo.SaveEventLogToDatabase(AuditLogBuilder.Failed(mDeviceInfo.EventInfo, GUIStrings.Audit + ": " + GUIStrings.Cancelled));
            mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AuditHasBeenCanceled));
            mCallback?.Invoke();
            Dispose();
        }

        #endregion

        protected void Close(bool success)
        {
            if (success)
            {
                new TimedTextOverlayVM(GUIStrings.Audit, GUIStrings.Success, mDeviceInfo, 3).Launch();
                Dispose();
                return;
            }

            CancelCommandExecute();
        }

        public virtual void Dispose()
        {
            OnFinished();
            // The cards are nulled after disposal, and the setters raise change notifications so
            // bound views drop them.
            PrimaryAuditorCard?.Dispose();
            PrimaryAuditorCard = null;
            SecondaryAuditorCard?.Dispose();
            SecondaryAuditorCard = null;
            // Releases the scan routing taken in the constructor and returns the device to normal
            // operating mode.
            mDeviceInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, "AbstractAuditManager", "Device audit manager", null));
            mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
        }

        /// <summary>
        /// Carries a single flag stating whether confirmations are complete; it cannot change after
        /// construction.
        /// </summary>
        public class AuditStateUpdate
        {
            public bool ConfirmationsComplete { get; }

            public AuditStateUpdate(bool confirmationComplete)
            {
                ConfirmationsComplete = confirmationComplete;
            }
        }
    }
}
