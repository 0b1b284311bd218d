/*
 * Applies one audit type change, whether add, update or delete, together with the type's links to
 * locations, maintenance types and status types. ManageUpdate reads the stored audit type before
 * changing it, and LogChanges and GetPreviousInfo use that stored copy, so they only have meaning
 * after ManageUpdate has run. The isServiceDb flag picks how the link-table writers are built and
 * decides whether unique names are cleared first. It also decides whether a delete of a missing
 * type throws, and whether link changes and deletions record events.
 */
using System;
using System.Collections.Generic;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class AuditTypeUpdater : IDbUpdateManager
    {
        private readonly WcfAuditTypeUpdate mUpdate;
        private WcfAuditType mPreviousItem;
        private readonly bool mIsServiceDb;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        
        public ToolControlSystem.Enums.ConditionLocations ConditionLocation { get; } = ToolControlSystem.Enums.ConditionLocations.Storage;

        public AuditTypeUpdater(WcfAuditTypeUpdate update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        public string GetUpdateType()
        {
            return nameof(AuditTypeUpdater);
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
            return AuditTypeChangeLogger.LogChanges(mUpdate.AuditType, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfAuditTypeUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mIsServiceDb);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            AuditTypeDb dbUpdater = new AuditTypeDb(logInfo.DbConnection, mIsServiceDb);

            if (!mIsServiceDb)
            {
                // This runs only outside the service database, and before both the lookup of the
                // stored type and any write.
                dbUpdater.ClearUniqueFieldsNotAssignedToId(mUpdate.AuditType.Id, mUpdate.AuditType.Name);
            }

            mPreviousItem = new WcfAuditTypeGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.AuditType.Id);

            // With no stored type, a delete request throws on the service database but ends
            // quietly elsewhere with the links untouched; any other request adds the type.
            if (mPreviousItem == null)
            {
                if (mUpdate.Delete)
                {
                    if (mIsServiceDb)
                    { 
                        throw new ArgumentException($"Cannot delete non-existing audit type id {mUpdate.AuditType.Id}");
                    }
                    return;
                }

                dbUpdater.Add(mUpdate.AuditType);
            }
            else if (mUpdate.Delete)
            {
                // Emptying the three lists, rather than leaving them null, makes the link updates
                // below run with no ids for this type before the type row is deleted at the end.
                mUpdate.Locations = new int[] { };
                mUpdate.MaintenanceTypes = new int[] { };
                mUpdate.StatusTypes = new int[] { };

                if (mIsServiceDb)
                {
                    // Only the service database writes and records a deletion event, using the
                    // name from the stored copy.
                    WcfEventLog log = AuditTypeLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, mUpdate.AuditType.Id, mPreviousItem.Name);
                    new EventLogDb(logInfo.DbConnection, mIsServiceDb).AddEventLog(log);
                    RecordedEvents.Add(log);
                }
            }
            else
            {
                dbUpdater.Update(mUpdate.AuditType);
            }

            // A null list leaves those links as they are, while a non-null list, even an empty
            // one, goes to the link writer. On the service database that writer is built from
            // logInfo and the events it returns are kept.
            if (mUpdate.Locations != null)
            {
                if (mIsServiceDb)
                {
                    // Recording events when updating locations -> purposefully not recording events for type
                    RecordedEvents.AddRange(new AuditTypesLocationsDb(logInfo).UpdateLocationsForAuditType(mUpdate.AuditType.Id, mUpdate.Locations));
                }
                else
                {
                    new AuditTypesLocationsDb(logInfo.DbConnection).UpdateLocationsForAuditType(mUpdate.AuditType.Id, mUpdate.Locations);
                }
            }

            if (mUpdate.MaintenanceTypes != null)
            {
                if (mIsServiceDb)
                {
                    // Recording events when updating maintenance types -> purposefully not recording events for type
                    RecordedEvents.AddRange(
                        new AuditTypesMaintenanceTypesDb(logInfo).UpdateMaintenanceTypesForAuditType(mUpdate.AuditType.Id, mUpdate.MaintenanceTypes));
                }
                else
                {
                    new AuditTypesMaintenanceTypesDb(logInfo.DbConnection).UpdateMaintenanceTypesForAuditType(mUpdate.AuditType.Id, mUpdate.MaintenanceTypes);
                }
            }

            if (mUpdate.StatusTypes != null)
            {
                if (mIsServiceDb)
                {
                    // Recording events when updating status types -> purposefully not recording events for type
                    RecordedEvents.AddRange(new AuditTypesStatusTypesDb(logInfo).UpdateStatusTypesForAuditType(mUpdate.AuditType.Id, mUpdate.StatusTypes));
                }
                else
                {
                    new AuditTypesStatusTypesDb(logInfo.DbConnection).UpdateStatusTypesForAuditType(mUpdate.AuditType.Id, mUpdate.StatusTypes);
                }
            }

            // The type is deleted last, after its link lists were emptied above; mPreviousItem is
            // never null here because a missing type has already returned or thrown.
            if (mUpdate.Delete)
            {
                dbUpdater.Delete(mPreviousItem);
            }
        }
    }
}
