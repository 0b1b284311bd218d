/*
 * Builds at most one event-log entry: when the new and old master tool ids differ it logs a
 * master-tool change stamped with the current UTC time, otherwise it returns an empty list.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
	public static class ToolInstanceMasterToolUpdaterChangeLogger
	{
		public static List<WcfEventLog> LogChanges(int toolId, int newMasterToolId, int oldMasterToolId, int deviceLocationId, int parentLocationId, LogInfo logInfo)
		{
			var eventLogs = new List<WcfEventLog>();

			if (newMasterToolId != oldMasterToolId)
			{
				eventLogs.Add(ToolLogBuilder.MasterToolChanged(DateTime.UtcNow, logInfo.EmployeeId, toolId,
					deviceLocationId, oldMasterToolId, newMasterToolId, parentLocationId));
			}
			return eventLogs;
		}
	}
}
