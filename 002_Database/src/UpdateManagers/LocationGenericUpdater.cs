/*
 * Adds or updates one generic location. When the update deactivates a location that was active,
 * its template list is set to empty. The useDbIdentity flag is passed to the validator and to
 * LocationGenericDb, and it chooses how LocationTemplateDb is built. When the flag is false,
 * unique fields held by other ids are cleared first. ManageUpdate fills mPreviousItem, which
 * LogChanges and GetPreviousInfo read afterwards.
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
    public class LocationGenericUpdater : IDbUpdateManager
    {
        WcfLocationGeneric mUpdate;
        WcfLocationGeneric mPreviousItem;
        bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationUpdateRequest;
        List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public LocationGenericUpdater(WcfLocationGeneric update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "LocationGenericUpdater";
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
            return LocationGenericChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfLocationGenericValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var db = new LocationGenericDb(logInfo.DbConnection, mUseDbIdentity);
            if (!mUseDbIdentity)
            {
                // Clears unique fields matching this id and name on rows with other ids, before
                // the lookup and the write below.
                db.ClearUniqueFieldsNotAssignedToId(mUpdate.Id, mUpdate.Name);
            }

            mPreviousItem = db.GetById(mUpdate.Id);
            if (mPreviousItem == null)
            {
                db.Add(mUpdate);
            }
            else
            {
                // Once a row exists its name is fixed, so a rename attempt throws instead of
                // updating.
                if (mPreviousItem.Name != mUpdate.Name)
                {
                    throw new ArgumentException($"Cannot change name for location generic id {mUpdate.Id}");
                }
                db.Update(mUpdate);
            }

            // Only the change from active to deactivated on an existing row triggers this. A new
            // row added as deactivated, or one that was already deactivated, is left alone.
            if (mPreviousItem != null && !mPreviousItem.Deactivated && mUpdate.Deactivated)
            {
                var locationTemplateDb = mUseDbIdentity ? new LocationTemplateDb(logInfo) : new LocationTemplateDb(logInfo.DbConnection, mUseDbIdentity);
                // An empty junction array leaves the generic with no templates; the resulting
                // events are kept in RecordedEvents.
                mRecordedEvents.AddRange(locationTemplateDb.UpdateLocationTemplatesForGeneric(mUpdate.Id, new WcfTemplateGenericJunction[0]));
            }
        }
    }
}
