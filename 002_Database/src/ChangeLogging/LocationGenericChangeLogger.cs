/*
 * Logs changes to a location's generic type flags by comparing the update's flags with the stored
 * ones. A missing stored version counts as no flags.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Enums;


namespace Database.ChangeLogging
{
	public static class LocationGenericChangeLogger
	{
		public static List<WcfEventLog> LogChanges(this WcfLocationGeneric update, WcfLocationGeneric old, LogInfo info)
		{
			var logs = new List<WcfEventLog>();

				// The helper is called with the update first to produce Added entries, and with
				// the arguments reversed to produce Deactivated entries. Each visited flag becomes
				// one entry named by its ToString text.
				var addedFlags = LocationGenericTypesHelper.TypesNotIn(update.Types, old == null ? 0 : old.Types);

				LocationGenericTypesHelper.DoForAllActiveTypes(addedFlags, (flag) =>
				{
					logs.Add(LocationGenericLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, flag.ToString()));
				});
				
				var deletedFlags = LocationGenericTypesHelper.TypesNotIn(old == null ? 0 : old.Types, update.Types);

				LocationGenericTypesHelper.DoForAllActiveTypes(deletedFlags, (flag) =>
				{
					logs.Add(LocationGenericLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id, flag.ToString()));
				});


			return logs;
		}
	}
}
