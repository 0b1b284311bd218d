/*
 * Turns a PIN write into at most one event-log entry about the PIN's owner, using the home
 * location the caller supplies. Deleting a PIN that was never stored yields an empty list. For a
 * stored PIN, a delete logs Deleted; otherwise Changed is logged only when the hash or salt
 * differs.
 */
using System.Collections.Generic;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
	public static class EmployeePinChangeLogger
	{
		public static List<WcfEventLog> LogChanges(this WcfEmployeePin update, WcfEmployeePin old, int employeeHomeLocationId, LogInfo info)
		{
			var logs = new List<WcfEventLog>();

			if(old == null)
			{
				if(update.Delete) { return logs; }
				logs.Add(EmployeePinLogBuilder.Added(info.LogTime, info.EmployeeId, update.EmployeeId, employeeHomeLocationId));
			}
			else
			{
				if(update.Delete)
				{
					logs.Add(EmployeePinLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.EmployeeId, employeeHomeLocationId));
				}
				else if(update.Hash != old.Hash || update.Salt != old.Salt)
				{
					logs.Add(EmployeePinLogBuilder.Changed(info.LogTime, info.EmployeeId, update.EmployeeId, employeeHomeLocationId));
				}
			}

			return logs;
		}
	}
}
