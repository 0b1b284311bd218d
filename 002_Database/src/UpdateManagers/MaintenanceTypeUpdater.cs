/*
 * Applies one incoming maintenance type to the database as an add, update or delete, chosen by
 * whether a row with its Id already exists. ManageUpdate loads the stored row into mPreviousItem,
 * which LogChanges and GetPreviousInfo read, so those report the stored state only after
 * ManageUpdate has run. Validate checks only the incoming item.
 */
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
    public class MaintenanceTypeUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.MaintenanceType;

        private WcfMaintenanceType mUpdate;
        private WcfMaintenanceType mPreviousItem;
        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();
        /// <summary>
        /// Passed unchanged to both the validator and MaintenanceTypeDb, and also decides whether
        /// deleting a missing row is an error.
        /// </summary>
        private bool mUseDbIdentity;

        public MaintenanceTypeUpdater(WcfMaintenanceType update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "MaintenanceTypeUpdater";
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
            return MaintenanceTypeChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfMaintenanceTypeValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var maintenanceTypeDb = new MaintenanceTypeDb(logInfo.DbConnection, mUseDbIdentity);

            // A null result means no stored row has this Id, so the update is treated as an add.
            mPreviousItem = new WcfMaintenanceTypeGetter(logInfo.DbConnection, null, null).GetByPrimaryKey(mUpdate.Id);

            if (mPreviousItem == null)
            {
                // Adding a new maintemance type.Check for delete flag first.
                if (mUpdate.Delete)
                {
                    // Deleting a missing row throws only when mUseDbIdentity is set; otherwise the
                    // request is ignored.
                    if (mUseDbIdentity)
                        throw new System.ArgumentException(
                            $"Cannot delete non-existing maintenance type id {mUpdate.Id}");

                    return;
                }

                // A new type is rejected if CustomText is null or has no active strings.
                if (mUpdate.CustomText == null ||
                    CustomTextChangeLogger.LogActiveStrings(mUpdate.CustomText).Count == 0)
                {
                    throw new System.ArgumentException("No custom text was defined for new maintenance type");
                }

                maintenanceTypeDb.Add(mUpdate);
            }
            else
            {
                if (mUpdate.Delete)
                {
                    // Returning here skips the name check below, so a delete succeeds even if its
                    // text differs.
                    maintenanceTypeDb.Delete(mUpdate);
                    return;
                }

                // A null CustomText leaves the stored name as it is; only differing text is
                // refused.
                if (mUpdate.CustomText != null && !mUpdate.CustomText.TextEqual(mPreviousItem.CustomText))
                    throw new System.ArgumentException(
                        $"Cannot change name for maintenance type id {mUpdate.Id}");

                maintenanceTypeDb.Update(mUpdate);
            }
        }
    }
}
