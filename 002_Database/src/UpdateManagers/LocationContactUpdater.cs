/*
 * Links a contact to a location, taking the location id from Id1 of the relation, and remembers
 * the contact id that was linked before. Validate returns no errors and LogChanges returns no
 * events, so nothing is checked or logged here.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using Newtonsoft.Json;

namespace Database.UpdateManagers
{
    public class LocationContactUpdater : IDbUpdateManager
    {
        WcfIdRelation mUpdate;
        /// <summary>
        /// Contact id read in ManageUpdate; it stays 0 until then, so GetPreviousInfo returns "0"
        /// when called earlier.
        /// </summary>
        int mPreviousItem;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationContactUpdateRequest;
        List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();
       
        public LocationContactUpdater(WcfIdRelation update)
        {
            mUpdate = update;
        }

        public string GetUpdateType()
        {
            return "LocationContactUpdater";
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem.ToString();
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }
        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>(0);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var db = new LocationsContactsDb(logInfo.DbConnection);
            // Read before Add so the earlier link survives as previous info.
            mPreviousItem = db.GetContactIdForLocationId(mUpdate.Id1);
            db.Add(mUpdate);
        }
    }
}
