/*
 * Brings a device's local database in line with a service it joins, in one of two modes. The
 * backup mode clears local tables and then restores the service's copy. The merge mode rewrites
 * local identities to the joining ones, syncs sub locations, part numbers, drawers and tools with
 * the service, and then re-imports exported kits. Both modes work on the caller's DbConnection,
 * enlisting it in each TransactionScope so each block commits or rolls back as a unit, and report
 * progress through an optional callback. The other public methods are the building blocks these
 * two call.
 */
using Common;
using System;
using System.Data.Common;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Transactions;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;



namespace GuiShared.ServiceInterface
{
    public static class JoinServiceOperations
    {
        /// <summary>
        /// Restore path: the tables are cleared first and then refilled from the service backup,
        /// with no transaction joining the two steps here.
        /// </summary>
        public static void SyncDatabaseWithServiceBackupMode(DbConnection dbConnection, WcfDeviceJoinServiceInfo joinServiceInfo,
                                          string deviceSerialNumber, IFileStreamService streamService, IDisplayManagerBase info,
                                          WcfServiceInfo serviceInfo, Action<AbstractJoinServiceBGW.ReportProgressGroupingIds, string> statusCallback)
        {
            statusCallback?.Invoke(AbstractJoinServiceBGW.ReportProgressGroupingIds.Synchronizing, GUIStrings.Restore + ": " + GUIStrings.Preparing);
            // Passing false for isMerging marks this clear as a restore rather than a merge.
            ClearDatabaseForSync(dbConnection, joinServiceInfo, deviceSerialNumber, false, info.UserDefinedFieldCache);

            statusCallback?.Invoke(AbstractJoinServiceBGW.ReportProgressGroupingIds.Synchronizing, GUIStrings.Restore + ": " + GUIStrings.Downloading);
            DownloadFromServiceBackup(dbConnection, streamService, info, joinServiceInfo, serviceInfo);
        }

