/*
 * Logs maintenance-type changes for each language of its custom text, one entry per language
 * string reported by CustomTextChangeLogger.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog.DbChange;


namespace Database.ChangeLogging
{
	public static class MaintenanceTypeChangeLogger
	{
		public static List<WcfEventLog> LogChanges(this WcfMaintenanceType update, WcfMaintenanceType old, LogInfo info)
		{ 
			var logs = new List<WcfEventLog>();
			// A new type logs Added for each active string of its text. An existing type is
			// handled in the else branch.
			if(old == null)
			{
				// Added
				if(update.CustomText != null)
				{
					foreach(var change in CustomTextChangeLogger.LogActiveStrings(update.CustomText))
					{
						logs.Add(MaintenanceTypeLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, change.Language, change.NewText));
					}
				}

				old = new WcfMaintenanceType
				{
					CustomText = new WcfCustomText(),
				};
			}
			else
			{
				// Delete takes priority. Without a delete, name changes are compared only when
				// both sides carry custom text; if either lacks it, nothing is logged.
				if(update.Delete)
				{
					// Deleted
					if(old.CustomText != null)
					{
						// Here the text reported as NewText comes from the stored version, so each
						// Deleted entry names the text being removed.
						foreach(var change in CustomTextChangeLogger.LogActiveStrings(old.CustomText))
						{
							logs.Add(MaintenanceTypeLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, change.Language, change.NewText));
						}
					}
				}
				else if(update.CustomText != null && old.CustomText != null)
				{
					// Name changed
					foreach(var change in CustomTextChangeLogger.LogChanges(update.CustomText, old.CustomText))
					{
						logs.Add(MaintenanceTypeLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, change.Language, change.OldText, change.NewText));
					}
				}
			}

			return logs;
		}
	}
}
