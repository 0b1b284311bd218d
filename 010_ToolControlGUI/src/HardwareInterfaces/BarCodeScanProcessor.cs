using System;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.DisplayClasses;
using Database.Getters;
using Database.Update;
using GuiShared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static GuiShared.Events;

namespace ToolControlGUI.HardwareInterfaces
{
    /// <summary>
    /// Resolves each user scan to what it names and publishes it as ProcessedScanEvent: a door
    /// label (DoorCodePrefix + compartment number) becomes BarCodeScanData of the device's
    /// compartment, a tool tag BarCodeScanData of the tool (local database first, then the
    /// service). Any other scan is published as it came.
    /// </summary>
    public class BarCodeScanProcessor : IDisposable
    {
        /// <summary>
        /// Door labels carry this prefix followed by the decimal compartment number.
        /// </summary>
        public const string DoorCodePrefix = "DOOR";

        private readonly IDisplayManagerBase mInfo;
        private readonly int mDeviceLocationId;

        public BarCodeScanProcessor(IDisplayManagerBase info, int deviceLocationId)
        {
            mInfo = info;
            mDeviceLocationId = deviceLocationId;
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceived, ThreadOption.BackgroundThread, true);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceived);
        }

        private void OnUserScanReceived(UserScanData scan)
        {
            UserScanData processed = scan;
            try
            {
                processed = Process(scan);
            }
            catch (Exception ex)
            {
                // A failed lookup still reports the scan, unresolved.
                Log.Write(ex);
            }

            mInfo.EventManager.GetEvent<ProcessedScanEvent>().Publish(processed);
        }

        private UserScanData Process(UserScanData scan)
        {
            string value = scan.ScanValue;
            if (string.IsNullOrWhiteSpace(value))
            {
                return scan;
            }

            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();

                // A door label of an unknown compartment gives a null item.
                if (value.StartsWith(DoorCodePrefix, StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(value.Substring(DoorCodePrefix.Length), out int compartmentNumber))
                {
                    var compartment = new WcfCompartmentGetter(conn).GetByDeviceLocationAndCompartmentNumber(mDeviceLocationId, compartmentNumber);
                    return new BarCodeScanData<WcfCompartment>(compartment, value, scan.ScanSource);
                }

                var tag = new TagDb(conn).GetByTag(value);
                if (tag?.ToolId != null)
                {
                    var tool = new ToolDisplayGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(tag.ToolId.Value);
                    if (tool != null)
                    {
                        return new BarCodeScanData<ToolDisplay>(tool, value, scan.ScanSource);
                    }
                }

                // Tags unknown here are asked of the service; only tools are resolved from its answer.
                if (tag == null && mInfo.ServiceInterface is IDeviceService service)
                {
                    ITagLookupResult result = null;
                    mInfo.ServiceWrapper.TryServiceOp(ConditionLocations.BarCodeScanProcess_ServiceTagLookup,
                        () => result = service.TagLookup(value), out _);
                    if (result is WcfToolDisplay wcfTool)
                    {
                        var tool = ToolDisplayFactory.CreateToolDisplay(wcfTool, new ToolDisplayCache(conn, mInfo.UserDefinedFieldCache));
                        return new BarCodeScanData<ToolDisplay>(tool, value, scan.ScanSource);
                    }
                }
            }

            return scan;
        }
    }
}