        public static void SyncDatabaseWithServiceMergeMode(DbConnection dbConnection, WcfDeviceJoinServiceInfo joinServiceInfo, string deviceSerialNumber, IDeviceService deviceService, IFileStreamService streamService,
                                                                                             WcfServiceInfo serviceInfo, IDeviceInfoBase deviceInfo, bool deactivateBackup, Action<AbstractJoinServiceBGW.ReportProgressGroupingIds, string> statusCallback, IJoinServiceKitHandler kitHandler = null)
        {
            // A location with drawers must be leaf-only. The sub location branch below runs only
            // for drawerless locations, so a drawer location that could hold sub locations is
            // rejected before any data is touched.
            if (deviceInfo.DeviceLocation.LocationType.HasDrawers() && !deviceInfo.DeviceLocation.LocationType.IsLeafOnly())
            {
                throw new NotSupportedException("Assuming that location with drawers will not have sub locations in join service merge mode.");
            }

            // The employee overwrite and the kit export commit together and before the remap, so
            // kits are written out while the data still has its pre-remap identities. They are
            // read back in at the end of the method.
            using (TransactionScope ts1 = new TransactionScope())
            {
                // The connection was opened outside the scope, so it has to be enlisted explicitly
                // for its commands to join the ambient transaction.
                dbConnection.EnlistTransaction(Transaction.Current);
                new DevicePreServiceJoinPrepper().JoiningEmployeeOverwrite(dbConnection, joinServiceInfo.JoiningEmployeeId, deviceInfo.DeviceLocation.Id);
                kitHandler?.ExportKitsToFile(dbConnection, joinServiceInfo.JoiningEmployeeId, deviceInfo.UserDefinedFieldCache, true);
                ts1.Complete();
            }

            // The remap runs in its own scope. Its changes commit separately from the first
            // block's.
            using (TransactionScope ts2 = new TransactionScope())
            {
                dbConnection.EnlistTransaction(Transaction.Current);
                RemapDatabaseForSync(dbConnection, deviceInfo, deviceInfo.DeviceLocation, joinServiceInfo, deviceSerialNumber);
                ts2.Complete();
            }

            // device serial number has changed, use new one going forward
            if (joinServiceInfo.JoiningSerialNumber != null) { deviceSerialNumber = joinServiceInfo.JoiningSerialNumber; }

            // sub locations - get sub location list from the database, then get updates from the service
            if (!deviceInfo.DeviceLocation.LocationType.HasDrawers())
            {
                // JoinServiceMerge is called here for drawerless locations and after the drawer
                // loop for drawer locations. Both checks test HasDrawers, so it runs exactly once
                // per merge.
                Log.Write($"About to request JoinServiceMerge to update pre-existing tools/sub locations on service, deactivate tools = {deactivateBackup}");
                statusCallback?.Invoke(AbstractJoinServiceBGW.ReportProgressGroupingIds.Synchronizing, GUIStrings.Update + ": " + GUIStrings.Previous + " " + GUIStrings.Tools);
                deviceService.JoinServiceMerge(deactivateBackup);

                DeviceSubLocationSyncer subSyncer = new DeviceSubLocationSyncer();
                // Sub locations are gathered for the joining location. A null result means there
                // is nothing to send.
                WcfDeviceSubLocationSyncInfo SubLocationSyncInfo = subSyncer.GetSubLocationSyncInfo(dbConnection, joinServiceInfo.JoiningLocationId);
                if (SubLocationSyncInfo != null)
                {
                    Log.Write($"Sending {SubLocationSyncInfo.SubLocations.Count} active sublocations to service for sync");
                    statusCallback?.Invoke(AbstractJoinServiceBGW.ReportProgressGroupingIds.Synchronizing, GUIStrings.SubLocations);
                    WcfDeviceSubLocationSyncInfo info = deviceService.SyncSubLocations(SubLocationSyncInfo);

                    // If the service reports any tag or customer id conflict, the merge stops here
                    // with an exception. The earlier scopes have already committed by this point.
                    if (info.SubLocations.Any(r => r.TagConflict || r.CustomerIdConflict))
                    {
                        throw new NotImplementedException("tag/customer id conflict needs to be handled!");
                    }

                    Log.Write($"Remapping sub locations after service sync");
                    // Local sub location rows are remapped to the records the service returned,
                    // inside their own transaction.
                    using (TransactionScope ts = new TransactionScope())
                    {
                        dbConnection.EnlistTransaction(Transaction.Current);
                        subSyncer.RemapSubLocations(dbConnection, info.SubLocations);
                        ts.Complete();
                    }
                }
                else
                {
                    Log.Write($"No sub locations to sync");
                }
            }

            // database related downloads
            statusCallback?.Invoke(AbstractJoinServiceBGW.ReportProgressGroupingIds.Synchronizing, GUIStrings.Database + ": " + GUIStrings.Preparing);
            DevicePreServiceJoinPrepper preJoinPrepper = new DevicePreServiceJoinPrepper();
            try
            {
                // A five minute timeout keeps the clear and the download atomic. If the download
                // fails, the cleared tables roll back rather than staying empty.
                using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, new TimeSpan(0, 5, 0)))
                {
                    dbConnection.EnlistTransaction(Transaction.Current);
                    // isMerging is true here. The serial number is the joining one when the
                    // service supplied it.
                    preJoinPrepper.ClearTablesBeforeSync(dbConnection, joinServiceInfo.JoiningEmployeeId, deviceSerialNumber, joinServiceInfo.JoiningLocationId, true, deviceInfo.UserDefinedFieldCache);

                    statusCallback?.Invoke(AbstractJoinServiceBGW.ReportProgressGroupingIds.Synchronizing, GUIStrings.Database + ": " + GUIStrings.Downloading);
                    new DbSyncerMerge(joinServiceInfo.JoiningEmployeeId, joinServiceInfo.JoiningLocationId, deviceInfo).SyncWithService(streamService, dbConnection, serviceInfo);
                    ts.Complete();
                }
            }
            catch (Exception)
            {
                Log.Write("Refreshing udf cache after error during transaction scope");
                deviceInfo.UserDefinedFieldCache?.RefreshCache();
                throw;
            }

            statusCallback?.Invoke(AbstractJoinServiceBGW.ReportProgressGroupingIds.Synchronizing, GUIStrings.PartNumbers);
            // Part numbers and, below, drawers and tools are synced using the connection string,
            // not the enlisted connection, and outside any scope in this method.
            new DevicePartNumberSyncer().SyncWithService(deviceService, deviceInfo.DbConnectionString, joinServiceInfo.JoiningLocationId, deviceInfo.UserDefinedFieldCache);

