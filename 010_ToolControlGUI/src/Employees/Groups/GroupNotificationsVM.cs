/*
 * Adapts the shared notifications view model to groups. Notification updates are read for the
 * selected group id, and new ones are addressed to that group instead of to an employee. The two
 * condition-location values tag the edit-confirm and delete steps.
 */
using ToolControlGUI.AdminClient;
using ToolControlGUI.Subscriptions;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Groups
{
	public class GroupNotificationsVM : AbstractNotificationsVM
	{
		protected override ConditionLocations ConditionLocation_OnEditNotificationConfirm { get; } = ConditionLocations.GroupNotifications_OnEditNotificationConfirm;
		protected override ConditionLocations ConditionLocation_DeleteNotificationCommandExecute { get; } = ConditionLocations.GroupNotifications_DeleteNotificationCommandExecute;

		public GroupNotificationsVM(IDisplayManagerInfo info) : base(info)
		{
		}

		protected override System.Collections.Generic.List<WcfNotificationUpdate> GetNotificationUpdates(Database.Update.NotificationsDb notificationsDb)
		{
			// Only updates whose destination is the currently selected group are listed.
			return notificationsDb.GetForGroup(SelectedId);
		}
		protected override void AddNotificationCommandExecute()
		{
			// The source is the current location. The employee destination is null so the
			// notification targets only the group. Both event lists start empty for the user to
			// fill in.
			var newUpdate = new WcfNotificationUpdate
			{
				SourceLocationId = mInfo.CurrentLocation.Id,
				DestEmployeeId = null,
				DestGroupId = SelectedId,
				EmailEvents = new ToolStatuses[] { },
				TextEvents = new ToolStatuses[] { }
			};

			// The base class carries on with the rest of the add flow for this prepared update.
			ContinueAddNotification(newUpdate);
		}
	}
}
