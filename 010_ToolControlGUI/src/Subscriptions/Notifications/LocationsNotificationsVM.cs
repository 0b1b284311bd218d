/*
 * Lists the notification subscriptions whose source is the selected location. It keeps the
 * matching WcfLocation loaded for AddNotificationVM. The constructor loads that location, and
 * ChangeSelection reloads it whenever the selection moves. Adding is allowed only when the current
 * employee holds the Notifications permission on the selected location.
 */
using System.Collections.Generic;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;


namespace ToolControlGUI.Subscriptions.Notifications
{
	public class LocationsNotificationsVM : AbstractNotificationsVM
	{
		protected override ConditionLocations ConditionLocation_OnEditNotificationConfirm => ConditionLocations.LocationsNotificationsVM_OnEditNotificationConfirm;
		protected override ConditionLocations ConditionLocation_DeleteNotificationCommandExecute => ConditionLocations.LocationsNotificationsVM_DeleteNotificationCommandExecute;

		/// <summary>
		/// The location selected, source of the notifications listed.
		/// </summary>
		public WcfLocation NotificationLocation { get; private set; }

		public LocationsNotificationsVM(IDisplayManagerInfo info) : base(info)
		{
			mInfo = info;
			using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
			{
				dbConnection.Open();
				// Uses SelectedId as it stands once the base constructor has run, so the location
				// matches the initial selection.
				NotificationLocation = new WcfLocationGetter(dbConnection).GetByPrimaryKey(SelectedId);
			}
		}

		protected override List<WcfNotificationUpdate> GetNotificationUpdates(NotificationsDb notificationsDb)
		{
			return notificationsDb.GetForSourceLocation(SelectedId);
		}

		protected override void AddNotificationCommandExecute()
		{
			// The cached location is passed to AddNotificationVM, and confirmation comes back
			// through OnAddNotificationConfirm.
			var vm = new AddNotificationVM(mInfo, OnAddNotificationConfirm, NotificationLocation);
			vm.Launch();
		}

		/// <summary>
		/// Opens a fresh connection on every query, so the permission reflects the database at the
		/// moment the command's state is checked.
		/// </summary>
		protected override bool CanAddNotificationCommandExecute()
		{
			bool canPermit;
			using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				var treeDb = new LocationTreeDb(dbConnection);
				// The check runs for the current employee against the selected location id, not
				// against NotificationLocation.
				canPermit = treeDb.PermissionCheck(mInfo.CurrentEmployee.Id, SelectedId, Permissions.Notifications);
			}
			return canPermit;
		}

		public override void ChangeSelection(int id, bool[] permissions)
		{
			// The new location is loaded before the base call, so NotificationLocation already
			// matches id during anything the base does for the new selection.
			using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				NotificationLocation = new WcfLocationGetter(dbConnection).GetByPrimaryKey(id);
			}
			base.ChangeSelection(id, permissions);
		}
	}
}
