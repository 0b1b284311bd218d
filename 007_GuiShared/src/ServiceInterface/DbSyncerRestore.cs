/*
 * Restores a device's local database from data the service streams back. Each override sets a
 * progress label, appends its step name to the shared log, asks for one stream type, and
 * bulk-writes the deserialized list through a table-specific Db wrapper on the shared connection.
 * Most requests are keyed by the joining location id. The issued-tool, maintenance, kit and status
 * steps also remove rows tied to deactivated tools and then queue one pending update per received
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;

namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// Supplies the restore-direction body for each sync step declared by AbstractDeviceDbSyncer
    /// and keeps no state of its own. It relies on the base members mLog, mDbConnection,
    /// mJoiningLocationId and mUseServiceDb.
    /// </summary>
    public class DbSyncerRestore : AbstractDeviceDbSyncer
    {
        /// <summary>
        /// Forwards both arguments unchanged to the base constructor.
        /// </summary>
        public DbSyncerRestore(int deviceLocationId, IDisplayManagerBase info)
            : base(deviceLocationId, info)
        {

        }

        protected override void BatteriesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Batteries);
            mLog.Append("BatteriesSync ");
            // The request is scoped by DataKey to the joining location, so only that location's
            // batteries come back.
            var batteries = DeserializeStreamRequest<List<WcfBattery>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.Batteries,
                DataKey = mJoiningLocationId,
            });
            WriteItemsToDbBulk(batteries, new BatteryDb(mDbConnection));
        }

        protected override void DevicesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Devices);
            mLog.Append("DevicesSync ");
            // Unlike the other steps, this uses the type-and-key overload with a null key, so the
            // request is not limited to the joining location.
            var devices = DeserializeStreamRequest<List<WcfDevice>>(DbStreamDataTypes.Devices, null);
            // Clear out all device linkups to tools, except for this system's devices
            devices.Where(d => d.InventoryLocationId != mJoiningLocationId).ToList().ForEach(d => d.ToolId = null);
            // The ToolId values were cleared on the list itself just above, so the cleared values
            // are what get written. For example, with joining location 3, a device at location 5
            // holding ToolId 12 is stored with a null ToolId, while a device at location 3 keeps
            // its tool.
            WriteItemsToDbBulk(devices, new DeviceDb(mDbConnection));
        }

        protected override void DeviceParameterSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Device + " - " + GUIStrings.Parameters);
            mLog.Append("DeviceParameterSync ");
            var parameters = DeserializeStreamRequest<List<WcfParameter>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.DeviceParameters,
                DataKey = mJoiningLocationId,
            });
            WriteItemsToDbBulk(parameters, new DeviceParametersDb(mDbConnection));
        }

        protected override void IssuedToolsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ToolsIssued);
            mLog.Append("IssuedToolsSync ");
            // The wrapper is held in a local because it is used twice: once for the bulk write and
            // once for the cleanup that follows it.
            var issuedToolDb = new IssuedToolDb(mDbConnection);
            var issuedTools = DeserializeStreamRequest<List<WcfIssuedTool>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.ToolsIssued,
                DataKey = mJoiningLocationId,
            });
            WriteItemsToDbBulk(issuedTools, issuedToolDb);
            issuedToolDb.DeleteAllAssignedToDeactivatedTools(); // for previously deactivated tools
            var pendingUpdateDb = new PendingUpdateDb(mDbConnection);
            // One update object is built and then changed on each pass. TimeUpdated is read once,
            // so every update queued by this step carries the same UTC time and differs only in
            // ToolId.
            var wcfPendingUpdate = new WcfPendingUpdate()
            {
                TimeUpdated = DateTime.UtcNow,
                LocationId = mJoiningLocationId,
                UpdateType = PendingUpdateTypes.ToolIssue
            };
            // Iterates the list as received, not as it stands after the cleanup. A tool whose
            // issue rows were just deleted still gets a ToolIssue update, and three rows for tool
            // 7 produce three calls with ToolId 7.
            foreach (var issuedTool in issuedTools)
            {
                wcfPendingUpdate.ToolId = issuedTool.ToolId;
                pendingUpdateDb.UpdateForDevice(wcfPendingUpdate);
            }
        }

        protected override void PalletsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Pallets);
            mLog.Append("PalletsSync ");
            var pallets = DeserializeStreamRequest<List<WcfPallet>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.Pallets,
                DataKey = mJoiningLocationId
            });
            WriteItemsToDbBulk(pallets, new PalletsDb(mDbConnection));
        }

        protected override void CompartmentsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Compartments);
            mLog.Append("CompartmentsSync ");
            var compartments = DeserializeStreamRequest<List<WcfCompartment>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.Compartments,
                DataKey = mJoiningLocationId
            });
            // CompartmentDb also takes mUseServiceDb and a fixed true flag, unlike the plain
            // wrappers used for batteries or pallets.
            WriteItemsToDbBulk(compartments, new CompartmentDb(mDbConnection, mUseServiceDb, true));
        }

        protected override void PocketsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Pockets);
            mLog.Append("PocketsSync ");
            var pockets = DeserializeStreamRequest<List<WcfPocket>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.Pockets,
                DataKey = mJoiningLocationId
            });
            WriteItemsToDbBulk(pockets, new PocketsDb(mDbConnection, mUseServiceDb));
        }

        protected override void PocketSignaturesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Pockets + " " + GUIStrings.Data);
            mLog.Append("PocketSignaturesSync ");
            var pocketSignatures = DeserializeStreamRequest<List<WcfPocketSignature>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.PocketSignatures,
                DataKey = mJoiningLocationId
            });
            // This is the only wrapper here that gets the joining location id at construction, in
            // addition to the request key.
            WriteItemsToDbBulk(pocketSignatures, new PocketSignaturesDb(mDbConnection, mJoiningLocationId));
        }

        protected override void DrawerDataSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Drawer + " " + GUIStrings.Data);
            mLog.Append("DrawerDataSync ");
            var drawerData = DeserializeStreamRequest<List<WcfDrawerData>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.DrawerData,
                DataKey = mJoiningLocationId,
            });
            WriteItemsToDbBulk(drawerData, new DrawerDataDb(mDbConnection));
        }

        protected override void ROIsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ROIs);
            mLog.Append("ROIsSync ");
            var rois = DeserializeStreamRequest<List<WcfRoi>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.ROIs,
                DataKey = mJoiningLocationId
            });
            WriteItemsToDbBulk(rois, new RoiDb(mDbConnection, mUseServiceDb));
        }

        protected override void ToolMaintenancesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ToolMaintenance);
            mLog.Append("ToolMaintenancesSync ");
            // The wrapper is built with a fixed false flag. The stream requested is
            // ToolMaintenancesDue.
            var toolMaintenanceDb = new ToolMaintenanceDb(mDbConnection, false);
            var toolMaintenances = DeserializeStreamRequest<List<WcfToolMaintenance>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.ToolMaintenancesDue,
                DataKey = mJoiningLocationId
            });
            WriteItemsToDbBulk(toolMaintenances, toolMaintenanceDb);
            // Runs after the bulk write, in the same order as the issued-tools step.
            toolMaintenanceDb.DeleteAllAssignedToDeactivatedTools(); // for previously deactivated tools
            var pendingUpdateDb = new PendingUpdateDb(mDbConnection);
            var wcfPendingUpdate = new WcfPendingUpdate()
            {
                TimeUpdated = DateTime.UtcNow,
                LocationId = mJoiningLocationId,
                UpdateType = PendingUpdateTypes.ToolMaintenanceChange,
            };
            // One ToolMaintenanceChange update per received maintenance row, including duplicates
            // for the same tool.
            foreach (var toolMaintenance in toolMaintenances)
            {
                wcfPendingUpdate.ToolId = toolMaintenance.ToolId;
                pendingUpdateDb.UpdateForDevice(wcfPendingUpdate);
            }
        }

        protected override void ToolParentChildsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Kits);
            mLog.Append("ToolParentChildsSync ");
            // The request feeds this kit step, whose progress label is GUIStrings.Kits.
            var toolParentChildsDb = new ToolsParentChildDb(mDbConnection);
            var tools = DeserializeStreamRequest<List<WcfToolsParentChild>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.ToolsParentChild,
                DataKey = mJoiningLocationId
            });
            WriteItemsToDbBulk(tools, toolParentChildsDb);
            // The cleanup runs before the top-parent refresh, so removed links are already gone
            // when top parent ids are recomputed.
            toolParentChildsDb.DeleteAllWithParentsAssignedToDeactivatedTools();
            toolParentChildsDb.RefreshAllTopParentIds();
            var pendingUpdateDb = new PendingUpdateDb(mDbConnection);
            var wcfPendingUpdate = new WcfPendingUpdate()
            {
                TimeUpdated = DateTime.UtcNow,
                LocationId = mJoiningLocationId,
                UpdateType = PendingUpdateTypes.KitToolChange,
            };
            foreach (var tool in tools)
            {
                // Keyed by the parent, not the child. A kit with four child rows queues four
                // KitToolChange updates, all with the kit's parent id.
                wcfPendingUpdate.ToolId = tool.ParentId;
                pendingUpdateDb.UpdateForDevice(wcfPendingUpdate);
            }
        }

        protected override void ToolsSync()
        {
            // The progress label comes from EnumStrings, unlike the GUIStrings labels used by the
            // other steps.
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_ToolsTab);
            mLog.Append("ToolsSync ");
            var tools = DeserializeStreamRequest<List<WcfTool>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.Tools,
                DataKey = mJoiningLocationId,
            });
            // ToolsDb gets mUseServiceDb, as the pockets and ROI wrappers do. Tools have no
            // cleanup or pending-update pass in this step.
            WriteItemsToDbBulk(tools, new ToolsDb(mDbConnection, mUseServiceDb));
        }

        protected override void ToolStatusSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Status);
            mLog.Append("ToolStatusSync ");
            var toolStatusDb = new ToolStatusDb(mDbConnection);
            var statuses = DeserializeStreamRequest<List<WcfToolStatus>>(new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.ToolStatus,
                DataKey = mJoiningLocationId
            });
            WriteItemsToDbBulk(statuses, toolStatusDb);
            // Follows the same write-then-cleanup order as the maintenance and issued-tools steps.
            toolStatusDb.DeleteAllAssignedToDeactivatedTools();
            var pendingUpdateDb = new PendingUpdateDb(mDbConnection);
            var wcfPendingUpdate = new WcfPendingUpdate()
            {
                TimeUpdated = DateTime.UtcNow,
                LocationId = mJoiningLocationId,
                UpdateType = PendingUpdateTypes.ToolStatus
            };
            foreach (var status in statuses)
            {
                // WcfToolStatus exposes the id as ToolID, with a capital D, unlike the ToolId on
                // the other contracts. Each status row queues one ToolStatus update.
                wcfPendingUpdate.ToolId = status.ToolID;
                pendingUpdateDb.UpdateForDevice(wcfPendingUpdate);
            }
        }
    }
}
