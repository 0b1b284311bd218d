/*
 * Adds, updates or deletes the issue rule keyed by CategoryId. ManageUpdate reads the stored rule
 * first, which sets mPreviousItem for GetPreviousInfo and LogChanges, so those belong after it.
 */
using Database.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using Database.Validators;
using Common;

namespace Database.UpdateManagers
{
	public class IssueRuleUpdater : IDbUpdateManager
	{
		private readonly WcfIssueRule mUpdate;
		private WcfIssueRule mPreviousItem;

		#region Interface Members - Properties/Getters

		public ConditionLocations ConditionLocation => ConditionLocations.IssueRuleUpdater;

		public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

		#endregion


		public IssueRuleUpdater(WcfIssueRule update)
		{
			mUpdate = update;
		}

		#region Interface Members - Logging

		public string GetUpdateType()
		{
			return GetType().Name;
		}
		public string GetUpdateInfo()
		{
			return mUpdate?.LogInfo() ?? "(Empty)";
		}
		public string GetPreviousInfo()
		{
			return mPreviousItem?.LogInfo() ?? "(Empty)";
		}

		public List<WcfEventLog> LogChanges(LogInfo logInfo)
		{
			return IssueRuleChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
		}

		#endregion


		#region Interface Members - Validation

		public List<ValidationError> Validate(LogInfo logInfo)
		{
			return WcfIssueRuleValidator.Validate(mUpdate);
		}

		#endregion


		#region Interface Members - Update

		public void ManageUpdate(LogInfo logInfo)
		{
			Database.Update.IssueRuleDb issueRuleDb = new Database.Update.IssueRuleDb(logInfo.DbConnection);
			Database.Getters.WcfIssueRuleGetter issueRuleGetter = new Database.Getters.WcfIssueRuleGetter(logInfo.DbConnection, null, null);

			// The rule's primary key is its CategoryId, so each category has at most one rule.
			mPreviousItem = issueRuleGetter.GetByPrimaryKey(mUpdate.CategoryId);

			if (mUpdate.Delete)
			{
				// A delete for a rule that is not stored is only written to the log, not treated
				// as an error; either way the method returns without adding or updating.
				if (mPreviousItem != null)
				{
					issueRuleDb.Delete(mUpdate.CategoryId);
				}
				else
				{
					Log.Write("Ignoring delete for item not in db: " + mUpdate.LogInfo());
				}
				return;
			}

			// Without a stored rule the update is inserted; otherwise it is written over the
			// stored one.
			if (mPreviousItem == null)
			{
				issueRuleDb.Add(mUpdate);
			}
			else
			{
				issueRuleDb.Update(mUpdate);
			}
		}

		#endregion
	}

}
