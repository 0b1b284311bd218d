/*
 * Applies one shift add, update or delete to the database. ManageUpdate loads the stored shift
 * into mPreviousItem and uses it, together with the update's Delete flag, to pick the action. On
 * delete it also collects the events from moving employees off the shift. GetPreviousInfo and
 * LogChanges read mPreviousItem, so they see no previous shift until ManageUpdate has run.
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
// ReSharper disable InconsistentNaming

namespace Database.UpdateManagers
{
    public class ShiftUpdater : IDbUpdateManager
    {
        private readonly WcfShift mUpdate;
        private WcfShift mPreviousItem;
        /// <summary>
        /// Selects the ShiftsDb constructor and is passed to the validator. It also decides whether
        /// the unique-field clearing runs and whether deleting a missing shift throws.
        /// </summary>
        private readonly bool mUseDbIdentity;
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.SERVER_SHIFT;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public ShiftUpdater(WcfShift update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }
        public string GetUpdateType()
        {
            return "ShiftUpdater";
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
            return ShiftChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfShiftValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }
        public void ManageUpdate(LogInfo logInfo)
        {
            var shiftsDbUpdate = mUseDbIdentity ? new ShiftsDb(logInfo) : new ShiftsDb(logInfo.DbConnection, mUseDbIdentity);
            // Skipped when mUseDbIdentity is set; otherwise runs before the lookup and any write.
            if (!mUseDbIdentity)
            {
                shiftsDbUpdate.ClearUniqueFieldsNotAssignedToId(mUpdate.Id, mUpdate.Name);
            }

            var getter = new WcfShiftGetter(logInfo.DbConnection);
            mPreviousItem = getter.GetByPrimaryKey(mUpdate.Id);
            if (mPreviousItem == null)
            {
                // Deleting a shift that is not stored throws when mUseDbIdentity is set, and
                // otherwise is a silent no-op with nothing written.
                if (mUpdate.Delete)
                {
                    if (mUseDbIdentity)
                        throw new ArgumentException($"Cannot delete non-existing shift id {mUpdate.Id}");
                    return;
                }
                shiftsDbUpdate.Add(mUpdate);
            }
            else if (mUpdate.Delete)
            {
                // Employees are reassigned to null before the shift row is deleted, and the
                // resulting events are kept in RecordedEvents.
                RecordedEvents.AddRange(shiftsDbUpdate.SwapShiftForAllEmployees(mUpdate.Id, null));
                shiftsDbUpdate.Delete(mUpdate);
            }
            else
            {
                // A stored shift's name is fixed, so previous "Day" against update "Early" throws
                // instead of updating.
                if (mPreviousItem.Name != mUpdate.Name)
                    throw new ArgumentException($"Cannot change name for shift id {mUpdate.Id}");
                shiftsDbUpdate.Update(mUpdate);
            }
        }
    }
}
