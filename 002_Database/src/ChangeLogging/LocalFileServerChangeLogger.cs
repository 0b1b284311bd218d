/*
 * Logs additions, deletions, path changes and notes changes for a local file server entry.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog.DbChange;


namespace Database.ChangeLogging
{
	public static class LocalFileServerChangeLogger
	{
		public static List<WcfEventLog> LogChanges(this WcfLocalFileServer update, WcfLocalFileServer old, LogInfo info)
		{

			var logs = new List<WcfEventLog>();

			if(old == null)
			{
				logs.Add(LocalFileServerLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.ServerPath));

				// Copying ServerPath into the placeholder keeps a new server from also logging
				// PathChanged. Notes stay unset, so a new server with notes also logs
				// NotesChanged.
				old = new WcfLocalFileServer
				{
					Id = update.Id,
					ServerPath = update.ServerPath,
				};
			}
			else
			{
				if(update.Delete)
				{
					logs.Add(LocalFileServerLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, update.ServerPath));
				}
			}

			// These comparisons also run after a Deleted entry, so a delete that carries a
			// different path or notes logs those changes as well.
			if(update.ServerPath != old.ServerPath)
			{
				logs.Add(LocalFileServerLogBuilder.PathChanged(info.LogTime, info.EmployeeId, update.Id, update.ServerPath));
			}

			if(update.Notes != old.Notes)
			{
				logs.Add(LocalFileServerLogBuilder.NotesChanged(info.LogTime, info.EmployeeId, update.Id, update.Notes));
			}

			return logs;
		}
	}
}
