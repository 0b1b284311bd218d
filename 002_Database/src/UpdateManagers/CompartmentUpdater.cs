/*
 * Applies a batch of compartment updates for service or device databases, chosen by the
 * constructor. ManageUpdate walks the batch in order, finds each stored compartment by location
 * and compartment number, and deletes, adds or updates it. It collects the stored items in
 * mPreviousItem for LogChanges and GetPreviousInfo. A database error on a write is treated as a
 * tool id clash: the row is written without its tool id, and the full row is written again after
 * the batch, once other compartments may have released that tool. Service databases also adjust
 * tools-in-process records, and device databases queue pending updates per compartment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class CompartmentUpdater : IDbUpdateManager
    {
        /// <summary>
        /// At most one of mIsServiceDb and mIsDeviceDb is true; the first constructor leaves both
        /// false when isServiceDb is false.
        /// </summary>
        private readonly bool mIsServiceDb;
        private readonly bool mIsDeviceDb;
        private readonly EventLogInfo mEventLogInfo;
        private readonly List<WcfCompartmentUpdate> mUpdate;
        private readonly List<WcfCompartment> mPreviousItem = new List<WcfCompartment>();
        /// <summary>
        /// mPreviousLocation and mLocationParentId cache the last parent lookup, so a batch of
        /// compartments at one location queries LocationTreeDb once.
        /// </summary>
        private int? mPreviousLocation;
        private int? mLocationParentId;


        private int GetLocationParentId(System.Data.Common.DbConnection dbConnection, WcfCompartment compartment)
        {
            if (mPreviousLocation != compartment.LocationID)
            {
                mLocationParentId = new LocationTreeDb(dbConnection).GetParentLocationLoggingForLocationId(compartment.LocationID);
                mPreviousLocation = compartment.LocationID;
            }
            // The cached value is reused while consecutive calls pass the same LocationID; a
            // different location triggers a fresh lookup.
            return mLocationParentId.Value;
        }

        public ConditionLocations ConditionLocation => ConditionLocations.LocationExists | ConditionLocations.CompartmentExists | ConditionLocations.CategoryExists | ConditionLocations.PrimaryOrganization;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        /// <summary>
        /// Filled by ManageUpdate with the distinct tool ids that were requested or previously
        /// stored, and filled even when clashes occurred.
        /// </summary>
        public List<int> AssociatedToolIds { get; } = new List<int>();

        public CompartmentUpdater(List<WcfCompartmentUpdate> update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
            mIsDeviceDb = false;
        }

        public CompartmentUpdater(List<WcfCompartmentUpdate> update, EventLogInfo eventLogInfo)
        {
            mUpdate = update;
            mIsServiceDb = false;
            mIsDeviceDb = true;
            mEventLogInfo = eventLogInfo;
        }


        public string GetUpdateType()
        {
            return "CompartmentUpdater";
        }

        public string GetUpdateInfo()
        {
            if (mUpdate == null)
            {
                return "(Empty)";
            }
            return string.Join(";", mUpdate.Select(u => u.LogInfo()));
        }

        public string GetPreviousInfo()
        {
            if (mPreviousItem == null)
            {
                return "(Empty)";
            }
            return string.Join(";", mPreviousItem.Select(u => u.LogInfo()));
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            if (mIsServiceDb)
            {
                return new List<WcfEventLog>();
            }
            // Pairs each update with the stored compartment at the same location and number, or
            // with null for a new one, so it is meaningful only after ManageUpdate. Service
            // databases produce no change events here.
            return mUpdate.SelectMany(update => CompartmentChangeLogger.LogChanges(update, mPreviousItem.FirstOrDefault(item => (item.CompartmentNumber == update.CompartmentNumber) && (item.LocationID == update.LocationID)), mEventLogInfo, logInfo?.LogTime)).ToList();
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfCompartmentUpdateValidator.Validate(mUpdate, logInfo?.DbConnection);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var getter = new WcfCompartmentGetter(logInfo.DbConnection);
            var db = new CompartmentDb(logInfo.DbConnection, mIsServiceDb, mIsDeviceDb);
            ToolsInProcessDb inProcessDb = null;
            if (mIsServiceDb)
            {
                inProcessDb = new ToolsInProcessDb(logInfo.DbConnection);
                // A single update that both clears all previous items and deletes wipes the whole
                // location. Tools in process are adjusted for the entire device, every compartment
                // row at the location is removed, and nothing else runs.
                if ((mUpdate.Count == 1) && mUpdate[0].ClearAllPreviousItems && mUpdate[0].IsDeleting)
                {
                    inProcessDb.UpdateForAbandonedOrChangedCompartmentEntireDevice(mUpdate[0].LocationID, GetLocationParentId(logInfo.DbConnection, mUpdate[0]));
                    db.DeleteAllForLocation(mUpdate[0].LocationID);
                    return;   // nothing more to do!!!!!
                }
            }
            var conflictingToolIdUpdates = new List<WcfCompartment>();
            // Starts with the requested tool ids. The loop appends each stored tool id, so
            // AssociatedToolIds covers tools moved out as well as tools moved in.
            var toolIds = mUpdate.Select(u => u.ToolID).ToList();
            foreach (var update in mUpdate)
            {
                var previousItem = getter.GetByDeviceLocationAndCompartmentNumber(update.LocationID, update.CompartmentNumber);
                if (previousItem != null)
                {
                    mPreviousItem.Add(previousItem);
                }
                toolIds.Add(previousItem?.ToolID);
                if (update.IsDeleting)
                {
                    if (previousItem == null)
                    {
                        Log.Write("Ignoring request to delete non-existing item: " + update.LogInfo());   // we ignore this on the assumption that there are conditions where this would be ok.
                    }
                    else
                    {
                        // The stored row found by location and number is the one deleted; a
                        // mismatched update id only produces a warning.
                        if (previousItem.ID != update.ID)
                        {
                            Log.Write(Log.Type.Warning, $"Unexpected ID mismatch ... deleting existing: Existing={previousItem.ID}, Update={update.ID}");
                        }
                        if (mIsDeviceDb)
                        {
                            // Device databases remove the compartment's event rows before the
                            // compartment itself.
                            new CompartmentEventDb(logInfo.DbConnection).Delete(previousItem.ID);
                        }
                        db.Delete(previousItem.ID);
                        if (mIsServiceDb)
                        {
                            // Service databases then update tools-in-process for the removed
                            // compartment, using the cached parent location.
                            inProcessDb.UpdateForAbandonedOrChangedCompartment(update.CompartmentNumber, update.LocationID, GetLocationParentId(logInfo.DbConnection, update));
                        }
                    }
                }
                else
                {
                    if (previousItem == null)
                    {
                        if (mIsDeviceDb)
                        {
                            // New compartments in a device database take the next local id from
                            // the getter in place of the update's id.
                            update.ID = getter.GetNextAvailableLocalId();
                        }

                        // On a DbException the update is remembered and a clone without ToolID is
                        // written instead. The clone's ID is copied back so the final pass targets
                        // the same row. A failure on this retry is not caught.
                        void dbUpdateSequence(Action<WcfCompartment> dbChange)
                        {
                            try
                            {
                                dbChange(update);
                            }
                            catch (System.Data.Common.DbException ex)
                            {
                                Log.Write("Probable ToolID conflict detected " + ex.Message + ": " + update.LogInfo());
                                conflictingToolIdUpdates.Add(update);
                                var modifiedUpdate = update.Clone();
                                modifiedUpdate.ToolID = null;
                                dbChange(modifiedUpdate);
                                update.ID = modifiedUpdate.ID;
                            }
                        }
                        dbUpdateSequence(db.Add);
                    }
                    else
                    {
                        if (previousItem.ID != update.ID)
                        {
                            Log.Write(Log.Type.Warning, $"Unexpected ID mismatch ... updating existing: Existing={previousItem.ID}, Update={update.ID}");
                            // The stored row's id is forced onto the update so the write targets
                            // the existing row.
                            update.ID = previousItem.ID;
                        }

                        void dbUpdateSequence(Action<WcfCompartment> dbChange)
                        {
                            try
                            {
                                dbChange(update);
                            }
                            catch (System.Data.Common.DbException ex)
                            {
                                Log.Write("Probable ToolID conflict detected " + ex.Message + ": " + update.LogInfo());
                                conflictingToolIdUpdates.Add(update);
                                var modifiedUpdate = update.Clone();
                                modifiedUpdate.ToolID = null;
                                dbChange(modifiedUpdate);
                                update.ID = modifiedUpdate.ID;
                            }
                        }

                        dbUpdateSequence(db.Update);
                        // A compartment changing from a type that supports tools in process to one
                        // that does not also has its tools-in-process records updated.
                        if (mIsServiceDb && previousItem.Type.SupportsToolsInProcess() && !update.Type.SupportsToolsInProcess())
                        {
                            inProcessDb.UpdateForAbandonedOrChangedCompartment(update.CompartmentNumber, update.LocationID, GetLocationParentId(logInfo.DbConnection, update));
                        }
                    }
                }
            }
            // Second pass for clashes. Each remembered update still holds its original ToolID, so
            // writing it now can succeed once earlier updates in the batch have moved that tool
            // elsewhere. Failures here are not caught.
            conflictingToolIdUpdates.ForEach(update => db.Update(update));
            AssociatedToolIds.AddRange(toolIds.Where(id => id.HasValue).Select(id => id.Value).Distinct());  // we do these regardless of whether error or not.
            if (mIsDeviceDb)
            {
                // One pending Compartment update is created for each item in the batch, keyed by
                // compartment number and filed under the device location from mEventLogInfo.
                var pendingUpdates = mUpdate.Select(update => new WcfPendingUpdate(PendingUpdateTypes.Compartment, update.CompartmentNumber, logInfo.LogTime) { LocationId = mEventLogInfo.DeviceLocationId }).ToList();

                new PendingUpdateDb(logInfo.DbConnection).UpdateForDevice(pendingUpdates, logInfo.LogTime);
            }
        }





    }
}
