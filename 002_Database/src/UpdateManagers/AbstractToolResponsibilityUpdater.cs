/*
 * Base class for updaters that apply a tool responsibility change for one target device location.
 * It holds the incoming update, the location id, the user-defined field cache and whether
 * validation may run against the local database. Subclasses decide how the change is applied,
 * logged and reported. GetPreviousInfo describes whatever tools the subclasses put in
 * mPreviousItems.
 */
using System.Collections.Generic;
using System.Text;
using Database.ChangeLogging;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public abstract class AbstractToolResponsibilityUpdater : IDbUpdateManager
    {
        protected WcfToolResponsibilityUpdate mUpdate;
        protected int mTargetDeviceLocationId;
        protected readonly IUserDefinedFieldCacheProvider mUdfCache;
        protected readonly bool mPerformLocalDbValidation;

        /// <summary>
        /// Starts empty, so GetPreviousInfo reports "(Empty)" until a subclass adds tools.
        /// </summary>
        protected List<WcfTool> mPreviousItems = new List<WcfTool>();

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        protected AbstractToolResponsibilityUpdater(WcfToolResponsibilityUpdate update, int targetDeviceLocationId,
            IUserDefinedFieldCacheProvider udfCache, bool canValidateOnLocalDb)
        {
            mUpdate = update;
            mTargetDeviceLocationId = targetDeviceLocationId;
            mUdfCache = udfCache;
            mPerformLocalDbValidation = canValidateOnLocalDb;
        }

        public string GetUpdateInfo()
        {
            return mUpdate == null ? "(Empty)" : mUpdate.LogInfo();
        }

        public string GetPreviousInfo()
        {
            if (mPreviousItems.Count == 0)
            {
                return "(Empty)";
            }

            StringBuilder info = new StringBuilder();
            // Each tool's log text goes on its own line.
            mPreviousItems.ForEach(u => info.AppendLine(u.LogInfo()));
            return info.ToString();
        }

        public abstract ConditionLocations ConditionLocation { get; }

        public abstract List<int> GetAffectedChildToolIds();
        public abstract string GetUpdateType();

        public abstract List<WcfEventLog> LogChanges(LogInfo logInfo);

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            // When local validation is disabled every update passes with no errors; otherwise the
            // validator checks the update against this connection, the target location and the
            // field cache.
            if (!mPerformLocalDbValidation) { return new List<ValidationError>(); }

            return WcfToolResponsibilityUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mTargetDeviceLocationId, mUdfCache);
        }

        public abstract void ManageUpdate(LogInfo logInfo);
    }
}
