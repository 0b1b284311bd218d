/*
 * Syncs part number defaults to the service. It collects local defaults, adds defaults built for
 * master tools that no default references but that are assigned to tools, and sends them to the
 * service in batches of 100. Reading uses one connection that is closed before syncing. Each
 * batch's results are then remapped locally on a fresh connection inside its own TransactionScope,
 * so a failure rolls back only that batch while earlier batches stay committed. Returns the ids
 * found in the results without duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database;
using Database.Getters;
using Database.Update;
using Common;

namespace GuiShared.ServiceInterface
{
    public class DevicePartNumberSyncer
    {
        public List<int> SyncWithService(IDeviceService service, System.Data.Common.DbConnectionStringBuilder dbConnectionString, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
        {
            Log.Write("About to sync part numbers to service");

            //get the device defaults (local) that are associated with MasterToolData
            List<WcfNewToolMasterInfo> localDefaults;
            using (var con = DalFactory.GetDbConnection(dbConnectionString))
            {
                con.Open();
                localDefaults = new WcfNewToolMasterInfoGetter(con).FilterByLocalIdAndLocalMasterIdDefault();
                List<WcfMasterTool> masterToolsToUploadToService = new WcfMasterToolGetter(con, udfCache).FilterByLocalIdsNotReferencedByDefaultAndAssignedToTools();
                //check for master tools that aren't referenced by defaults
                List<WcfNewToolMasterInfo> defaultsForMasterToolsNotReferenced = masterToolsToUploadToService.Select(mr => new WcfNewToolMasterInfo(-1, mr.PartNumber, mr.Description, mr.Id, mr.IssueBehavior, mr.IssueUnit)).ToList();
                localDefaults.AddRange(defaultsForMasterToolsNotReferenced);
            }

            //sync local defaults to the service, and update the local db based on the results from the service
            int count = localDefaults.Count;
            const int batchSize = 100;
            Log.Write("Syncing " + count + " default part numbers to service in batches of " + batchSize);

            List<int> updateIds = new List<int>();
            // For example, 250 entries give batches starting at 0, 100 and 200, with sizes 100,
            // 100 and 50. With no entries the service is never called and an empty list is
            // returned.
            for (int i = 0; i < count; i += batchSize)
            {
                // Fault exceptions from the service become ToolControlException, which stops the
                // loop before that batch changes the local database.
                List<WcfDevicePartNumberSyncInfo> syncResult = ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => service.SyncDevicePartNumbers(localDefaults.Skip(i).Take(batchSize).ToList()));
                // Only the local remapping is inside the transaction. The service call for this
                // batch has already returned when the scope opens.
                using (var scope = new TransactionScope())
                {
                    using (var con = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        con.Open();
                        new DevicePartNumberSyncDb(con, deviceLocationId, udfCache).RemapDevicePartNumbers(syncResult);
                    }
                    // Without Complete, disposing the scope rolls the remapping back.
                    scope.Complete();
                }

                // Both the default's master id and the updated master tool's id are collected, and
                // the same id may appear from several results or batches.
                updateIds.AddRange(syncResult.Select(r => r.DeviceDefaultTool.MasterIdDefault));
                updateIds.AddRange(syncResult.Select(r => r.MasterToolUpdate.Id));
            }

            Log.Write("Done syncing part numbers to service");
            // Distinct removes the repeats collected across batches.
            return updateIds.Distinct().ToList();
        }
    }
}