            // the below is only needed for locations with drawers
            if (deviceInfo.DeviceLocation.LocationType.HasDrawers())
            {
                DeviceDrawerSyncer drawerSyncer = new DeviceDrawerSyncer();
                // Drawers 1 through 14 inclusive are synced one call each, and the status text
                // shows the current drawer number.
                for (int i = 1; i <= 14; i++)
                {
                    statusCallback?.Invoke(AbstractJoinServiceBGW.ReportProgressGroupingIds.Synchronizing, $"{GUIStrings.Pockets} ({GUIStrings.Drawer}: {i})");
                    drawerSyncer.SyncWithService(deviceService, deviceInfo.DbConnectionString, joinServiceInfo.JoiningEmployeeId, joinServiceInfo.JoiningLocationId, i, deviceInfo.UserDefinedFieldCache);
                }

                Log.Write($"About to abandon pre-existing tools on service, deactivate = {deactivateBackup}");
                statusCallback?.Invoke(AbstractJoinServiceBGW.ReportProgressGroupingIds.Synchronizing, GUIStrings.Update + ": " + GUIStrings.Previous + " " + GUIStrings.Tools);
                deviceService.JoinServiceMerge(deactivateBackup);
            }

            statusCallback?.Invoke(AbstractJoinServiceBGW.ReportProgressGroupingIds.Synchronizing, GUIStrings.Inventory);

            DeviceToolSyncer toolSyncer = new DeviceToolSyncer();
            // Tools are synced for the joining employee. The post-join fixup for the joining
            // location follows.
            toolSyncer.SyncWithService(deviceService, deviceInfo.DbConnectionString, joinServiceInfo.JoiningEmployeeId, deviceInfo.UserDefinedFieldCache);

            preJoinPrepper.DeviceToolFixupPostJoin(dbConnection, joinServiceInfo.JoiningLocationId);


            //kits
            if (kitHandler != null)
            {
                // Both re-import calls use the same file locator. UpdateInfo hands the handler the
                // join info and services it needs before reading the exported kits.
                var kitFilterLocator = ServiceJoinFileOps.GetKitExportNoPocketsFileTypesLocator();
                kitHandler.UpdateInfo(joinServiceInfo, deviceService, streamService);
                // bring in pocketless kits first
                kitHandler.ReimportNoPocketsKitsFromFile(kitFilterLocator);
                //bring in kits in pockets
                kitHandler.ReimportKitsInPocketsFromFile(kitFilterLocator, dbConnection);
            }

        }

        /// <summary>
        /// The order matters: old service events and updates are cleared, the employee is
        /// overwritten, sync preparation runs, and the device is then remapped to the joining
        /// location, tool, serial number and employee. Callers wrap this in a transaction, as the
        /// merge mode does.
        /// </summary>
        public static void RemapDatabaseForSync(DbConnection dbConnection, IDisplayManagerBase info, WcfLocation deviceLocation, WcfDeviceJoinServiceInfo joinServiceInfo,
                                                string deviceSerialNumber)
        {
            DevicePreServiceJoinPrepper joinPrepper = new DevicePreServiceJoinPrepper();
            joinPrepper.PreClearOldServiceEventsAndUpdates(dbConnection);

            // overwrite employee ID in transaction/users/current user
            joinPrepper.JoiningEmployeeOverwrite(dbConnection, joinServiceInfo.JoiningEmployeeId, deviceLocation.Id);

            // if any sync preparation needs to happen, do that
            joinPrepper.SyncPrep(dbConnection, joinServiceInfo.JoiningEmployeeId, deviceLocation.Id, info.UserDefinedFieldCache);

            // remap device service info
            joinPrepper.DeviceRemap(dbConnection, deviceSerialNumber, joinServiceInfo.JoiningLocationId, joinServiceInfo.JoiningToolId, joinServiceInfo.JoiningSerialNumber,
                                    joinServiceInfo.JoiningEmployeeId, info.UserDefinedFieldCache);
        }




        /// <summary>
        /// Forwards to ClearTablesBeforeSync with the joining employee and location. isMerging is
        /// false for a restore and true for a merge.
        /// </summary>
        public static void ClearDatabaseForSync(DbConnection dbConnection, WcfDeviceJoinServiceInfo joinServiceInfo, string deviceSerialNumber, bool isMerging, IUserDefinedFieldCacheProvider udfCache)
        {
            new DevicePreServiceJoinPrepper().ClearTablesBeforeSync(dbConnection, joinServiceInfo.JoiningEmployeeId, deviceSerialNumber, joinServiceInfo.JoiningLocationId,
                                                                    isMerging, udfCache);
        }


        public static void DownloadFromServiceBackup(DbConnection dbConnection, IFileStreamService streamService, IDisplayManagerBase info, WcfDeviceJoinServiceInfo joinServiceInfo, WcfServiceInfo serviceInfo)
        {
            // The restore syncer is used through its DbSyncer base and targets the joining
            // location.
            DbSyncer syncer = new DbSyncerRestore(joinServiceInfo.JoiningLocationId, info);
            syncer.SyncWithService(streamService, dbConnection, serviceInfo);
        }

    }

}
