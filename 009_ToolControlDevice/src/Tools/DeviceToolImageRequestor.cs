using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Database;
using Database.Update;
using GuiShared;
using ToolControlGUI.MasterTools;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Tools
{
    public static class DeviceToolImageRequestor
    {
        /// <summary>
        /// Checks inventory tools for missing files, and requests them from server.
        /// </summary>
        /// <remarks>
        /// We do this when the tool images are needed, because it's much more efficient to do bulk instead of individual.
        /// If one is missing we assume many are, because tool map cache updates requests in chunks also.
        /// And we only acknowledge those in chunks
        /// So the missing dates are closely grouped
        /// There will be no reason to look for images further out.
        /// </remarks>
        public static void RequestMissingToolImages(IDeviceInfo deviceInfo)
        {
            bool addedSome = false;
            Log.Write("Checking for missing inventory image files");
            List<WcfFileTransferRequest> allToolImageRequests;
            using (DbConnection conn = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
            {
                conn.Open();
                allToolImageRequests = new Database.Getters.WcfMasterToolGetter(conn, deviceInfo.UserDefinedFieldCache).FilterByHasActiveInventoryAndImage()
                    .Select((mt) => new MasterToolImageGetter(mt, deviceInfo).FileInfo).ToList();
            }

            if (allToolImageRequests.Count > 0)
            {
                //not that efficient, but a good first approach
                string[] existingFileList = System.IO.Directory.GetFiles(new FileTypesLocator(allToolImageRequests[0]).Directory);
                var allMissing = allToolImageRequests.Where((expected) => !existingFileList.Contains(new FileTypesLocator(expected).FullPath)).ToList();

                if (allMissing.Count > 0)
                {
                    Log.Write($"Inserting {allMissing.Count} missing image file requests into db");
                    using (DbConnection conn = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
                    {
                        conn.Open();
                        var dbv = new FileTransferRequestDb(conn);
                        foreach (var missingToolImage in allMissing)
                        {
                            //fetch and check in case it's a pre-existing mismatch
                            var checkIfExists = dbv.GetIfExists(missingToolImage.Type, missingToolImage.TypeIndex, deviceInfo.Device.SerialNumber);
                            if (checkIfExists != null)
                            {
                                //fix the mismatch by deleting & re-adding
                                if (checkIfExists.TimeStampTicks != missingToolImage.TimeStampTicks) //fix the pre-existing mismatch
                                {
                                    // A stale row is replaced rather than updated, so its ID
                                    // changes.
                                    dbv.Delete(checkIfExists.ID);
                                    dbv.Add(missingToolImage);
                                    addedSome = true;
                                }
                            }
                            else
                            {
                                dbv.Add(missingToolImage);
                                addedSome = true;
                            }
                        }
                    }
                }
            }
            Log.Write("Checking for missing inventory image files complete");

            // Listeners are woken only when a row was really added or replaced, so a pass that
            // finds nothing new starts no transfer.
            if (addedSome)
            {
                deviceInfo.EventManager.GetEvent<GuiShared.Events.FileTransferRequestUpdateEvent>().Publish(null);
            }
        }
    }
}
