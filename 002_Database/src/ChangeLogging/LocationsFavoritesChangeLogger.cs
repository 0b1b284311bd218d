/*
 * Compares a location's favorite id lists as sets. Ids only in previousFavoriteIds become Deleted
 * entries, placed first; ids only in update become Added entries. For example, previous 1,2,3 and
 * update 2,3,4 log Deleted 1 then Added 4. Duplicates and order are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
	public static class LocationsFavoritesChangeLogger
	{
		public static List<WcfEventLog> LogChanges(List<int> update, int locationId, int locationParentId, List<int> previousFavoriteIds, LogInfo info)
		{
			var logs = new List<WcfEventLog>();

			logs.AddRange(previousFavoriteIds.Except(update).Select((deletedId) =>
			{
				return LocationsFavoritesLogBuilder.Deleted(info.EmployeeId, locationId, locationParentId, deletedId, info.LogTime);
			}));

			logs.AddRange(update.Except(previousFavoriteIds).Select((addedId) =>
			{
				return LocationsFavoritesLogBuilder.Added(info.EmployeeId, locationId, locationParentId, addedId, info.LogTime);
			}));

			return logs;
		}
		
	}
}
