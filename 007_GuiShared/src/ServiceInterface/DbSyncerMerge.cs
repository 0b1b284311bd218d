/*
 * Pulls a narrowed set of service data into the local database when a device joins. Only devices,
 * employees and locations are fetched; each is deserialized from a service stream and bulk-written
 * through a matching Database.Update writer, and every other sync step is left empty. Devices and
 * employees are filtered in memory against the joining location and employee ids. Locations are
 * narrowed by sending the joining location id with the request itself.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    public class DbSyncerMerge : AbstractDeviceDbSyncer
    {
        /// <summary>
        /// EmployeesSync removes this employee id from the downloaded list, so that record is not
        /// written by the bulk write.
        /// </summary>
        protected readonly int mJoiningEmployeeId;

        public DbSyncerMerge(int joiningEmployeeId, int joiningLocationId, IDisplayManagerBase info)
            : base(joiningLocationId, info)
        {
            mJoiningEmployeeId = joiningEmployeeId;
        }

        protected override void BatteriesSync()
        {
        }

        protected override void DevicesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Devices);
            mLog.Append("DevicesSync ");

            List<WcfDevice> serviceItems = DeserializeStreamRequest<List<WcfDevice>>(DbStreamDataTypes.Devices);

            // Devices whose inventory location is the joining location are dropped; devices at any
            // other location are kept.
            serviceItems.RemoveAll(d => d.InventoryLocationId == mJoiningLocationId);
            // ToolsSync writes no tools here, so ToolId is cleared on every remaining device and
            // devices are stored without a tool link.
            serviceItems.ForEach(d => d.ToolId = null);

            WriteItemsToDbBulk(serviceItems, new Database.Update.DeviceDb(mDbConnection));
        }

        protected override void EmployeesSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab);
            mLog.Append("EmployeesSync ");
            List<WcfEmployee> serviceItems = DeserializeStreamRequest<List<WcfEmployee>>(DbStreamDataTypes.Employees);
            serviceItems.RemoveAll(e => e.Id == mJoiningEmployeeId);
            WriteItemsToDbBulk(serviceItems, new Database.Update.EmployeeDb(mDbConnection, mUseServiceDb));
        }

        protected override void IssuedToolsSync()
        {
        }

        protected override void LocationsSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_LocationsTab);
            mLog.Append("LocationsSync ");
            // Unlike the device and employee steps, nothing is filtered afterwards; the joining
            // location id travels as the request's DataKey instead.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfLocation>>(
                    new WcfDbStreamRequest
                    {
                        DataType = DbStreamDataTypes.Locations,
                        DataKey = mJoiningLocationId
                    }),
                new Database.Update.LocationDb(mDbConnection, mUseServiceDb));
        }

        protected override void PalletsSync()
        {
            // Do nothing, we don't want to add the whole service pallet bank to our device
        }

        protected override void PocketsSync()
        {
        }

        protected override void CompartmentsSync()
        {
            // Do nothing, we don't want to add the whole service drawer bank to our device
        }

        protected override void ToolMaintenancesSync()
        {
        }

        protected override void ToolParentChildsSync()
        {
        }

        protected override void ToolsSync()
        {
            // Do nothing, we don't want to add the whole service tool bank to our device
        }

        protected override void ToolStatusSync()
        {
        }
    }
}
