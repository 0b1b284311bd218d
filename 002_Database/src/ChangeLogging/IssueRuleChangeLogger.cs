/*
 * Logs changes to an issue rule; its entries identify the rule by category id and name.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog.DbChange;


namespace Database.ChangeLogging
{
	public static class IssueRuleChangeLogger
	{
		public static List<WcfEventLog> LogChanges(this WcfIssueRule update, WcfIssueRule old, LogInfo info)
		{
			var logs = new List<WcfEventLog>();

			// A new rule logs only Added, because of the early return below. Deleting a rule that
			// was never stored logs nothing. An existing rule logs Deleted on delete; otherwise it
			// logs NameChanged and RuleChanged when the name or serialized rule differs.
			if(old == null && !update.Delete)
			{
				logs.Add(IssueRuleLogBuilder.Added(info.LogTime, info.EmployeeId, update.CategoryId, update.Name));
			}

			if(update.Delete)
			{
				if(old != null) 
				{ 
					logs.Add(IssueRuleLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.CategoryId, update.Name)); 
				}
			}
			else
			{
				if(old == null) { return logs; } // skip rest because of null 

				if(old.Name != update.Name)
				{
					logs.Add(IssueRuleLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.CategoryId, old.Name, update.Name));
				}

				if(old.RuleSerialized != update.RuleSerialized)
				{
					logs.Add(IssueRuleLogBuilder.RuleChanged(info.LogTime, info.EmployeeId, update.CategoryId, update.Name));
				}
			}
			return logs;
		}
	}
}
