/*
 * Shows an overlay where the user picks who receives notifications for one location, then builds
 * the new subscription from that choice. The constructor finds the source location, which is the
 * given one or the current location when null. It loads the employee and group choices for that
 * location and current employee in one short-lived connection, then wraps them in views on the UI
 * thread. AnswerCommand routes a bool to Answered. On save, Answered fills a WcfNotificationUpdate
 * from the two flags and selections and hands it to the callback. Both save and cancel end in
 * OnFinished.
 */
using Database;
using Database.DisplayClasses;
using Database.Update;
using GuiShared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.Notifications
{
    /// <summary>
    /// The result leaves through the constructor's callback, not a return value, so the caller sees
    /// nothing on cancel.
    /// </summary>
    public class AddNotificationVM : AbstractOverlayVM
    {
        /// <summary>
        /// Receives the built notification only on save; it may be null, which simply skips
        /// delivery.
        /// </summary>
        private readonly Action<WcfNotificationUpdate> mCallback;
        /// <summary>
        /// Null means the current location; both the constructor and Answered apply the same
        /// fallback to choose the id.
        /// </summary>
        private readonly WcfLocation mSourceLocation;

        private string mSourceLocationName;
        public string SourceLocationName
        {
            get { return mSourceLocationName; }
            set
            {
                mSourceLocationName = value;
                OnPropertyChanged("SourceLocationName");
            }
        }

        private bool mSendToEmployee;
        /// <summary>
        /// Raises a change only when the value differs; together with SendToGroup it decides which
        /// selections CanExecute requires.
        /// </summary>
        public bool SendToEmployee
        {
            get { return mSendToEmployee; }
            set
            {
                if (value != mSendToEmployee)
                {
                    mSendToEmployee = value;
                    OnPropertyChanged("SendToEmployee");
                }
            }
        }

        private bool mSendToGroup;
        /// <summary>
        /// False by default, so a group selection is needed only once this is switched on.
        /// </summary>
        public bool SendToGroup
        {
            get { return mSendToGroup; }
            set
            {
                if (value != mSendToGroup)
                {
                    mSendToGroup = value;
                    OnPropertyChanged("SendToGroup");
                }
            }
        }

        /// <summary>
        /// Assigned once in the constructor and never replaced.
        /// </summary>
        public ICommand AnswerCommand { get; }

        #region Employee DEST List
        /// <summary>
        /// Kept next to the view it produces, since the view is taken from its View after Source is
        /// set.
        /// </summary>
        private CollectionViewSource mDestEmployeesCollection;

        public ICollectionView DestEmployeesView { get; private set; }
        #endregion

        private ObjectProfilePicker mSelectedEmployee;
        /// <summary>
        /// The setter always notifies, even when the same item is set again.
        /// </summary>
        public ObjectProfilePicker SelectedEmployee
        {
            get { return mSelectedEmployee; }
            set
            {
                mSelectedEmployee = value;
                OnPropertyChanged("SelectedEmployee");
            }
        }

        #region Groups DEST List
        private CollectionViewSource mDestGroupsCollection;

        public ICollectionView DestGroupsView { get; private set; }
        #endregion

        private ObjectProfilePicker mSelectedGroup;
        public ObjectProfilePicker SelectedGroup
        {
            get { return mSelectedGroup; }
            set
            {
                mSelectedGroup = value;
                OnPropertyChanged("SelectedGroup");
            }
        }

        /// <summary>
        /// Does blocking database work before returning, so callers construct this off the UI
        /// thread or accept the wait.
        /// </summary>
        public AddNotificationVM(IDisplayManagerInfo info, Action<WcfNotificationUpdate> callback, WcfLocation location) : base(info)
        {
            mCallback = callback;
            mSourceLocation = location;
            // With location null this becomes Info.CurrentLocation.Id, and the name below follows
            // the same rule.
            int srcLocationId = location == null ? Info.CurrentLocation.Id : location.Id;
            SourceLocationName = location == null ? Info.CurrentLocation.Name : location.Name;
            // The employee destination starts switched on, so saving first needs SelectedEmployee.
            SendToEmployee = true;

            List<ObjectProfilePicker> employees;
            List<ObjectProfilePicker> groups;

            // The connection serves only the two lookups and is disposed before the views are
            // built.
            using (DbConnection con = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                con.Open();
                // Both the location and the current employee's id narrow the list, and OrderBy on
                // DisplayName gives alphabetical order.
                employees = new EmployeeLocationProfilesDb(con).GetEmployeesProfilePickerForLocation
                    (srcLocationId, Info.CurrentEmployee.Id).OrderBy(e => e.DisplayName).ToList();
                groups = new GroupsLocationsProfilesDb(con).GetGroupsProfilePickerForLocation
                    (srcLocationId, Info.CurrentEmployee.Id).OrderBy(g => g.DisplayName).ToList();
            }

            // DestEmployeesView and DestGroupsView have private setters that raise no change, so
            // the explicit OnPropertyChanged calls are what update bound controls.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mDestEmployeesCollection = new CollectionViewSource() { Source = employees };
                DestEmployeesView = mDestEmployeesCollection.View;
                OnPropertyChanged("DestEmployeesView");

                mDestGroupsCollection = new CollectionViewSource() { Source = groups };
                DestGroupsView = mDestGroupsCollection.View;
                OnPropertyChanged("DestGroupsView");
            });

            // The command parameter must be a bool: true saves, false cancels. Any other value
            // makes the cast throw. Saving is offered only once each flagged destination has a
            // selection.
            AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.NotificationsSettings, HandlerType.DisplayOverlay_UI, true)
            {
                CanExecuteDelegate = x => !(x is true) || ((!SendToEmployee || SelectedEmployee != null) && (!SendToGroup || SelectedGroup != null)),
                ExecuteDelegate = x => Answered((bool)x)
            };
        }

        private void Answered(bool saveNotification)
        {
            if (saveNotification)
            {
                // Every flagged destination has a selection here. The new subscription starts
                // with empty e-mail and text event lists rather than null.
                WcfNotificationUpdate notification = new WcfNotificationUpdate
                {
                    SourceLocationId = mSourceLocation == null ? Info.CurrentLocation.Id : mSourceLocation.Id,
                    DestEmployeeId = (SendToEmployee) ? (int?)SelectedEmployee.ObjectId : null,
                    DestGroupId = (SendToGroup) ? (int?)SelectedGroup.ObjectId : null,
                    EmailEvents = new ToolStatuses[] { },
                    TextEvents = new ToolStatuses[] { }
                };
                // Runs before OnFinished, so the caller gets the notification while the overlay is
                // still active.
                mCallback?.Invoke(notification);
            }
            // Reached on both save and cancel.
            OnFinished();
        }

        /// <summary>
        /// Always reports a change, whatever the user has or hasn't picked.
        /// </summary>
        public override bool IsChanged { get { return true; } }
    }
}
