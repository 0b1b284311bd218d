/*
 * Wraps one tool status record from the service, together with its status type and the employee
 * who applied it, as a bindable row whose pending edit is tracked by a private state machine
 * (NoChange, Adding, Clearing, Deleting). Every assignment to CurrentState recomputes IsActive,
 * IsChanged, IsDeleted and IsLocked and then invokes the ToolStatusChange callback. IsActive in
 * turn recomputes the alert, audio-warning and managed-out-of-box flags from the status type's
 * behavior. The clear, cancel and restore commands run their state changes as background tasks,
 * and WcfUpdate turns the current state into the update object. Extension methods find, add or
 * reactivate displays in a collection and refresh CanClear from a permission array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public class ToolStatusDisplay : NotifyPropertyChangedBase, IToolStatusDisplay
    {
        /// <summary>
        /// Status types whose rows never count as changed, matched against StatusType.Id.
        /// CurrentState still moves for them, but IsChanged stays false, so RestoreCommand can
        /// never execute and IsLocked reduces to !CanClear.
        /// </summary>
        private static readonly List<int> mDoNotUpdateStatusTypes = new List<int>
        {
            (int)ToolStatuses.OwnershipIssue,
            (int)ToolStatuses.OwnershipOk,
            (int)ToolStatuses.InactivationRequest,
            (int)ToolStatuses.RepairUnrepairable,
            (int)ToolStatuses.NotInSmartStation,
            (int)ToolStatuses.NotInUse,
            (int)ToolStatuses.ToolDiagnosticsRequest
        };

        #region Statuc Condition View

        private bool mIsStatusAlerted;
        /// <summary>
        /// Set only through RefreshIsStatusAlerted. A change re-derives
        /// StatusConditionViewCondition from this flag and ToolIsManagedOutOfBox.
        /// </summary>
        public bool IsStatusAlerted
        {
            get { return mIsStatusAlerted; }
            private set
            {
                if (mIsStatusAlerted != value)
                {
                    mIsStatusAlerted = value;
                    OnPropertyChanged("IsStatusAlerted");
                    UpdateStatusConditionViewCondition();
                }
            }
        }

        private bool mToolIsManagedOutOfBox;
        /// <summary>
        /// Like IsStatusAlerted, a change recomputes StatusConditionViewCondition, so the two flags
        /// together pick the condition view.
        /// </summary>
        public bool ToolIsManagedOutOfBox
        {
            get { return mToolIsManagedOutOfBox; }
            set
            {
                if (mToolIsManagedOutOfBox != value)
                {
                    mToolIsManagedOutOfBox = value;
                    OnPropertyChanged("ToolIsManagedOutOfBox");
                    UpdateStatusConditionViewCondition();
                }
            }
        }

        private ConditionViewTypes mStatusConditionViewCondition;
        public ConditionViewTypes StatusConditionViewCondition
        {
            get { return mStatusConditionViewCondition; }
            private set
            {
                if (value != mStatusConditionViewCondition)
                {
                    mStatusConditionViewCondition = value;
                    OnPropertyChanged("StatusConditionViewCondition");
                }
            }
        }

        private void RefreshIsStatusAlerted()
        {
            // An alert needs the row to be active (any state but Clearing) and the type's behavior
            // to request alerts. This runs from the IsActive setter on every state assignment.
            IsStatusAlerted = mIsActive &&
                              StatusTypeBehaviorsHelper.GetGenerateAlert(StatusType.Behavior);
        }

        private void UpdateStatusConditionViewCondition()
        {
            StatusConditionViewCondition = ConditionViewHelper.UpdateConditionView(IsStatusAlerted, ToolIsManagedOutOfBox);
        }

        #endregion

        [ExcludeFromMatchTest]
        public Action<ToolStatusDisplay> ToolStatusChange { get; set; }

        public WcfToolStatus ToolStatus { get; }
        public WcfEmployee Employee { get; }
        public WcfStatusType StatusType { get; }
        public StatusLogReasons LogReason { get; }

        #region Can Clear

        private bool mCanClear;
        public bool CanClear
        {
            get { return mCanClear; }
            set
            {
                if (value != mCanClear)
                {
                    mCanClear = value;
                    OnPropertyChanged("CanClear");
                    RefreshIsLocked();
                }
            }
        }

        #endregion

        #region Current State (IsActive, IsChanged, ....)

        /// <summary>
        /// Adding marks a display created new (ActivateStatus passes adding = true). Clearing is
        /// reached only from NoChange, and Deleting only from Adding.
        /// </summary>
        enum State
        {
            NoChange,
            Adding,
            Clearing,
            Deleting
        }

        // -Current State------------------------------v
        private State mCurrentState;
        private State CurrentState
        {
            get { return mCurrentState; }
            // The derived flags and the callback run even when the value is unchanged. The
            // constructor relies on this: assigning NoChange matches the field's default and would
            // otherwise leave IsActive false. IsChanged must be assigned before RefreshIsLocked
            // reads it.
            set
            {
                if (mCurrentState != value)
                {
                    mCurrentState = value;
                }

                IsActive = CurrentState != State.Clearing;
                IsChanged = CurrentState != State.NoChange && !mDoNotUpdateStatusTypes.Contains(StatusType.Id);
                IsDeleted = CurrentState == State.Deleting;
                RefreshIsLocked();
                // During construction this is still null, because object initializers run after
                // the constructor, so ActivateStatus makes the first notification for a new
                // display itself.
                ToolStatusChange?.Invoke(this);
            }
        }

        private bool mIsActive;
        public bool IsActive
        {
            get { return mIsActive; }
            // The three behavior-driven flags are recomputed on every assignment, not only on a
            // change, because CurrentState's setter always assigns this property.
            private set
            {
                if (mIsActive != value)
                {
                    mIsActive = value;
                    OnPropertyChanged("IsActive");
                }
                RefreshIsStatusAlerted();
                IsAudioWarned = mIsActive && StatusTypeBehaviorsHelper.GetGenerateWarning(StatusType.Behavior);
                IsManagedOutOfBox = mIsActive && StatusTypeBehaviorsHelper.GetHideToolStatus(StatusType.Behavior);
            }
        }

        private bool mIsManagedOutOfBox;
        public bool IsManagedOutOfBox
        {
            get { return mIsManagedOutOfBox; }
            private set
            {
                if (mIsManagedOutOfBox != value)
                {
                    mIsManagedOutOfBox = value;
                    OnPropertyChanged("IsManagedOutOfBox");
                }
            }
        }

        private bool mIsChanged;
        public bool IsChanged
        {
            get { return mIsChanged; }
            private set
            {
                if (mIsChanged != value)
                {
                    mIsChanged = value;
                    OnPropertyChanged("IsChanged");
                }
            }
        }

        private bool mIsDeleted;
        public bool IsDeleted
        {
            get { return mIsDeleted; }
            private set
            {
                if (mIsDeleted != value)
                {
                    mIsDeleted = value;
                    OnPropertyChanged("IsDeleted");
                }
            }
        }

        /// <summary>
        /// It raises no change notification; readers see the value computed at the last state
        /// assignment.
        /// </summary>
        public bool IsAudioWarned { get; private set; }

        private bool mIsLocked;
        public bool IsLocked
        {
            get { return mIsLocked; }
            private set
            {
                if (mIsLocked != value)
                {
                    mIsLocked = value;
                    OnPropertyChanged("IsLocked");
                }
            }
        }

        private void RefreshIsLocked()
        {
            // The row is locked when it is unchanged and the user may not clear it, or when a
            // protected type has a pending active change. Example: a newly added protected status
            // is Adding, so IsActive and IsChanged are true and it locks; a stored status the user
            // cannot clear also locks.
            IsLocked = (!IsChanged && !CanClear) || (StatusType.Protected && IsActive && IsChanged);
        }
        // -End Current State--------------------------^

        #endregion

        public WcfToolStatusUpdate WcfUpdate
        {
            get
            {
                // Only Clearing sets the clear flag; Adding, Deleting and NoChange all send false.
                // The employee id is null when no employee was given.
                var updt = new WcfToolStatusUpdate(ToolStatus, Employee?.Id, LogReason, CurrentState == State.Clearing);
                return updt;
            }
        }

        public ToolStatusDisplay(WcfToolStatus toolStatus,
                                        WcfStatusType statusType,
                                        WcfEmployee employee,
                                        bool adding = false,
                                        StatusLogReasons reason = StatusLogReasons.Normal)
        {
            LogReason = reason;
            ToolStatus = toolStatus;
            StatusType = statusType;
            Employee = employee;
            // This runs before the commands exist and before any ToolStatusChange callback can be
            // assigned.
            CurrentState = (adding) ? State.Adding : State.NoChange;

            // Each command hands its action to
            // BaseThreadHelper.BackgroundTaskWithExceptionLoggingAsync. CanExecute is evaluated
            // directly from the current flags.
            ClearCommand = new SimpleCommand()
            {
                ExecuteDelegate = x => BaseThreadHelper.BackgroundTaskWithExceptionLoggingAsync(Clear),
                CanExecuteDelegate = x => ClearCommandCanExecute()
            };
            CancelCommand = new SimpleCommand()
            {
                ExecuteDelegate = x => BaseThreadHelper.BackgroundTaskWithExceptionLoggingAsync(CancelCommandExecute),
                CanExecuteDelegate = x => CancelCommandCanExecute()
            };
            RestoreCommand = new SimpleCommand()
            {
                ExecuteDelegate = x => BaseThreadHelper.BackgroundTaskWithExceptionLoggingAsync(RestoreCommandExecute),
                CanExecuteDelegate = x => RestoreCommandCanExecute()
            };

        }

        public ToolStatusDisplay(WcfToolStatusDisplay toolStatusDisplay, 
                                     bool adding = false,
                                     StatusLogReasons reason = StatusLogReasons.Normal)
            : this(toolStatusDisplay.ToolStatus, toolStatusDisplay.StatusType, toolStatusDisplay.Employee, adding, reason)
        {
        }

        /// <summary>
        /// Called when a status has been set to "clear" but there's now an ownership issue, etc. 
        /// and so you need something alerted to the tech
        /// </summary>
        public void Reactivate()
        {
            // Only a pending clear is undone; Adding and Deleting rows are left as they are.
            if (CurrentState == State.Clearing)
            {
                CurrentState = State.NoChange;
            }
        }

        public void Clear()
        {
            // Clearing a stored status marks it Clearing, while clearing a just-added one moves it
            // to Deleting. Clearing and Deleting rows are left unchanged.
            switch (CurrentState)
            {
                case State.NoChange:
                    CurrentState = State.Clearing;
                    break;
                case State.Adding:
                    CurrentState = State.Deleting;
                    break;
            }
        }

        private bool ClearCommandCanExecute()
        {
            // This is offered only for an untouched, active row the user may clear, which means
            // NoChange for ordinary types. For do-not-update types IsChanged stays false, so it is
            // also offered while Adding or Deleting.
            return (CanClear && !IsChanged && IsActive);
        }

        public ICommand ClearCommand { get; }

        public void Undo()
        {
            // For an added row this does the same as Clear, but it turns a pending clear back into
            // NoChange. NoChange and Deleting rows are left alone.
            switch (CurrentState)
            {
                case State.Adding:
                    CurrentState = State.Deleting;
                    break;
                case State.Clearing:
                    CurrentState = State.NoChange;
                    break;
            }
        }

        private void CancelCommandExecute()
        {
            if (CurrentState == State.Adding)
            {
                CurrentState = State.Deleting;
            }
        }

        /// <summary>
        /// It is executable while the row is changed, active and unprotected, which means Adding or
        /// Deleting for ordinary types, but only Adding is acted on.
        /// </summary>
        private bool CancelCommandCanExecute()
        {
            return (IsChanged && IsActive && !StatusType.Protected);
        }

        public ICommand CancelCommand { get; }

        private void RestoreCommandExecute()
        {
            if (CurrentState == State.Clearing)
            {
                CurrentState = State.NoChange;
            }
        }

        private bool RestoreCommandCanExecute()
        {
            // For ordinary types this is exactly the Clearing state, the only state in which
            // IsActive is false.
            return (IsChanged && !IsActive);
        }

        public ICommand RestoreCommand { get; }

        #region smart station UI

        /// <summary>
        /// This reads the stored ToolStatus.StatusID as a ToolStatuses value, not StatusType.Id.
        /// </summary>
        public bool SupportsDeviceDiagnostics => ((ToolStatuses)ToolStatus.StatusID).SupportsDeviceDiagnostics();

        #endregion

        public string GetStatusDescriptionString()
        {
            // ActivateStatus stores DateTime.UtcNow here, so the time is converted before
            // formatting. A null Employee interpolates as an empty string.
            var localTime = ToolStatus.DateApplied.ToLocalTime();
            return $"{StatusType.NameText} {Employee} {localTime.ToShortDateString()} {localTime.ToShortTimeString()}";
        }


        public void UserNotesUpdate(string userNotes)
        {
            // Blank or whitespace notes are stored as null; if no notes exist yet, there is
            // nothing to change.
            if (string.IsNullOrWhiteSpace(userNotes))
            {
                if (ToolStatus.Data?.UserNotes == null)
                {
                    return;
                }

                userNotes = null;
            }

            // Data is null here only with non-blank notes, because blank input with null Data
            // returned above.
            if (ToolStatus.Data == null)
            {
                ToolStatus.DataSerialized = WcfToolStatus.SerializeToolStatusData(
                    new ToolStatusData()
                        {
                            UserNotes = userNotes
                        });
                
            }
            else if (ToolStatus.Data.UserNotes != userNotes)
            {
                ToolStatus.Data.UserNotes = userNotes;
                ToolStatus.DataSerialized = WcfToolStatus.SerializeToolStatusData(ToolStatus.Data);
            }
            else
            {
                // Identical notes leave IsChanged and the notifications untouched.
                return;
            }

            // IsChanged is set directly, not through CurrentState, so IsLocked is not recomputed.
            // The next CurrentState assignment derives IsChanged from the state again.
            IsChanged = true;
            // The notification passes the method's name as the property name.
            OnPropertyChanged(nameof(UserNotesUpdate));
        }
    }
    
    public static class ToolStatusDisplayExtensionMethods
    {
        /// <summary>
        /// Matches on ToolStatus.StatusID and returns the first match, or null when there is none.
        /// </summary>
        public static ToolStatusDisplay Get(this IEnumerable<ToolStatusDisplay> statuses, ToolStatuses statusType)
        {
            return statuses.FirstOrDefault(ts => ts.ToolStatus.StatusID == (int)statusType);
        }

        public static ToolStatusDisplay ActivateStatus(this ICollection<ToolStatusDisplay> statuses,
                                                           ToolStatuses statusType,
                                                           int toolId,
                                                           IEnumerable<WcfStatusType> statusTypes,
                                                           Action<ToolStatusDisplay> statusChangeCallback,
                                                           WcfEmployee emp = null,
                                                           int? info = null,
                                                           StatusLogReasons reason = StatusLogReasons.Normal)
        {
            // An existing display is reused rather than adding a second one for the same type.
            // Reactivate undoes a pending clear and fires the callback through CurrentState.
            var statusDisplay = statuses.Get(statusType);
            if (statusDisplay == null)
            {
                // The type must appear in statusTypes, or First throws InvalidOperationException.
                // The new record is dated now in UTC, carries info and the employee id, has no
                // data, and starts in Adding.
                statusDisplay = new ToolStatusDisplay(new WcfToolStatus(toolId, (int) statusType, DateTime.UtcNow, info, emp?.Id, null), statusTypes.First(st => st.Id == (int)statusType), emp, true, reason)
                {
                    ToolStatusChange = statusChangeCallback
                };
                statuses.Add(statusDisplay);
                // This is invoked by hand because the constructor's state assignment ran before
                // ToolStatusChange was set.
                statusChangeCallback(statusDisplay);
            }
            else
            {
                statusDisplay.Reactivate();
            }
            return statusDisplay;
        }

        public static void RefreshCanClear(this IEnumerable<ToolStatusDisplay> statuses, bool[] permissions, int? currentEmpId)
        {
            // A null permissions array denies everything; the array is indexed by Permissions
            // values.
            bool overwritePermission = permissions?[(int)Permissions.ToolStatusCanChangeForOtherUserIssuedTool] ?? false;

            foreach (var statusDisplay in statuses)
            {
                // Per-type clear permissions are consecutive from ToolStatusClear01: status type
                // Id 1 uses ToolStatusClear01 itself, and Id 3 uses ToolStatusClear01 + 2.
                bool statusPermission = permissions?[(int) Permissions.ToolStatusClear01 + statusDisplay.StatusType.Id - 1] ?? false;
                // Without the overwrite permission, a user may clear only statuses whose
                // EmployeeID equals currentEmpId. Setting CanClear also refreshes IsLocked.
                statusDisplay.CanClear = statusPermission &&
                                         (overwritePermission ||
                                          statusDisplay.ToolStatus.EmployeeID == currentEmpId);
            }
        }
    }
}
