using Common.EventAggregator.Events;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using Database.Getters;
using Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common;

namespace GuiShared.Device.Tools
{
	/// <summary>
	/// Sets IssuedPastDue on issued tools held longer than the configured minutes and clears it when no
	/// longer due; zero minutes turns the feature off.
	/// </summary>
	public class PastDueMonitor : AbstractToolStatusMonitor
	{
		private int mPastDueMinutes;
		public PastDueMonitor(IDeviceInfoBase info) : base(info)
		{

		}

		public override void Dispose()
		{
			base.Dispose();
			mInfo.EventManager.GetEvent<Events.ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersChangedEvent);
		}

		protected override void LoadParameters()
		{
			using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				mPastDueMinutes = new ServiceParametersDb(dbConnection).GetIssuedToolPastDueMinutes();
			}
			// Subscribed here because the base constructor calls LoadParameters, before this
			// class's constructor body runs.
			mInfo.EventManager.GetEvent<Events.ServiceParametersUpdateEvent>().Subscribe(OnServiceParametersChangedEvent, ThreadOption.BackgroundThread, true);
		}

		private void OnServiceParametersChangedEvent(WcfServiceParameters newParams)
		{
			if (newParams.IssuedToolsPastDueTimeLength.HasValue)
			{
				var newLength = newParams.IssuedToolsPastDueTimeLength.Value;
				// Re-evaluation only happens on a real change, since each run rewrites statuses.
				if (mPastDueMinutes != newLength)
				{
					Log.Write($"IssuedToolsPastDueTimeLength changed from {mPastDueMinutes} to {newLength} minutes, re-evaluating past due status");
					mPastDueMinutes = newLength;
					UpdateStatusChanges();
				}
			}
		}

		protected override void OnUserTimeChangedEvent(object arg1)
		{
			// With the feature off there is nothing to re-evaluate on time or tool changes; the
			// timer and parameter changes still run the clear path.
			if(mPastDueMinutes != 0)
				base.OnUserTimeChangedEvent(null);//clear arg, separate functions already unique on name
		}

		protected override void OnToolUpdateEvent(object arg1)
		{
			if(mPastDueMinutes != 0)
				base.OnToolUpdateEvent(null);//clear arg, separate functions already unique on name
		}

		protected override ValueTuple<List<WcfToolStatusUpdate>, bool> UpdateStatusChangesSpecific(DbConnection dbConnection)
		{
			var updateList = new List<WcfToolStatusUpdate>();

			var now = DateTime.UtcNow;

			if (mPastDueMinutes != 0)
			{
				// For example 60 minutes at 12:00 UTC gives 11:00; tools issued before it become
				// past due.
				var pastDueTime = DateTime.UtcNow - TimeSpan.FromMinutes(mPastDueMinutes);
				var issuedDb = new IssuedToolDb(dbConnection);
				
				//first check for pastdue, by time setting
				foreach (var issuedTool in issuedDb.GetListOfIssuedToolsNeedingPastDueStatusSet(pastDueTime))
				{
					// The final flag false adds the status; true in the other branches removes it.
					updateList.Add(new WcfToolStatusUpdate(new WcfToolStatus(issuedTool.ToolId, (int) ToolStatuses.IssuedPastDue, now, (int?)null, issuedTool.EmployeeId, null), null, StatusLogReasons.Normal, false));
				}

				//second check for not past due, by time setting, but has past due status
				foreach (var toolId in issuedDb.GetToolIdsNeedingPastDueStatusCleared(pastDueTime))
				{
					updateList.Add(new WcfToolStatusUpdate(new WcfToolStatus(toolId, (int)ToolStatuses.IssuedPastDue, now, (int?)null, null, null), null, StatusLogReasons.Normal, true));
				}
			}
			else
			{
				//check for pastdue status that is no longer needed, by any past due
				var pastDueStatusIds = new WcfToolStatusGetter(dbConnection).FilterByStatusType(ToolStatuses.IssuedPastDue).Select(ts => ts.ToolID);
				foreach (var toolId in pastDueStatusIds)
				{
					updateList.Add(new WcfToolStatusUpdate(new WcfToolStatus(toolId, (int)ToolStatuses.IssuedPastDue, now, (int?)null, null, null), null, StatusLogReasons.Normal, true));
				}
			}

			return new ValueTuple<List<WcfToolStatusUpdate>, bool>(updateList, true);
		}
	}
}
