/*
 * Synchronizes one device drawer with the service in three steps. It reads the drawer's pocket and
 * pallet sync info from the local database, sends that info with the employee id to the service,
 * then applies the returned pocket data locally. Each database step opens its own connection, so
 * no connection stays open during the service call.
 */
using System.Data.Common;
using System.Transactions;
using Common;
using Database;
using Database.Update;
using System.Collections.Generic;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    public class DeviceDrawerSyncer
    {
        public void SyncWithService(IDeviceService service, DbConnectionStringBuilder dbConnectionString, int employeeId,
            int deviceLocationId, int drawerNumber, IUserDefinedFieldCacheProvider udfCache)
        {
            WcfDeviceDrawerSyncInfo requestInfo;
            Log.Write($"About to sync drawer {drawerNumber} to service");

            using (DbConnection dbConnection = DalFactory.GetDbConnection(dbConnectionString))
            {
                dbConnection.Open();
                DeviceToolSyncDb db = new DeviceToolSyncDb(dbConnection, employeeId, udfCache);
                requestInfo = db.GetDrawerSyncInfoForService(drawerNumber, deviceLocationId);
            }

            Log.Write($"Syncing {requestInfo.PocketInfo.Count} pockets with {requestInfo.PalletInfo?.Count ?? 0} pallet relationships to service");
            List<WcfPocketSyncData> syncData = service.SyncDeviceDrawer(requestInfo, employeeId);
            Log.Write("Service returned drawer sync data, processing...");

            // The connection is opened inside the scope so the remap joins the transaction. If
            // RemapDevicePockets throws, Complete is never reached and its changes roll back
            // together.
            using (TransactionScope transaction = new TransactionScope())
            {
                using (DbConnection dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                {
                    dbConnection.Open();
                    DeviceToolSyncDb db = new DeviceToolSyncDb(dbConnection, employeeId, udfCache);
                    db.RemapDevicePockets(syncData);
                }

                transaction.Complete();
            }

            Log.Write("Done syncing drawer to service");
        }
    }
}
