/*
 * Logs a template's creation under its new name. For an existing template marked for delete, it
 * logs the deletion under the stored name. Any other update to an existing template yields an
 * empty list.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog.DbChange;


namespace Database.ChangeLogging
{
	public static class LocationTemplateChangeLogger
	{
		public static List<WcfEventLog> LogChanges(this WcfTemplateUpdate update, WcfTemplateUpdate old, LogInfo info)
		{
			var logs = new List<WcfEventLog>();
			
			if(old == null)
			{
				logs.Add(LocationTemplateLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));

				old = new WcfTemplateUpdate
				{
					Id = update.Id,
				};
			}
			else if(update.Delete)
			{
				logs.Add(LocationTemplateLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, old.Name));
			}


			return logs;
		}
	}
}
