/*
 * Applies a retrained drawer layout to the database. ManageUpdate first marks the drawer's camera
 * training invalid and removes pockets. It then walks the added or updated foam file items,
 * finding or creating master tools, default tools, ROIs and pockets, and queues tool change
 * updates in ToolUpdatesNeeded. Tools whose pockets were removed collect in OrphanedTools, and a
 * tool is taken off that list when a later item places it again. Pallet links are added only after
 * every pocket exists, and a drawer-training pending update is written last.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Database;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.UpdateManagers;
using Database.Validators;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// Database update manager built from a drawer training result; the constructor only stores its
    /// inputs, and all database work happens in ManageUpdate.
    /// </summary>
    public class DeviceDrawerTrainingUpdater : IDbUpdateManager
    {
        /// <summary>
        /// Each entry pairs a foam file item with the ID of an existing tool for it, or -1 when the
        /// tool is new and must be added.
        /// </summary>
        private readonly List<(FoamFileItem, int)> mAddedOrUpdatedItems;
        /// <summary>
        /// When null, every pocket of the drawer at this device location is removed; otherwise only
        /// pockets matching these items by SNumber are removed.
        /// </summary>
        private readonly List<FoamFileItem> mRemovedItems;
        private readonly int mDrawerNumber;
        private readonly int mDeviceLocationId;
        /// <summary>
        /// Only read when a removal list is given; then the signatures of every pocket in the
        /// drawer are deleted before the listed pockets are removed.
        /// </summary>
        private readonly bool mInvalidateDrawerSignatures;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        public ConditionLocations ConditionLocation => throw new System.NotImplementedException();
        public List<WcfEventLog> RecordedEvents => throw new System.NotImplementedException();
        public DeviceDrawerTrainingUpdater(List<(FoamFileItem, int)> addedOrUpdatedItems, List<FoamFileItem> removedItems, int drawerNumber, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache, bool invalidateDrawerSignatures = false)
        {
            mAddedOrUpdatedItems = addedOrUpdatedItems;
            mRemovedItems = removedItems;
            mDrawerNumber = drawerNumber;
            mDeviceLocationId = deviceLocationId;
            ToolUpdatesNeeded = new List<WcfToolChangeUpdate>();
            OrphanedTools = new List<WcfTool>();
            mInvalidateDrawerSignatures = invalidateDrawerSignatures;
            this.mUdfCache = udfCache;
        }

        /// <summary>
        /// Filled by ManageUpdate for the caller to apply afterwards; it starts empty for each
        /// instance.
        /// </summary>
        public List<WcfToolChangeUpdate> ToolUpdatesNeeded { get; }
        /// <summary>
        /// Gets tools from removed pockets, minus any the add loop places again in the same run.
        /// </summary>
        public List<WcfTool> OrphanedTools { get; }
        public string GetPreviousInfo()
        {
            throw new System.NotImplementedException();
        }

        public string GetUpdateInfo() => throw new System.NotImplementedException();
        public string GetUpdateType() => "DeviceDrawerTrainingUpdater";
        public List<WcfEventLog> LogChanges(LogInfo logInfo) => throw new System.NotImplementedException();

        /// <summary>
        /// All getters and database objects share logInfo.DbConnection. The order matters: removals
        /// run before additions so a reused SNumber gets a fresh pocket, and pallets are linked
        /// only after all pockets exist.
        /// </summary>
        public void ManageUpdate(LogInfo logInfo)
        {
            var toolGetter = new WcfToolGetter(logInfo.DbConnection);
            var statusGetter = new WcfToolStatusGetter(logInfo.DbConnection);

            var toolDb = new ToolsDb(logInfo.DbConnection, false);

            // Update default tools
            var defaultToolDb = new DefaultToolDb(logInfo.DbConnection, false);
            var defaultToolGetter = new WcfDefaultToolGetter(logInfo.DbConnection);

            // Update pockets that are to be added or deleted
            var pocketDb = new PocketsDb(logInfo.DbConnection, false);
            var pocketGetter = new WcfPocketGetter(logInfo.DbConnection);

            var palletDb = new PalletsDb(logInfo.DbConnection);
            var roiDb = new RoiDb(logInfo.DbConnection, false);
            var roiGetter = new WcfRoiGetter(logInfo.DbConnection);
            var pocketSignatureDb = new PocketSignaturesDb(logInfo.DbConnection, mDeviceLocationId);

            // Update master tools
            var masterToolDb = new MasterToolDb(logInfo.DbConnection, false, mUdfCache);
            var masterToolGetter = new WcfMasterToolGetter(logInfo.DbConnection, mUdfCache);

            var drawerDataDb = new DrawerDataDb(logInfo.DbConnection);
            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);

            // Invalidate training for the whole drawer.
            var wcfDrawerForValid = drawerDataDb.GetByDrawerNumber(mDrawerNumber);
            // If no drawer record exists for this number, the invalidation step is skipped and the
            // rest still runs.
            if (wcfDrawerForValid != null)
            {
                wcfDrawerForValid.ValidCameraTraining = false;
                drawerDataDb.UpdateWithPendingUpdate(wcfDrawerForValid, mDeviceLocationId);
            }

            // Process pockets that are being removed from drawer
            if (mRemovedItems == null)
            {
                // Remove all pockets from the drawer
                var pocketsToRemove = pocketGetter.FilterByDrawerAndDeviceLocation(mDrawerNumber, mDeviceLocationId);
                // Removing each pocket also records its tool as orphaned and queues unlocking of
                // any pocket-locked statuses.
                foreach (var pocketToRemove in pocketsToRemove)
                {
                    RemovePocket(pocketToRemove);
                }
            }
            else
            {
                // Signatures are cleared for all pockets, including ones that stay, so the whole
                // drawer loses its trained signatures.
                if (mInvalidateDrawerSignatures)
                {
                    var pocketsToRemove = pocketGetter.FilterByDrawerAndDeviceLocation(mDrawerNumber, mDeviceLocationId);
                    foreach (var pocketToRemove in pocketsToRemove)
                    {
                        pocketSignatureDb.Delete(pocketToRemove.ID);
                    }
                }

                // Remove specified pockets only
                foreach (var removedItem in mRemovedItems)
                {
                    var pocketToRemove = pocketGetter.GetByDrawerAndSNumber(mDrawerNumber, removedItem.SNumber);
                    // A listed item with no pocket in this drawer has nothing to remove and is
                    // skipped.
                    if (pocketToRemove == null)
                        continue;
                    RemovePocket(pocketToRemove);
                }
            }

            var validationError = default(ToolControlSystem.ValidationError);

            // Add and update Master tools, Pockets, Tools as needed
            foreach (var (fileItem, toolId) in mAddedOrUpdatedItems)
            {
                // Every lookup and new record in this loop uses Durable issue behavior.
                var requiredIssueBehavior = IssueBehavior.Durable;
                // The ROI derived from the item's silhouette; its ID is set below, either reused
                // or newly allocated.
                var wcfRoi = fileItem.Silhouette.GetWcfRoi();
                // Assumed changed until an existing pocket's ROI is found close enough to keep.
                var roiChanged = true;

                // A toolId of -1 skips the lookup, so wcfTool is null for new tools.
                var wcfTool = toolId == -1 ? null : toolGetter.GetByPrimaryKey(toolId);
                var wcfDefaultTool = defaultToolGetter.GetByPartNumberAndIssueBehavior(fileItem.PartNumber, requiredIssueBehavior);
                
                // A default tool is created only when none matches the part number with Durable
                // behavior. Its master tool comes from the existing tool, else from a single
                // matching master tool, else a new one.
                if (wcfDefaultTool == null)
                {
                    // We need to create the default tool. First we need a master tool
                    WcfMasterTool wcfMasterTool;
                    if (wcfTool != null)
                    {
                        wcfMasterTool = masterToolGetter.GetByPrimaryKey(wcfTool.MasterToolID);
                    }
                    else
                    {
                        var masterTools = masterToolGetter.FilterByPartNumberAndIssueBehavior(fileItem.PartNumber, requiredIssueBehavior);
                        // Exactly one match is reused. Zero or several matches both lead to a new
                        // master tool, e.g. two master tools with the same part number produce a
                        // third.
                        if (masterTools.Count == 1)
                        {
                            wcfMasterTool = masterTools.First();
                        }
                        else
                        {
                            // We need to create a new Master Tool
                            var masterToolId = masterToolGetter.GetNextAvailableLocalId();
                            wcfMasterTool = new WcfMasterTool
                            {
                                Deactivated = false,
                                Description = fileItem.Description, 
                                Id = masterToolId,
                                DefaultTolerance = null,
                                ImageUpdated = null,
                                IssueBehavior = requiredIssueBehavior,
                                PartNumber = fileItem.PartNumber
                            };
                            
                            // A blank or whitespace description falls back to the part number.
                            if (string.IsNullOrWhiteSpace(wcfMasterTool.Description))
                            {
                                wcfMasterTool.Description = wcfMasterTool.PartNumber;
                            }

                            // Add the master tool to the database
                            masterToolDb.Add(wcfMasterTool);
                        }
                    }

                    // The default tool copies part number, description and issue behavior from the
                    // master tool, not from the file item.
                    wcfDefaultTool = new WcfDefaultTool(defaultToolGetter.GetNextAvailableLocalId(), wcfMasterTool.PartNumber,
                        wcfMasterTool.Description, wcfMasterTool.Id, wcfMasterTool.IssueBehavior);
                    defaultToolDb.Add(wcfDefaultTool);

                    //Add a pending update to flag the new default tool for update
                    var pendingUpdate = new WcfPendingUpdate
                    {
                        UpdateId = wcfDefaultTool.Id,
                        TimeUpdated = System.DateTime.UtcNow,
                        LocationId = mDeviceLocationId,
                        UpdateType = PendingUpdateTypes.DefaultTool
                    };
                    // The pending update flags the new default tool so the device-level update
                    // picks it up.
                    pendingUpdateDb.UpdateForDevice(pendingUpdate);
                }

                var wcfPocket = pocketGetter.GetByDrawerAndSNumber(mDrawerNumber, fileItem.SNumber);
                if (wcfPocket != null)
                {
                    var wcfRoiExisting = roiGetter.GetByPocketId(wcfPocket.ID);
                    // All four values must differ by less than 3 to keep the old ROI. E.g.
                    // existing X=100 and new X=102 gives 2, which is kept; new X=103 gives 3,
                    // which counts as changed.
                    if (System.Math.Abs(wcfRoiExisting.Height - wcfRoi.Height) < 3 &&
                        System.Math.Abs(wcfRoiExisting.Width - wcfRoi.Width) < 3 &&
                        System.Math.Abs(wcfRoiExisting.X - wcfRoi.X) < 3 &&
                        System.Math.Abs(wcfRoiExisting.Y - wcfRoi.Y) < 3)
                    {
                        roiChanged = false;
                        // Reusing the existing ID means no new ROI row is added and the pocket's
                        // ROIID stays as it is.
                        wcfRoi.ID = wcfRoiExisting.ID;
                    }

                    // An existing pocket's pallet links are dropped here; the pallet loop below
                    // re-adds them for items that have a ParentSNumber.
                    palletDb.DeleteAnyLinkstoPocket(wcfPocket.ID);
                }

                if (roiChanged)
                {
                    // A changed ROI, or one for a new pocket, is stored under a newly allocated
                    // local ID.
                    wcfRoi.ID = roiGetter.GetNextAvailableLocalId();
                    roiDb.Add(wcfRoi);
                }

                int pocketId;
                if (wcfPocket != null)
                {
                    pocketId = wcfPocket.ID;

                    // An existing pocket only has its ROI pointer updated; its master tool and
                    // other fields are left unchanged.
                    if (roiChanged)
                    {
                        wcfPocket.ROIID = wcfRoi.ID;
                        pocketDb.Update(wcfPocket);
                    }
                }
                else
                {
                    pocketId = pocketGetter.GetNextAvailableLocalId();
                    // The master tool comes from the existing tool when there is one, otherwise
                    // from the default tool found or created above.
                    var newWcfPocket = new WcfPocket
                    {
                        ID = pocketId,
                        Drawer = mDrawerNumber,
                        ROIID = wcfRoi.ID,
                        MasterToolID = wcfTool?.MasterToolID ?? wcfDefaultTool.MasterIdDefault,
                        FoamFilePartNumber = fileItem.PartNumber,
                        FoamFileSNumber = fileItem.SNumber,
                        Tolerance = null,
                        LocationID = mDeviceLocationId
                    };
                    pocketDb.Add(newWcfPocket);

                    // Imported signature and tolerance apply only to newly created pockets,
                    // because they need the new pocketId.
                    if (fileItem.ImportedSignature != null)
                    {
                        fileItem.ImportedSignature.PocketID = pocketId;
                        pocketSignatureDb.Add(fileItem.ImportedSignature);
                        // The pocket is first added with a null tolerance and is updated only when
                        // an imported tolerance exists and passes validation.
                        if (fileItem.ImportedTolerance.HasValue && WcfPocketValidator.ValidateTolerance(fileItem.ImportedTolerance, pocketId, out validationError))
                        {
                            newWcfPocket.Tolerance = fileItem.ImportedTolerance.Value;
                            pocketDb.Update(newWcfPocket);
                        }
                    }

                    // Links the imported tool to the default tool, location and new pocket so it
                    // can be queued as an add below. For an existing pocket these IDs are not set
                    // here.
                    if (fileItem.ImportedToolData != null)
                    {
                        fileItem.ImportedToolData.MasterToolID = wcfDefaultTool.MasterIdDefault;
                        fileItem.ImportedToolData.DefaultToolID = wcfDefaultTool.Id;
                        fileItem.ImportedToolData.HomeLocationID = mDeviceLocationId;
                        fileItem.ImportedToolData.DeviceLocationID = mDeviceLocationId;
                        fileItem.ImportedToolData.PocketID = pocketId;
                    }
                }

                // New tools are queued with ID -1, using the imported tool data when present or a
                // new WcfTool built from the default tool and pocket.
                if (toolId == -1)
                {
                    // This tool is a new imported tool - to be added
                    ToolUpdatesNeeded.Add(new WcfToolChangeUpdate(-1, fileItem.ImportedToolData ?? new WcfTool(wcfDefaultTool.MasterIdDefault, wcfDefaultTool.Id, mDeviceLocationId, null, pocketId)));
                }
                else
                {
                    WcfTool wcfToolRestore = null;
                    // A deactivated existing tool is reactivated and moved into the pocket. For an
                    // active tool wcfToolRestore stays null, and the update only carries the new
                    // pocket ID.
                    if (wcfTool?.Deactivated == true)
                    {
                        // Restore deactivated tool
                        wcfToolRestore = wcfTool;
                        wcfToolRestore.Deactivated = false;
                        wcfToolRestore.PocketID = pocketId;
                        Log.Write(Log.Type.Information, "Auto restoring deactivated tool in pocket:\n" + wcfTool.LogInfo());
                    }
                    ToolUpdatesNeeded.Add(new WcfToolChangeUpdate(toolId, wcfToolRestore, newPocketId: pocketId));

                    // Check if the tool was orphaned - if so remove from the orphaned list
                    var orphanedTool = OrphanedTools.FirstOrDefault(ot => ot.ID == toolId);
                    if (orphanedTool != null)
                        OrphanedTools.Remove(orphanedTool);
                }
            }

            // Add pallets
            foreach (var (fileItem, _) in mAddedOrUpdatedItems)
            {
                // Only items with a parent SNumber form a pallet link; all others are skipped.
                if (!fileItem.ParentSNumber.HasValue)
                    continue;
                // Both lookups run after the add loop, so every item's pocket exists by now. The
                // parent is found whether it was added in this run or was already in the drawer.
                var parentPocket = pocketGetter.GetByDrawerAndSNumber(mDrawerNumber, fileItem.ParentSNumber.Value);
                var childPocket = pocketGetter.GetByDrawerAndSNumber(mDrawerNumber, fileItem.SNumber);
                palletDb.Add(new WcfPallet
                {
                    LocationID = mDeviceLocationId,
                    PalletPocketID = parentPocket.ID,
                    ToolPocketID = childPocket.ID
                });
            }

            //send Update to indicate this has changed
            pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate
            {
                UpdateId = mDrawerNumber,
                TimeUpdated = System.DateTime.UtcNow,
                LocationId = mDeviceLocationId,
                ToolId = logInfo.EmployeeId,
                UpdateType = PendingUpdateTypes.DrawerTraining
            });

            // Local function sharing the getters and database objects of ManageUpdate, plus
            // logInfo for the employee ID on status updates.
            void RemovePocket(WcfPocket pocket)
            {
                var toolInPocket = toolGetter.GetByPocketId(pocket.ID);
                if (toolInPocket != null)
                {
                    // Keeps only the tool's statuses whose status type is locked with its pocket.
                    var lockedStatuses = statusGetter.FilterByToolId(toolInPocket.ID)
                        .Where(ts => ((ToolStatuses)ts.StatusID).IsLockedWithPocket())
                        .ToList();
                    if (lockedStatuses.Count > 0)
                    {
                        // Queues a change with no replacement tool and no pocket that carries
                        // status updates for the locked statuses.
                        ToolUpdatesNeeded.Add(new WcfToolChangeUpdate(toolInPocket.ID, null, null,
                            lockedStatuses.Select(cs => new WcfToolStatusUpdate(cs, logInfo.EmployeeId, default(StatusLogReasons), true)).ToArray()));
                    }
                    // The tool is recorded as orphaned whether or not it had locked statuses.
                    OrphanedTools.Add(toolInPocket);
                }

                var removedPocketId = pocket.ID;
                // Dependents are cleared first, then the pocket row is deleted: tools are detached
                // from the pocket, and its pallet links and signature are deleted.
                toolDb.RemoveToolFromPocket(removedPocketId);
                palletDb.DeleteAnyLinkstoPocket(removedPocketId);
                pocketSignatureDb.Delete(removedPocketId);
                pocketDb.Delete(removedPocketId);
            }
        }
        public List<ToolControlSystem.ValidationError> Validate(LogInfo logInfo)
        {
            throw new System.NotImplementedException();
        }
    }
}
