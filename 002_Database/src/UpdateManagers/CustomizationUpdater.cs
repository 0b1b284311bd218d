/*
 * Applies one customization change to the database through the IDbUpdateManager steps. Validate
 * checks the update first. ManageUpdate reads the stored row into mPreviousItem, then adds,
 * updates or deletes. GetPreviousInfo and LogChanges read that stored copy, so they only see real
 * data after ManageUpdate has run. After a write that is not a delete, ManageUpdate either
 * maintains a single employee or location default (DB-identity mode) or replaces the full employee
 * and location relationship lists.
 */
using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class CustomizationUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.UpdateCustomization;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        private readonly WcfCustomizationUpdate mUpdate;
        /// <summary>
        /// Holds the stored state from before the write. It stays null until ManageUpdate runs, and
        /// also when no stored row was found; GetPreviousInfo reports either case as "(Empty)".
        /// </summary>
        private WcfCustomization mPreviousItem;
        /// <summary>
        /// Selects between the two relationship modes in ManageUpdate and is also passed to the
        /// validator and to CustomizationDb.
        /// </summary>
        private readonly bool mUseDbIdentity;

        public CustomizationUpdater(WcfCustomizationUpdate update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(CustomizationUpdater);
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
            return CustomizationChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfCustomizationUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var db = new CustomizationDb(logInfo.DbConnection, mUseDbIdentity);
            var getter = new WcfCustomizationGetter(logInfo.DbConnection);

            // Existence is decided by the update's own ID: a hit leads to update or delete, a miss
            // leads to add.
            mPreviousItem = getter.GetByPrimaryKey(mUpdate.Customization.ID);
            if (mPreviousItem == null)
            {
                db.Add(mUpdate.Customization);
            }
            else
            {
                if (mUpdate.Delete)
                {
                    //take down any relationships data on delete
                    db.UpdateEmployeeRelationships(mUpdate.Customization, null);
                    db.UpdateLocationRelationships(mUpdate.Customization, null);
                    // Relationships are cleared with null lists before the row itself is deleted,
                    // so no employee or location link is left pointing at the removed ID.
                    db.Delete(mUpdate.Customization.ID);
                }
                else
                {
                    db.Update(mUpdate.Customization);
                }
            }

            // Deletes skip all of the default and relationship handling below.
            if (!mUpdate.Delete)
            {
                //update default index
                if (mUseDbIdentity)
                {
                    // An employee ID takes precedence: the location branch runs only when
                    // EmployeeId is null, and when both are null nothing further is written.
                    if (mUpdate.EmployeeId != null)
                    {
                        var defaultId = db.GetEmployeeDefaultIdForType(mUpdate.EmployeeId.Value, mUpdate.Customization.CustomizationType);
                        // Example: the employee's current default of this type is 12 and this
                        // customization is 15, so customization 12 gets a pending update for
                        // active devices. If the current default is already 15, or there is none,
                        // nothing is queued. This check runs whether the update sets or clears the
                        // default.
                        if (defaultId != null && defaultId.Value != mUpdate.Customization.ID)
                        {   //mark the previous default perspective as needing update
                            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
                            pendingUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Customizations, defaultId.Value, logInfo.LogTime));
                        }

                        if (mUpdate.IsSetDefault)
                        {
                            db.SetEmployeeDefault(mUpdate.Customization, mUpdate.EmployeeId.Value);
                        }
                        else
                        {
                            db.ClearEmployeeDefault(mUpdate.Customization, mUpdate.EmployeeId.Value);
                        }
                    }
                    else if (mUpdate.LocationId != null)
                    {
                        var defaultId = db.GetLocationDefaultIdForType(mUpdate.LocationId.Value, mUpdate.Customization.CustomizationType);
                        // Follows the same rule as the employee branch, keyed by location instead
                        // of employee.
                        if (defaultId != null && defaultId.Value != mUpdate.Customization.ID)
                        {   //mark the previous default perspective as needing update
                            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
                            pendingUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Customizations, defaultId.Value, logInfo.LogTime));
                        }

                        if (mUpdate.IsSetDefault)
                        {
                            db.SetLocationDefault(mUpdate.Customization, mUpdate.LocationId.Value);
                        }
                        else
                        {
                            db.ClearLocationDefault(mUpdate.Customization, mUpdate.LocationId.Value);
                        }
                    }
                }
                else
                {
                    // Without DB identity the update carries complete ID lists. They go straight
                    // to the same relationship updates that the delete path calls with null.
                    db.UpdateEmployeeRelationships(mUpdate.Customization, mUpdate.EmployeeIds);
                    db.UpdateLocationRelationships(mUpdate.Customization, mUpdate.LocationIds);
                }
            }
        }
    }
}
