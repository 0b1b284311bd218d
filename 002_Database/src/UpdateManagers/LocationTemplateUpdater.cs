/*
 * Adds, updates or deletes one location template together with its links to generic locations.
 * ManageUpdate first loads the previous template, then writes the template row. It replaces the
 * generic links when Generics is non-null. For a delete it then clears the template from all
 * locations before removing the row. The useDbIdentity flag chooses how LocationTemplateDb is
 * built, skips clearing unique fields when set, and decides whether deleting a missing id throws.
 * Events from the link replacement, plus a deletion event when the flag is set, are collected in
 * RecordedEvents.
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
using ToolControlSystem.EventLog.DbChange;

namespace Database.UpdateManagers
{
    public class LocationTemplateUpdater : IDbUpdateManager
    {
        private WcfTemplateUpdate mUpdate;
        private WcfTemplateUpdate mPreviousItem;
        private bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationTemplateUpdateRequest;
        List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public LocationTemplateUpdater(WcfTemplateUpdate update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "LocationTemplateUpdater";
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
            return LocationTemplateChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfTemplateUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var db = mUseDbIdentity ? new LocationTemplateDb(logInfo) : new LocationTemplateDb(logInfo.DbConnection, mUseDbIdentity);
            if (!mUseDbIdentity)
            {
                // Clears unique fields matching this id and name on rows with other ids, before
                // the lookup.
                db.ClearUniqueFieldsNotAssignedToId(mUpdate.Id, mUpdate.Name);
            }

            mPreviousItem = db.GetById(mUpdate.Id);
            if (mPreviousItem == null)
            {
                if (mUpdate.Delete)
                {
                    // A delete of a missing id throws when useDbIdentity is set; otherwise it
                    // returns before any link or delete step below runs.
                    if (mUseDbIdentity)
                        throw new ArgumentException($"Cannot delete non-existing template id {mUpdate.Id}");
                    else
                        return;
                }
                db.Add(mUpdate);
            }
            else
            {
                if (mUpdate.Delete)
                {
                    // Emptying Generics makes the link step below remove every generic link before
                    // the row is deleted; this overwrites the field on the caller's object.
                    mUpdate.Generics = new WcfTemplateGenericJunction[0];
                    if (mUseDbIdentity)
                    {
                        // The event carries the previous name, as stored in the row being deleted.
                        mRecordedEvents.Add(LocationTemplateLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, mUpdate.Id, mPreviousItem.Name));
                    }
                }
                else
                {
                    // Renaming an existing template is rejected as a validation error of type
                    // IdChanged on the Name field, not applied.
                    if (mPreviousItem.Name != mUpdate.Name)
                    {
                        throw new ToolControlValidationException(ConditionLocations.LocationTemplateUpdateRequest,
                            new List<ValidationError>()
                            {
                                new ValidationError(mUpdate.Id, ValidationErrorTypes.IdChanged, FieldTypes.Name, string.Empty)
                            });
                    }
                    db.Update(mUpdate);
                }
            }

            // A null Generics leaves the existing links untouched, while an empty array removes
            // them all.
            if (mUpdate.Generics != null)
            {
                mRecordedEvents.AddRange(db.UpdateLocationGenericsForTemplate(mUpdate.Id, mUpdate.Generics));
            }

            // Deletion order is links first, then the template is cleared from every location,
            // then the row is removed. A delete of a missing id never gets here, because it
            // returned or threw above.
            if (mUpdate.Delete)
            {
                new LocationDb(logInfo.DbConnection, mUseDbIdentity).ClearTemplateFromAllLocations(mUpdate.Id);
                db.Delete(mUpdate);
            }
        }
    }
}
