/*
 * Rebuilds one drawer of a device location from a sync snapshot. It first detaches every tool from
 * the drawer's pockets and deletes the pallets on those pockets. Then, for each snapshot pocket,
 * it makes sure the ROI exists, adds or updates the pocket, and puts the pocket's tool back.
 * Pockets the snapshot no longer lists are deleted, and all pallet rows are added again.
 * Validation and change logging return empty lists; on the service database the snapshot is
 * written to the general log instead.
 */
using System.Data;
using System.Linq;
using System.Text;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class DeviceDrawerSyncUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.UpdateDeviceDrawerSync;

        /// <summary>
        /// Snapshot of a single drawer, identified by DeviceLocationID and Drawer, holding
        /// per-pocket rows and optional pallet rows.
        /// </summary>
        private readonly WcfDeviceDrawerSyncInfo mUpdate;
        private readonly bool mIsServiceDb;

        public DeviceDrawerSyncUpdater(WcfDeviceDrawerSyncInfo update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        public string GetPreviousInfo()
        {
            return string.Empty;
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "null";
        }

        public string GetUpdateType()
        {
            return "DeviceDrawerSyncUpdater";
        }

        public System.Collections.Generic.List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new System.Collections.Generic.List<WcfEventLog>();
        }

        public System.Collections.Generic.List<WcfEventLog> RecordedEvents { get; } = new System.Collections.Generic.List<WcfEventLog>();

        public void ManageUpdate(LogInfo logInfo)
        {
            // Clearing PocketID on every tool in the drawer first means a tool absent from the
            // snapshot ends up in no pocket. Tools that are listed get their pocket set again
            // later in the loop.
            using (var command = DalFactory.GetDbCommand("UPDATE Tools SET PocketID = NULL\r\n                WHERE ID IN (\r\n                    SELECT t2.ID FROM Tools t2\r\n                    INNER JOIN Pockets p ON t2.PocketID = p.ID\r\n                    WHERE p.LocationID = @targetLocationID AND p.Drawer = @targetDrawer\r\n                )", logInfo.DbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationID", SqlDbType.Int, mUpdate.DeviceLocationID));
                command.Parameters.Add(DalFactory.GetDbParameter("@targetDrawer", SqlDbType.Int, mUpdate.Drawer));
                command.ExecuteNonQuery();
            }

            // Pallets on this drawer's pockets are removed so that the PalletInfo rows can be
            // added fresh at the end.
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM Pallets
            WHERE PalletPocketID IN (
            SELECT PalletPocketID FROM Pallets pall
            INNER JOIN Pockets pock ON pock.ID = pall.PalletPocketID
            WHERE pock.LocationID = @targetLocationID AND pock.Drawer = @targetDrawer)", logInfo.DbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationID", SqlDbType.Int, mUpdate.DeviceLocationID));
                command.Parameters.Add(DalFactory.GetDbParameter("@targetDrawer", SqlDbType.Int, mUpdate.Drawer));
                command.ExecuteNonQuery();
            }

            var roiGetter = new WcfRoiGetter(logInfo.DbConnection);
            var roiDb = new RoiDb(logInfo.DbConnection, mIsServiceDb);
            var pocketDb = new PocketsDb(logInfo.DbConnection, mIsServiceDb);

            var pocketGetter = new WcfPocketGetter(logInfo.DbConnection);
            // Loaded before the loop. Pockets matched by the snapshot are removed from this list,
            // so whatever remains afterwards is deleted.
            var devicePockets = pocketGetter.FilterByDrawerAndDeviceLocation(mUpdate.Drawer, mUpdate.DeviceLocationID);
            //for each pocket info:
            //  ensure roi exists on server
            //  ensure pocket exists; if it exists update it, otherwise create it
            //  assert tool ID now belongs to pocket
            //delete any pockets that still exist on the server that were not included in the pocket info rows
            foreach (var pocketInfo in mUpdate.PocketInfo)
            {
                // The ROI is looked up by the snapshot's local ID. When it is missing, the
                // snapshot's ROI is added and the pocket is pointed at the ID the ROI carries
                // after Add.
                var existingRoi = roiGetter.GetByPrimaryKey(pocketInfo.LocalRoiID);
                if (existingRoi == null)
                {
                    roiDb.Add(pocketInfo.Roi);
                    pocketInfo.Pocket.ROIID = pocketInfo.Roi.ID;
                }

                // Matching is against the drawer's current pockets only, using the local pocket
                // ID.
                var existingPocket = devicePockets.FirstOrDefault(edp => edp.ID == pocketInfo.LocalPocketID);
                if (existingPocket == null)
                {
                    pocketDb.Add(pocketInfo.Pocket);
                    //Update locally created pocket with the server pocket id
                    if (mUpdate.PalletInfo != null && mIsServiceDb)
                    {
                        // Pallet rows still hold the device's local pocket IDs. On the service
                        // database, any that refer to this new pocket are rewritten to the ID it
                        // carries after Add. Example: local pocket 3 stored as 240 turns
                        // PalletPocketID 3 into 240.
                        foreach (var pallet in mUpdate.PalletInfo)
                        {
                            if (pallet.PalletPocketID == pocketInfo.LocalPocketID)
                            {
                                pallet.PalletPocketID = pocketInfo.Pocket.ID;
                            }

                            if (pallet.ToolPocketID == pocketInfo.LocalPocketID)
                            {
                                pallet.ToolPocketID = pocketInfo.Pocket.ID;
                            }
                        }
                    }
                }
                else
                {
                    pocketDb.Update(pocketInfo.Pocket);
                    // Removing the match keeps it out of the leftover deletion below. Example:
                    // current pockets 5, 6 and 7 with snapshot pockets 5 and 9 give an update of
                    // 5, an add of 9, and deletion of 6 and 7.
                    devicePockets.Remove(existingPocket);
                }

                //asset the tool is placed back in the pocket
                using (var command = DalFactory.GetDbCommand("UPDATE Tools SET PocketID = @newPocketId WHERE ID = @targetId", logInfo.DbConnection))
                {
                    // Uses the pocket's ID after the add or update, while the tool is found by the
                    // snapshot's LocalToolID.
                    command.Parameters.Add(DalFactory.GetDbParameter("@newPocketId", SqlDbType.Int, pocketInfo.Pocket.ID));
                    command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, pocketInfo.LocalToolID));
                    command.ExecuteNonQuery();
                }
            }

            //delete any leftovers
            foreach (var pocket in devicePockets)
            {
                pocketDb.Delete(pocket.ID);
            }

            // Every pallet row is added as it stands after any remapping above.
            if (mUpdate.PalletInfo != null)
            {
                var palletsDb = new PalletsDb(logInfo.DbConnection);
                foreach (var pallet in mUpdate.PalletInfo)
                {
                    palletsDb.Add(pallet);
                }
            }

            if (mIsServiceDb)
            {
                var log = new StringBuilder();
                // An empty snapshot is logged as "No pockets"; pallet lines follow in either case.
                if (mUpdate.PocketInfo.Count == 0)
                {
                    log.AppendLine("No pockets");
                }
                else
                {
                    foreach (var info in mUpdate.PocketInfo)
                    {
                        log.AppendLine(info.LogInfo());
                    }
                }

                if (mUpdate.PalletInfo != null)
                {
                    foreach (var pallet in mUpdate.PalletInfo)
                    {
                        log.AppendLine(pallet.LogInfo());
                    }
                }

                Log.Write(log);
            }
        }

        public System.Collections.Generic.List<ValidationError> Validate(LogInfo logInfo)
        {
            return new System.Collections.Generic.List<ValidationError>(0);
        }
    }
}
