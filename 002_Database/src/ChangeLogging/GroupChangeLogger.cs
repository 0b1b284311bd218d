/*
 * Compares a group with its stored version and returns one entry per difference, stamped with
 * LogInfo's time and acting employee.
 */
using System.Collections.Generic;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
	public static class GroupChangeLogger
	{
		public static List<WcfEventLog> LogChanges(this WcfGroup update, WcfGroup old, LogInfo info)
		{
			var logs = new List<WcfEventLog>();

			if(old == null)
			{
				logs.Add(GroupLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
				logs.Add(GroupLogBuilder.HomeLocationAdded(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));

				// The placeholder keeps the id and home location, so no move is logged for a new
				// group. Name is left unset, so a new group named X also logs NameChanged from
				// null to X. Deactivated false lets a group created deactivated log Deactivated
				// too.
				old = new WcfGroup
				{
					Id = update.Id,
					Deactivated = false,
					HomeLocationId = update.HomeLocationId,
				};
			}

			if(update.Deactivated && !old.Deactivated)
			{
				logs.Add(GroupLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
			}

			if(!update.Deactivated && old.Deactivated)
			{
				logs.Add(GroupLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
			}

			if(update.Name != old.Name)
			{
				logs.Add(GroupLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.Name, update.Name));
			}

			if(update.HomeLocationId != old.HomeLocationId)
			{
				// A home-location move is split into removal under the old id followed by addition
				// under the new one.
				logs.Add(GroupLogBuilder.HomeLocationRemoved(info.LogTime, info.EmployeeId, update.Id, old.HomeLocationId));
				logs.Add(GroupLogBuilder.HomeLocationAdded(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
			}

			return logs;
		}
	}
}
