/*
 * Reads rows from the Devices table, keyed by a serial-number string rather than an integer ID,
 * and turns each row into a WcfDevice. Lookups either use the base class's primary-key and
 * alternate-column helpers, or build a list of SQL filter strings, a matching parameter list and
 * optional join text and pass them to GetDbQuery and then Get or GetAll. The private
 * FilterByToolNotDeactivated is the shared last step of the tool-related filters: it adds the
 * Tools join and the deactivation filter to whatever its caller built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;
using static ToolControlSystem.Enums.ParameterNamesDevice;
using ToolControlSystem.Enums;

namespace Database.Getters
{
    public class WcfDeviceGetter : AbstractGetter<WcfDevice, string>
    {
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "SerialNumber",
            "SoftwareVersion",
            "LastConnect",
            "InventoryLocationID",
            "ToolID",
            "DetectionTolerance",
            "PcInfo",
            "OsVersion",
            "HwInfo"
        };

        //Constructor
        public WcfDeviceGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias,
            leftJoinToParent) { }

        public override string Table => "Devices";
        protected override string LocalAlias => "dev";

        /// <summary>
        /// The key column is named with the current Alias as a prefix followed by _SerialNumber, so
        /// it follows whatever alias this getter has, including an inherited one.
        /// </summary>
        internal override string PrimaryKey
        {
            get { return Alias + "_SerialNumber"; }
        }

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(string key)
        {
            // The serial number is bound as a Char parameter, and a null key is swapped for a
            // fixed non-null string so the parameter always has a value.
            return new List<Tuple<string, DbParameter>> { new Tuple<string, DbParameter>(
                Alias + ".SerialNumber = @serialNumber", DalFactory.GetDbParameter("@serialNumber", SqlDbType.Char, key ?? "aaaaaaaa"))};
        }

        public WcfDevice GetByInventoryLocationId(int inventoryLocationId)
        {
            return GetByAlternate("InventoryLocationID", inventoryLocationId);
        }

        public WcfDevice GetByToolId(int toolId)
        {
            return GetByAlternate("ToolID", toolId);
        }

        public WcfDevice GetForCurrentDevice()
        {
            // The serial number of the current device is not passed in. A subquery reads it from
            // the Parameters row whose Name is the SerialNumber constant from
            // ParameterNamesDevice.
            string query = $@"{Alias}.SerialNumber = (SELECT ValueText FROM Parameters WHERE Name = '{SerialNumber}')";
            return Get(GetDbQuery(query)).FirstOrDefault();
        }

        public List<WcfDevice> FilterByActiveToolCribs()
        {
            return FilterByLocationTypeAndToolNotDeactivated(LocationTypes.ToolCrib);
        }

        /// <summary>
        /// Filters Devices by the Location Type
        /// </summary>
        /// <param name="locationType"></param>
        /// <returns></returns>
        private List<WcfDevice> FilterByLocationTypeAndToolNotDeactivated(LocationTypes locationType)
        {
            // Joining Locations on the device's inventory location lets the filter test that
            // location's LocationType.
            var additionalJoins = $"INNER JOIN Locations ON {Alias}.InventoryLocationID = Locations.ID";
            var filters = new List<string> { "Locations.LocationType = @locationType" };
            var parameters = new List<DbParameter> { DalFactory.GetDbParameter("@locationType", SqlDbType.Int, (int)locationType) };

            return FilterByToolNotDeactivated(filters, parameters, additionalJoins);
        }

        /// <summary>
        /// Filters if the tool isn't deactivated. If the tool is deactivated, then the devices are treated as having no tool.
        /// Since it should in principle not be an issue, because the device will be deleted
        /// </summary>
        /// <returns></returns>
        public List<WcfDevice> FilterByToolNotDeactivated()
        {
            return FilterByToolNotDeactivated(null, null, null);
        }

        /// <summary>
        /// Filters if the tool isn't deactivated. If the tool is deactivated, then the devices are treated as having no tool.
        /// Since it should in principle not be an issue, because the device will be deleted
        /// </summary>
        /// <returns></returns>
        private List<WcfDevice> FilterByToolNotDeactivated(List<string> filters, List<DbParameter> parameters, string additionalJoins)
        {
            // String concatenation treats a null as empty, so when the public overload passes null
            // this becomes just the Tools join. Because it is an INNER JOIN, devices with a null
            // ToolID drop out as well as those with deactivated tools.
            additionalJoins += $" INNER JOIN Tools ON {Alias}.ToolID = Tools.ID";
            if (filters == null)
            {
                filters = new List<string>();
            }
            // This adds to the caller's filter list in place, so that list ends up holding the
            // deactivation filter too.
            filters.Add("Tools.Deactivated = 0");

            return Get(GetDbQuery(filters, additionalJoins), parameters);
        }

        public List<WcfDevice> FilterBy(int offset, int limit, out int count, int? inventoryLocationID = null)
        {
            string additionalJoins = string.Empty;
            var filters = new List<string>();
            var parameters = new List<DbParameter>();

            if (inventoryLocationID != null)
            {
                // LocationsClosure pairs ancestor and descendant locations, so this join together
                // with the Ancestor filter keeps devices whose inventory location is recorded as a
                // descendant of the requested location.
                additionalJoins += $"INNER JOIN LocationsClosure lc ON lc.Descendant = {Alias}.InventoryLocationId ";

                filters.Add("lc.Ancestor = @inventoryLocationID");
                parameters.Add(DalFactory.GetDbParameter("@inventoryLocationID", SqlDbType.Int, inventoryLocationID ?? EventLog.ROOT_LOCATION_ID));
            }
            return GetAll(offset, limit, out count, filters: filters, additionalJoins: additionalJoins, parameters: parameters);
        }

        public override WcfDevice ExtractFromDataReader(DbDataReader dr)
        {
            string serialNumber = ReadString(dr, "SerialNumber");
            // A row with no serial number is treated as no device, and the method returns null
            // instead of an object.
            if (serialNumber == null)
            {
                return null;
            }
            return new WcfDevice
            {
                SerialNumber = serialNumber,
                SoftwareVersion = ReadString(dr, "SoftwareVersion"),
                LastConnect = ReadNullableDateTime(dr, "LastConnect"),
                InventoryLocationId = ReadInt(dr, "InventoryLocationID"),
                ToolId = ReadNullableInt(dr, "ToolID"),
                DetectionTolerance = ReadInt(dr, "DetectionTolerance"),
                PcInfo = ReadString(dr, "PcInfo"),
                OsVersion = ReadString(dr, "OsVersion"),
                HwInfo = ReadString(dr, "HwInfo")
            };

        }
    }
}
