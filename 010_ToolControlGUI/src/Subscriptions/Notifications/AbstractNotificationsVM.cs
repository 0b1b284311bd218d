using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.ChangeLogging;
using Database.Update;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static GuiShared.Events;

namespace ToolControlGUI.Subscriptions.Notifications
{
    /// <summary>
    /// Editor part listing the notifications of the selected employee, group or location. Adding,
    /// editing and deleting go to the service at once, not with the parent editor's save.
    /// </summary>
    public abstract class AbstractNotificationsVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        #region DataMembers
        protected IDisplayManagerInfo mInfo;
        private NotificationDisplay mSelectedNotification;
        private bool mCanEdit;
        #endregion

        protected AbstractNotificationsVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            SelectedId = -1;

            AddNotificationCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocation_OnEditNotificationConfirm)
            {
                ExecuteDelegate = x => AddNotificationCommandExecute(),
                CanExecuteDelegate = x => CanEdit && SelectedId >= 0 && CanAddNotificationCommandExecute()
            };
            EditNotificationCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocation_OnEditNotificationConfirm)
            {
                ExecuteDelegate = x => EditNotificationCommandExecute(),
                CanExecuteDelegate = x => CanEdit && SelectedNotification?.CanEdit == true
            };
            DeleteNotificationCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocation_DeleteNotificationCommandExecute)
            {
                ExecuteDelegate = x => DeleteNotificationCommandExecute(),
                CanExecuteDelegate = x => CanEdit && SelectedNotification?.CanEdit == true
            };

            mInfo.EventManager.GetEvent<NotificationUpdateEvent>().Subscribe(OnNotificationUpdate, ThreadOption.BackgroundThread, true);
        }

        #region Derived editors
        protected abstract ConditionLocations ConditionLocation_OnEditNotificationConfirm { get; }
        protected abstract ConditionLocations ConditionLocation_DeleteNotificationCommandExecute { get; }

        /// <summary>
        /// The notifications of the object SelectedId.
        /// </summary>
        protected abstract List<WcfNotificationUpdate> GetNotificationUpdates(NotificationsDb notificationsDb);

        /// <summary>
        /// Starts adding a notification; ends in ContinueAddNotification or OnAddNotificationConfirm.
        /// </summary>
        protected abstract void AddNotificationCommandExecute();

        protected virtual bool CanAddNotificationCommandExecute()
        {
            return true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Id of the employee, group or location shown; -1 for none.
        /// </summary>
        public int SelectedId { get; private set; }

        public ObservableCollection<NotificationDisplay> Notifications { get; } = new ObservableCollection<NotificationDisplay>();

        public NotificationDisplay SelectedNotification
        {
            get { return mSelectedNotification; }
            set
            {
                mSelectedNotification = value;
                OnPropertyChanged(nameof(SelectedNotification));
            }
        }

        public bool CanEdit
        {
            get { return mCanEdit; }
            private set
            {
                mCanEdit = value;
                OnPropertyChanged(nameof(CanEdit));
            }
        }

        public ICommand AddNotificationCommand { get; }
        public ICommand EditNotificationCommand { get; }
        public ICommand DeleteNotificationCommand { get; }
        #endregion

        #region Adding, editing, deleting
        /// <summary>
        /// Lets the user choose the events of a new notification, then sends it.
        /// </summary>
        protected void ContinueAddNotification(WcfNotificationUpdate notification)
        {
            new EditNotificationVM(mInfo, OnAddNotificationConfirm, notification, false).Launch();
        }

        protected void OnAddNotificationConfirm(WcfNotificationUpdate notification)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocation_OnEditNotificationConfirm, mInfo, () => SendUpdate(notification));
        }

        private void EditNotificationCommandExecute()
        {
            new EditNotificationVM(mInfo, notification =>
                    ExceptionHelper.ExceptionDisplayHandler(ConditionLocation_OnEditNotificationConfirm, mInfo, () => SendUpdate(notification)),
                SelectedNotification.OriginalNotification, false).Launch();
        }

        private void DeleteNotificationCommandExecute()
        {
            WcfNotificationUpdate notification = SelectedNotification.OriginalNotification;
            notification.Delete = true;
            SendUpdate(notification);
        }

        private void SendUpdate(WcfNotificationUpdate notification)
        {
            var updater = new NotificationGuiUpdater(notification);
            updater.ValidateUpdate(mInfo);
            updater.SendUpdateToService(mInfo);
            updater.ManageUpdate(new LogInfo(mInfo.DbConnectionString, mInfo.CurrentEmployee.Id, DateTime.UtcNow), mInfo.EventManager, false);
        }

        private void OnNotificationUpdate(WcfNotificationUpdate notification)
        {
            Refresh();
        }
        #endregion

        #region IObjectEditorSubUI
        public event Action Changed;
        public event Action ConflictingUpdate;

        public virtual void ChangeSelection(int id, bool[] permissions)
        {
            SelectedId = id;
            CanEdit = permissions == null || permissions[(int)Permissions.NotificationsEdit];
            Refresh();
        }

        /// <summary>
        /// A new object has no notifications until it is saved.
        /// </summary>
        public void CreateNew(int locationId, bool[] permissions)
        {
            SelectedId = -1;
            CanEdit = false;
            Refresh();
        }

        private void Refresh()
        {
            List<NotificationDisplay> displays = new List<NotificationDisplay>();
            if (SelectedId >= 0)
            {
                using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    displays = GetNotificationUpdates(new NotificationsDb(connection, false))
                        .Select(n => new NotificationDisplay(n, connection)).ToList();
                }
            }
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                Notifications.Clear();
                displays.ForEach(Notifications.Add);
            });
        }

        public virtual void Dispose()
        {
            mInfo.EventManager.GetEvent<NotificationUpdateEvent>().Unsubscribe(OnNotificationUpdate);
        }
        #endregion
    }
}
