/*
 * Lists the notification subscriptions whose destination is the selected employee and adds new
 * ones for that employee. Adding opens a location picker. The picked location becomes the source
 * of a new, empty update, which is passed to ContinueAddNotification.
 */
using System.Collections.Generic;

using Database.Update;
using GuiShared.ViewModels;
using ToolControlGUI.Locations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;


namespace ToolControlGUI.Subscriptions.Notifications
{
	public class EmployeeNotificationsVM : AbstractNotificationsVM
	{
		protected override ConditionLocations ConditionLocation_OnEditNotificationConfirm => ConditionLocations.EmployeeNotificationsVM_OnEditNotificationConfirm;
		protected override ConditionLocations ConditionLocation_DeleteNotificationCommandExecute => ConditionLocations.EmployeeNotificationsVM_DeleteNotificationCommandExecute;

		public EmployeeNotificationsVM(IDisplayManagerInfo info)
			: base(info)
		{ }

		protected override List<WcfNotificationUpdate> GetNotificationUpdates(NotificationsDb notificationsDb)
		{
			return notificationsDb.GetForEmployee(SelectedId);
		}

		protected override void AddNotificationCommandExecute()
		{
			// The picker is given Permissions.Notifications and starts at the current location;
			// the choice comes back through SourceLocationSelected.
			var vm = new LocationTreePickerOverlayVM(mInfo, Permissions.Notifications, GUIStrings.LocationSource, mInfo.CurrentLocation.Id, SourceLocationSelected);
			vm.Launch();
		}

		private void SourceLocationSelected(LocationTreeDisplay treeDisplay)
		{
			// When the picker returns null, nothing is added.
			if(treeDisplay != null)
			{
				// Targets the selected employee with no group, and its empty event arrays leave
				// both status filters unselected.
				var notification = new WcfNotificationUpdate
				{
					SourceLocationId = treeDisplay.Id,
					DestEmployeeId = SelectedId,
					DestGroupId = null,
					EmailEvents = new ToolStatuses[0],
					TextEvents = new ToolStatuses[0],
				};
				ContinueAddNotification(notification);
			}
		}
	}
}
