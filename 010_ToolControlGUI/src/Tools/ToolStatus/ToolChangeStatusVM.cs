/*
 * Holds the status panel for one selected tool and applies the user's status choices to that
 * tool's ToolDisplay. ChangeTool sets the permission array, the login flag and the tool, and
 * CreateViews rebuilds the collection views. Choosing a status type sets, undoes or clears that
 * status according to its current state, the tool's issue state and the user's set and clear
 * permissions. Commands open AddStatusOverlayVM with this view model as the source of statuses, a
 * diagnostics overlay with the device serial read from the database, and a keyboard overlay for
 * editing notes, each guarded by its own rules.
 */
using Common;
using GuiShared;
using GuiShared.Diagnostics;
using GuiShared.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlSystem.LocalizedText.GUIStrings;

namespace ToolControlGUI.Tools.ToolStatus
{
    public class ToolChangeStatusVM : AbstractToolStatusControlVM
    {
        /// <summary>
        /// May be null, since the constructor defaults it; it is passed to the overlay unchanged.
        /// </summary>
        private ToolIdCardVM mToolIdCard;
        private bool mUserIsLoggedIn;
        private ToolDisplay mSelectedToolDisplay;
        private AddStatusOverlayVM mAddStatusOverlayVM;

        /// <summary>
        /// A null cache passes null status types to the base.
        /// </summary>
        public ToolChangeStatusVM(IDisplayManagerInfo info, Database.DisplayClasses.ToolDisplayCache infoCache, ToolIdCardVM toolIdCard = null) :
            base(info, infoCache?.StatusTypes)
        {
            mToolIdCard = toolIdCard;

            AddStatusCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ToolChangeStatusVM_AddStatus, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => { return AddStatusCommandCanExecute(); },
                ExecuteDelegate = (x) => { AddStatusCommandExecute(); }
            };

            DiagnosticsCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ToolChangeStatusVM_Diagnostics, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => { return DiagnosticsCommandCanExecute(); },
                ExecuteDelegate = (x) => { DiagnosticsCommandExecute(x); }
            };

            EditCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ToolChangeStatusVM_Edit, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => EditCommandCanExecute(x),
                ExecuteDelegate = (x) => EditCommandExecute(x)
            };
        }

        /// <summary>
        /// Permissions and the login flag are assigned before the tool, so they are already in
        /// place when the SelectedToolDisplay change is announced.
        /// </summary>
        public void ChangeTool(ToolDisplay newTool, bool[] userPermissions)
        {
            mPermissions = userPermissions;
            // Logged in means the current employee is anyone other than the locked default
            // employee.
            UserIsLoggedIn = Info.CurrentEmployee.Id != EmployeeDefaults.EmployeeLocked.Id;
            SelectedToolDisplay = newTool;
        }

        public bool UserIsLoggedIn
        {
            get => mUserIsLoggedIn;
            set
            {
                mUserIsLoggedIn = value;
                OnPropertyChanged("UserIsLoggedIn");
            }
        }

        public ToolDisplay SelectedToolDisplay
        {
            get => mSelectedToolDisplay;
            private set
            {
                mSelectedToolDisplay = value;
                OnPropertyChanged("SelectedToolDisplay");
            }
        }

        /// <summary>
        /// Null while no tool is selected.
        /// </summary>
        public override ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection => SelectedToolDisplay?.ToolStatusesCollection;

        /// <summary>
        /// Each view raises its change notice right after it is built, so bindings pick up the new
        /// instance.
        /// </summary>
        public void CreateViews()
        {
            CreateToolStatusesCollectionViewSource();
            OnPropertyChanged("ToolStatusesCollectionView");
            CreateAvailableStatusTypesCollectionView();
            OnPropertyChanged("AvailableStatusTypesCollectionView");
        }

        protected override bool IsStatusTypeSupported(WcfStatusType statusType)
        {
            if(SelectedToolDisplay == null)
            {
                return false;
            }

            // Both values are used as bit flags, and a type is supported when they share a bit:
            // for example 0b0110 & 0b0010 = 2, so it is supported. With no tool, no type is
            // supported.
            return (statusType.SupportedDevices & SelectedToolDisplay.ToolType) != 0;
        }

        protected override void OnStatusTypeSelected(IScreenObject screenObjectDisplay)
        {
            // First throws when the chosen id is not among mStatusTypes.
            WcfStatusType selectedStatusType = mStatusTypes.First(st => st.Id == screenObjectDisplay.Id);
            var (UserPermissionSet, UserPermissionClear) = GetStatusPermissions(selectedStatusType.Id);
            // The cases are checked in order: no status display means set it, a pending change is
            // undone, an active unchanged status is cleared, and anything else is only logged.
            ToolStatusDisplay selectedStatus = SelectedToolDisplay.GetToolStatusDisplay((ToolStatuses)selectedStatusType.Id);
            if (selectedStatus == null)
            {
                // The block on setting while the tool is present is checked before permissions, so
                // it applies even to users who may set.
                if (!SelectedToolDisplay.IsIssued && selectedStatusType.BlockSetPresent)
                {
                    new MessageOverlayVM($"{selectedStatusType.DisplayName}: {GUIStrings.PreventSetWhenPresent}", Info, null, 0, false, true).Launch();
                    return;
                }
                else if (UserPermissionSet)
                {
                    // When the type's IssueLockOut flags share a bit with the tool type, a warning
                    // dialog runs first and SetStatus happens only when the user confirms.
                    if ((selectedStatusType.IssueLockOut & SelectedToolDisplay.ToolType) != 0)
                    {
                        new DialogOverlayVM(GUIStrings.IssuedToolStatusLockoutSetStatusWarning, Info,
                            (r) => { if (r) { SetStatus(); } },
                            GUIStrings.Set, GUIStrings.Cancel).Launch();
                    }
                    else
                    {
                        SetStatus();
                    }
                }
                else
                {
                    Log.Write("User does not have permission to set status: " + selectedStatusType.LogInfo());
                    new MessageOverlayVM(GUIStrings.InsufficientPermissions, Info).Launch();
                }
            }
            else if (selectedStatus.IsChanged)
            {
                // Choosing a status with a pending change reverts it rather than clearing it, and
                // no permission is checked.
                selectedStatus.Undo();
            }
            else if (selectedStatus.IsActive)
            {
                if (UserPermissionClear)
                {
                    selectedStatus.Clear();
                }
                else
                {
                    Log.Write("User does not have permission to clear status: " + selectedStatusType.LogInfo());
                    new MessageOverlayVM(GUIStrings.InsufficientPermissions, Info).Launch();
                }
            }
            else
            {
                Log.Write("Unexpected: " + selectedStatus.ToolStatus.LogInfo());
            }

            // A local function that reassigns the captured selectedStatus; it is called directly
            // and from the dialog callback.
            void SetStatus()
            {
                selectedStatus = SelectedToolDisplay.ActivateStatus((ToolStatuses)screenObjectDisplay.Id, Info.CurrentEmployee);
            }
        }

        public override ICommand AddStatusCommand { get; }

        private void AddStatusCommandExecute()
        {
            // The plain add button opens the overlay outside save mode and without a finish
            // callback.
            AddStatusLaunch(false, null);
        }

        private bool AddStatusCommandCanExecute()
        {
            return true;
        }

        public void AddStatusLaunch(bool saveMode, System.Action<OverlayFinishTypes> onFinishedCallback)
        {
            // The overlay gets this view model, so its undo and snapshot work on this
            // SelectedToolDisplay.
            mAddStatusOverlayVM = new AddStatusOverlayVM(mInfo, this, mToolIdCard, saveMode, onFinishedCallback);
            mAddStatusOverlayVM.Launch();
        }

        public override ICommand DiagnosticsCommand { get; }

        private void DiagnosticsCommandExecute(object statusObject)
        {
            if (statusObject is ToolStatusDisplay status)
            {
                string deviceSerialNumber;
                // A fresh connection is opened and disposed around the lookup; when no device is
                // found or it has no serial, the generic Device text is shown instead.
                using (var con = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    con.Open();
                    WcfDevice device = new Database.Getters.WcfDeviceGetter(con).GetByToolId(status.ToolStatus.ToolID);
                    deviceSerialNumber = device?.SerialNumber ?? GUIStrings.Device;
                }

                new ServiceConnectDiagnosticsVM(Info, null, deviceSerialNumber, null, (ToolStatuses)status.StatusType.Id).Launch();
            }
        }

        private bool DiagnosticsCommandCanExecute()
        {
            // Needs a GUI type listed in the devices table and the DeviceServiceDiagnostics
            // permission; null permissions give false.
            if (mInfo.GuiType.IsInDevicesTable())
            {
                return mPermissions?[(int)Permissions.DeviceServiceDiagnostics] == true;
            }

            return false;
        }

        public override ICommand EditCommand { get; }

        private void EditCommandExecute(object statusObject)
        {
            if (statusObject is ToolStatusDisplay status && status.ToolStatus != null)
            {
                // The keyboard opens on the existing notes, or empty when the status has no data.
                new TouchScreenKeyboardOverlayVM(Info, TouchScreenKeyboardKeySets.FullKeyboard, GUIStrings.Edit + ": " + GUIStrings.UserNotes, status.ToolStatus.Data?.UserNotes,
                    (newNotes) =>
                    {
                        // A null result means the edit was cancelled, so nothing is stored or
                        // reported.
                        if (newNotes != null)
                        {
                            status.UserNotesUpdate(newNotes);
                            SelectedToolDisplay.ToolStatusChange(status);
                        }
                    },
                    256).Launch();

            }
        }

        private bool EditCommandCanExecute(object statusObject)
        {
            // Grants below apply only to an active status that carries ToolStatus data.
            if (!(statusObject is ToolStatusDisplay status) || status.ToolStatus == null)
            {
                return false;
            }

            if (!status.IsActive)
            {
                return false;
            }

            if (Info.CurrentEmployee != null)
            {
                // A tool issued to the current employee lets them edit every status on it,
                // including those set by others.
                if (SelectedToolDisplay.IsIssuedForEmployee(Info.CurrentEmployee.Id))
                {
                    // For status of others while checked out to you. Useful in case you check out tool that is locked out
                    return true;
                }

                if (status.Employee?.Id == Info.CurrentEmployee.Id)
                {
                    // For status you created
                    return true;
                }
            }

            if (mPermissions != null)
            {
                // User with all permission can add and edit any status
                if (mPermissions[(int)Permissions.ToolStatusCanChangeForOtherUserIssuedTool])
                {
                    return true;
                }

                // User with tool status tracking permission can add and edit any status
                if (mPermissions[(int)Permissions.ToolStatusSet01 - 1 + status.StatusType.Id] == true
                    || mPermissions[(int)Permissions.ToolStatusClear01 - 1 + status.StatusType.Id] == true)
                {
                    // But only if tool not issued (status not locked by checked out steps)
                    if (!SelectedToolDisplay.IsIssued)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
