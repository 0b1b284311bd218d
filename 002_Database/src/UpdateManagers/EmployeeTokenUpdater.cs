/*
 * Applies one employee token change (add, update or delete by employee id) through the shared
 * update-manager members. Validate loads every stored token into mExistingTokens, and ManageUpdate
 * then finds the previous token in that cache instead of querying again. mPreviousItem is set in
 * ManageUpdate, and GetPreviousInfo and LogChanges compare against it, so before ManageUpdate runs
 * they give "(Empty)" or treat the change as new.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
	public class EmployeeTokenUpdater : IDbUpdateManager
	{
		private WcfEmployeeToken mUpdate;
		private WcfEmployeeToken mPreviousItem;
		private LicenseInfo mLicense;
		/// <summary>
		/// Null until Validate runs; while it is null, ManageUpdate falls back to a single lookup
		/// by employee id.
		/// </summary>
		private List<WcfEmployeeToken> mExistingTokens;

		#region Interface Members - Properties/Getters

		public ConditionLocations ConditionLocation => ConditionLocations.EmployeeTokenUpdater;
		/// <summary>
		/// Returns a new empty list on every read, so events are never gathered here.
		/// </summary>
		public List<WcfEventLog> RecordedEvents => new List<WcfEventLog>();

		#endregion


		#region Constructors

		public EmployeeTokenUpdater(WcfEmployeeToken update, LicenseInfo license)
		{
			mUpdate = update;
			mLicense = license;
		}

		#endregion


		#region Interface Members - Logging

		public string GetPreviousInfo()
		{
			return mPreviousItem?.LogInfo() ?? "(Empty)";
		}

		public string GetUpdateInfo()
		{
			return mUpdate.LogInfo();
		}

		public string GetUpdateType()
		{
			return GetType().Name;
		}

		public List<WcfEventLog> LogChanges(Database.ChangeLogging.LogInfo logInfo)
		{
			return Database.ChangeLogging.EmployeeTokenChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
		}

		#endregion


		#region Interface Members - Processing


		public void ManageUpdate(Database.ChangeLogging.LogInfo logInfo)
		{
			Database.Update.EmployeeTokensDb tokenDb = new Database.Update.EmployeeTokensDb(logInfo.DbConnection);

			if (mExistingTokens == null)
			{
				mPreviousItem = tokenDb.GetByEmployeeId(mUpdate.EmployeeId);
			}
			else
			{
				mPreviousItem = mExistingTokens.FirstOrDefault(t => t.EmployeeId == mUpdate.EmployeeId);
			}

			// A delete is issued by employee id whether or not a previous token was found.
			if (mUpdate.IsDeleted)
			{
				tokenDb.Delete(mUpdate.EmployeeId);
			}
			else if (mPreviousItem == null)
			{
				tokenDb.Add(mUpdate);
			}
			else
			{
				tokenDb.Update(mUpdate);
			}

		}

		#endregion


		#region Validation

		public List<ValidationError> Validate(Database.ChangeLogging.LogInfo logInfo)
		{
			mExistingTokens = new Database.Update.EmployeeTokensDb(logInfo.DbConnection).GetListOfAll();

			return Database.Validators.WcfEmployeeTokenValidator.Validate(mUpdate, mExistingTokens, mLicense);

		}

		#endregion


	}
}
