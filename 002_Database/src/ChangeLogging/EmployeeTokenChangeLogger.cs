/*
 * Produces exactly one event-log entry for each token write. Delete is checked first, so it
 * applies even when no token is stored. Otherwise the entry is Add for a new token or Update for
 * an existing one, and it carries the validity window as strings.
 */
using System.Collections.Generic;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
	public static class EmployeeTokenChangeLogger
	{
		public static List<WcfEventLog> LogChanges(this WcfEmployeeToken token, WcfEmployeeToken old, LogInfo logInfo)
		{
			var logs = new List<WcfEventLog>();
			
			if(token.IsDeleted)
			{
				logs.Add(EmployeeTokenLogBuilder.Delete(logInfo.LogTime, logInfo.EmployeeId, token.EmployeeId));
			}
			else if(old == null)
			{
				logs.Add(EmployeeTokenLogBuilder.Add(logInfo.LogTime, logInfo.EmployeeId, token.EmployeeId, token.NotBeforeDateTime.ToString(), token.ExpiresDateTime.ToString()));
			}
			else
			{
				logs.Add(EmployeeTokenLogBuilder.Update(logInfo.LogTime, logInfo.EmployeeId, token.EmployeeId, token.NotBeforeDateTime.ToString(), token.ExpiresDateTime.ToString()));
			}

			return logs;

		}
	}
}
