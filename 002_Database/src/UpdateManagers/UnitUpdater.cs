/*
 * Adds, updates or deletes one unit. ManageUpdate reads the stored unit by Id into mPreviousItem,
 * and LogChanges and GetPreviousInfo use that value, so before ManageUpdate they see no previous
 * unit. If the Delete flag is set for a unit that does not exist, identity insert mode throws and
 * the other mode does nothing.
 */
using System;
using System.Collections.Generic;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
	public class UnitUpdater : IDbUpdateManager
	{
		private readonly WcfUnit mUpdate;
		private WcfUnit mPreviousItem;
		private readonly bool mUseDbIdentity;

		public ConditionLocations ConditionLocation { get; } = ConditionLocations.Units;
		public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

		public UnitUpdater(WcfUnit update, bool useDbIdentity = false)
		{
			mUpdate = update;
			mUseDbIdentity = useDbIdentity;
		}

		public string GetUpdateType()
		{
			return "UnitUpdater";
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
			return UnitChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
		}

		public List<ValidationError> Validate(LogInfo logInfo)
		{
			var validationFailures = WcfUnitValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
			return validationFailures;
		}

		public void ManageUpdate(LogInfo logInfo)
		{
			var unitDb = new UnitDb(logInfo.DbConnection, mUseDbIdentity);
			// The stored state decides between add, update and delete, and it is kept for logging.
			mPreviousItem = new WcfUnitGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Id);

			if (mPreviousItem == null) {
				if (mUpdate.Delete) {
					if (mUseDbIdentity) {
						throw new ArgumentException($"Cannot delete non-existing unit id {mUpdate.Id}");
					}
					return; //Adding an object with delete flag set adds, then immediately deletes IF we're not paying attention to identity insert
				}
				// Only reached when the unit does not exist and the Delete flag is not set.
				unitDb.Add(mUpdate);
			} else {
				if (mUpdate.Delete) {
					unitDb.Delete(mUpdate);
				} else {
					unitDb.Update(mUpdate);
				}
			}
		}
	}
}
