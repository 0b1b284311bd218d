/*
 * Applies a group update: the group row, then its employee and location-profile memberships.
 * ManageUpdate inserts a new group or updates an existing one. On a fresh deactivation it also
 * empties the group's memberships and removes its notifications and scheduled reports. Membership
 * sections run only when their lists are non-null, and their returned events gather in
 * RecordedEvents. LogChanges compares against mPreviousItem, which ManageUpdate sets.
 */
using Database.ChangeLogging;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using Database.Validators;

namespace Database.UpdateManagers
{
	public class GroupUpdater : IDbUpdateManager
	{
		private readonly WcfGroupUpdate mUpdate;
		private WcfGroup mPreviousItem;
		private readonly bool mIsServiceDb;

		#region Interface Members - Properties/Getters

		public ConditionLocations ConditionLocation => ConditionLocations.GroupUpdater;

		public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

		#endregion


		public GroupUpdater(WcfGroupUpdate update, bool isServiceDb)
		{
			mUpdate = update;
			mIsServiceDb = isServiceDb;
		}

		#region Interface Members - Logging

		public string GetUpdateType()
		{
			return GetType().Name;
		}
		public string GetUpdateInfo()
		{
			return mUpdate?.LogInfo() ?? "(Empty)";
		}
		public string GetPreviousInfo()
		{
			return mPreviousItem?.LogInfo() ?? "(Empty)";
		}

		public List<WcfEventLog> LogChanges(ChangeLogging.LogInfo logInfo)
		{
			return GroupChangeLogger.LogChanges(mUpdate.Group, mPreviousItem, logInfo);
		}

		#endregion


		#region Interface Members - Validation

		public List<ValidationError> Validate(LogInfo logInfo)
		{
			return WcfGroupUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mIsServiceDb);
		}

		#endregion


		#region Interface Members - Update

		public void ManageUpdate(LogInfo logInfo)
		{
			Database.Update.GroupDb groupDb = new Database.Update.GroupDb(logInfo.DbConnection, mIsServiceDb);

			if (mIsServiceDb == false)
			{
				// On a client database the name is first cleared from other groups that hold it,
				// so the write below does not clash with them.
				groupDb.ClearUniqueFieldsNotAssignedToGroup(mUpdate.Group.Id, mUpdate.Group.Name);
			}

			// The previous copy is read after that clearing.
			mPreviousItem = new Database.Getters.WcfGroupGetter(logInfo.DbConnection, null, null).GetByPrimaryKey(mUpdate.Group.Id);

			if (mPreviousItem == null)
			{
				groupDb.Add(mUpdate.Group);
			}
			else if (!mPreviousItem.Deactivated && mUpdate.Group.Deactivated)
			{
				// Only an active group becoming deactivated takes this branch; the incoming group
				// is written as sent.
				groupDb.Update(mUpdate.Group);

				// Empty, non-null lists make the membership sections below remove every employee
				// and location profile from the group.
				mUpdate.Employees = new List<int>(0);
				mUpdate.LocationProfiles = new List<WcfProfileRelation>(0);

				Database.Update.NotificationsDb notificationsDb = new Database.Update.NotificationsDb(logInfo.DbConnection, mIsServiceDb);

				List<WcfNotificationUpdate> groupNotifications = notificationsDb.DeleteForGroup(mUpdate.Group.Id, mIsServiceDb);

				// Deleted notifications are logged and written to the event log only on the
				// service database.
				if (groupNotifications.Count > 0 && mIsServiceDb)
				{

					Database.Update.EventLogDb log = new Database.Update.EventLogDb(logInfo.DbConnection, mIsServiceDb);

					foreach (WcfNotificationUpdate not in groupNotifications)
					{
						List<WcfEventLog> eventLogs = NotificationChangeLogger.LogChanges(not, null, logInfo);

						foreach (var e in eventLogs)
						{
							log.AddEventLog(e);
						}

						RecordedEvents.AddRange(eventLogs);
					}
				}


				Database.Update.ScheduledReportDb schRepDb = new Database.Update.ScheduledReportDb(logInfo.DbConnection, mIsServiceDb);
				// Scheduled reports for the group are removed on both database kinds.
				schRepDb.DeleteForGroupId(mUpdate.Group.Id);
			}
			else
			{
				groupDb.Update(mUpdate.Group);
			}

			if (mUpdate.Employees != null)
			{
				// The service database gets the full LogInfo, the client only the connection.
				Database.Update.EmployeesGroupsDb employeesGroupsDb = mIsServiceDb ? new Database.Update.EmployeesGroupsDb(logInfo) :
					new Database.Update.EmployeesGroupsDb(logInfo.DbConnection);

				RecordedEvents.AddRange(employeesGroupsDb.UpdateEmployeesForGroup(mUpdate.Group.Id, mUpdate.Employees));
			}

			if (mUpdate.LocationProfiles != null)
			{
				Database.Update.GroupsLocationsProfilesDb locationProfilesDb = mIsServiceDb ? new Database.Update.GroupsLocationsProfilesDb(logInfo) :
					new Database.Update.GroupsLocationsProfilesDb(logInfo.DbConnection);

				RecordedEvents.AddRange(locationProfilesDb.UpdateLocationProfilesForGroup(mUpdate.Group.Id, mUpdate.LocationProfiles));
			}
		}

		#endregion
	}
}
