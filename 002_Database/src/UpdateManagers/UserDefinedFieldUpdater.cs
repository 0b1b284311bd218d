/*
 * Adds, updates or deletes one user-defined field definition together with its matching database
 * column. ManageUpdate reads the stored definition into mPreviousItem, which LogChanges and
 * GetPreviousInfo use, and the stored definition decides the action. When the definition is new,
 * the column is added after the record. When deleting, the column is dropped before the record. If
 * the Delete flag is set for a field that does not exist, nothing happens, whatever the identity
 * flag.
 */
using System.Collections.Generic;
using Database.ChangeLogging;
using Database.Getters;
using Database.UserDefinedFields;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
	public class UserDefinedFieldUpdater : IDbUpdateManager
	{
		private readonly WcfUserDefinedField mUpdate;
		private WcfUserDefinedField mPreviousItem;
		private readonly bool mUseDbIdentity;

		public ConditionLocations ConditionLocation { get; } = ConditionLocations.UserDefinedFields;
		public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

		public UserDefinedFieldUpdater(WcfUserDefinedField update, bool useDbIdentity = false)
		{
			mUpdate = update;
			mUseDbIdentity = useDbIdentity;
		}

		public string GetUpdateType()
		{
			return "UserDefinedFieldUpdater";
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
			return UserDefinedFieldChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
		}

		public List<ValidationError> Validate(LogInfo logInfo)
		{
			var validationFailures = WcfUserDefinedFieldValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
			return validationFailures;
		}

		public void ManageUpdate(LogInfo logInfo)
		{
			var UserDefinedFieldDb = new UserDefinedFieldDb(logInfo.DbConnection, mUseDbIdentity);
			// Stored before any write, so LogChanges can compare the old and new definitions.
			mPreviousItem = new WcfUserDefinedFieldGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.ID);

			if (mPreviousItem == null) {
				if (!mUpdate.Delete) {
					UserDefinedFieldDb.Add(mUpdate);
					// The column is created only after the definition row exists.
					mUpdate.AddColumn(logInfo.DbConnection);
				}
			} else {
				if (mUpdate.Delete) {
					// The column is dropped while the definition row still exists.
					mUpdate.DropColumn(logInfo.DbConnection);
					UserDefinedFieldDb.Delete(mUpdate);
				} else {
					UserDefinedFieldDb.Update(mUpdate);
				}
			}
		}
	}
}
