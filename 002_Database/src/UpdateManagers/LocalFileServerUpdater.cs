/*
 * Applies one requested local file server change to the database: an add, an update or a delete.
 * It also keeps the row as it stood before, for change logging. ManageUpdate must run before
 * LogChanges and GetPreviousInfo, because only ManageUpdate loads that earlier row into
 * mPreviousItem. The isServiceDb flag decides how LocalFileServerDb is built and how validation
 * runs. It also decides whether deleting a missing id throws or does nothing. Events produced
 * while detaching a deleted server from its configurations are collected in RecordedEvents.
 */
using System;
using System.Collections.Generic;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class LocalFileServerUpdater : IDbUpdateManager
    {
        private readonly WcfLocalFileServer mUpdate;
        /// <summary>
        /// Stays null until ManageUpdate reads it, and stays null when the id did not exist yet.
        /// </summary>
        private WcfLocalFileServer mPreviousItem;
        private readonly bool mIsServiceDb;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocalFileServerUpdateRequest;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        public LocalFileServerUpdater(WcfLocalFileServer update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        public string GetUpdateType()
        {
            return "LocalFileServerUpdater";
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
            return LocalFileServerChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<ToolControlSystem.ValidationError> Validate(LogInfo logInfo)
        {
            return WcfLocalFileServerValidator.Validate(mUpdate, logInfo.DbConnection, mIsServiceDb);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // A service database gets LocalFileServerDb built from the whole LogInfo; otherwise
            // only the connection and the flag are passed.
            var db = mIsServiceDb ? new LocalFileServerDb(logInfo) : new LocalFileServerDb(logInfo.DbConnection, mIsServiceDb);
            // Read before any write, so the previous state reflects the database before this
            // update; the getter's two extra arguments are passed as null.
            mPreviousItem = new WcfLocalFileServerGetter(logInfo.DbConnection, null, null).GetByPrimaryKey(mUpdate.Id);
            if (mPreviousItem == null)
            {
                if (mUpdate.Delete)
                {
                    // Deleting an id that does not exist is an error on the service database;
                    // otherwise it is a no-op that adds and records nothing.
                    if (mIsServiceDb)
                        throw new ArgumentException($"Cannot delete non-existing local file server id {mUpdate.Id}");
                    else
                        return;
                }
                db.Add(mUpdate);
            }
            else
            {
                if (mUpdate.Delete)
                {
                    // Passing null as the replacement swaps this server out of every configuration
                    // before the row is deleted, and the returned events are kept.
                    RecordedEvents.AddRange(db.SwapLocalFileServersAllConfigurations(mUpdate.Id, null));
                    // Only on the service database are these events written to the event log here;
                    // otherwise they remain only in RecordedEvents.
                    if (mIsServiceDb && RecordedEvents.Count > 0)
                    {
                        var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                        foreach (var e in RecordedEvents)
                        {
                            eventLogDb.AddEventLog(e);
                        }
                    }
                    db.Delete(mUpdate);
                }
                else
                {
                    db.Update(mUpdate);
                }
            }
        }
    }
}
