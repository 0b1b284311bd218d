/*
 * Adds any default status type whose id is not yet in the table and refreshes the protected
 * defaults that already exist. On a client database, new defaults get fresh custom text ids. On
 * the service database, each addition also queues a pending update for the active devices.
 * Existing protected types keep their user-set fields and take the rest from the defaults.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Database.Constants;
using Database.Getters;
using Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.TableFillers
{
    public static class StatusTypesTableFiller
    {
        public static void CreateDefaultStatusTypes(DbConnection dbConnection, bool isServiceDb, StringBuilder logs = null)
        {
            StatusTypeDb statusTypeDb = new StatusTypeDb(dbConnection, isServiceDb);

            // Text ids start one past the current maximum. Each added default on a client takes
            // two ids in a row, for name then abbreviation; for example, a maximum of 40 gives 41
            // and 42, then 43 and 44.
            int newTextId = new WcfCustomTextGetter(dbConnection, null, null).GetMaxId() + 1;
            List<WcfStatusType> statusTypes = new WcfStatusTypeGetter(dbConnection, null, null).GetAll();
            foreach (WcfStatusType defaultStatus in StatusTypeDefaults.GetDefaults())
            {
                // A default counts as missing when no existing status type has its Id.
                if (statusTypes.Count == 0 || statusTypes.All(st => st.Id != defaultStatus.Id)) //Not present
                {
                    if (!isServiceDb)
                    {
                        defaultStatus.NameText.Id = newTextId++;
                        defaultStatus.AbbrevText.Id = newTextId++;
                    }
                    logs?.AppendLine("Adding: " + defaultStatus.LogInfo());
                    statusTypeDb.Add(defaultStatus);

                    if (isServiceDb)
                    {
                        var clientQueueDb = new PendingUpdateDb(dbConnection);
                        clientQueueDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.StatusType, defaultStatus.Id, DateTime.UtcNow));
                    }
                }
                else if (defaultStatus.Protected)
                {
                    // Text ids, background, andon light behavior and custom behavior suppression
                    // are copied from the existing row. Behavior is kept unless the existing one
                    // is ReadOnly, in which case the default's behavior is used. UpdateSpecial
                    // gets both the new and the existing status type.
                    WcfStatusType existingStatusType = statusTypes.First(st => st.Id == defaultStatus.Id);
                    defaultStatus.NameText.Id = existingStatusType.NameText.Id;
                    defaultStatus.AbbrevText.Id = existingStatusType.AbbrevText.Id;
                    defaultStatus.Background = existingStatusType.Background;
                    defaultStatus.AndonLightBehavior = existingStatusType.AndonLightBehavior;
                    defaultStatus.SuppressCustomBehavior = existingStatusType.SuppressCustomBehavior;
                    if (existingStatusType.Behavior != StatusTypeBehaviors.ReadOnly)
                    {
                        defaultStatus.Behavior = existingStatusType.Behavior;
                    }
                    statusTypeDb.UpdateSpecial(defaultStatus, existingStatusType);
                }
            }
        }
    }
}
