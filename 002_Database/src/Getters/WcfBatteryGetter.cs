/*
 * Reads battery records keyed by serial number instead of an integer ID, which is why the base
 * class takes a second, string, type argument. It can look up batteries by exact location ID. A
 * row with no serial number produces null, so this getter can be left-joined. The extractor
 * converts the stored BatteryState integer to its enum.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfBatteryGetter : AbstractGetter<WcfBattery, string>
    {
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "SerialNumber",
            "Slot",
            "UpsSlot",
            "LocationID",
            "ChargeLevel",
            "ChargeCapacity",
            "BatteryState",
            "LastUpdatedTime",
            "ManufacturingDate",
            "TemperatureDegF",
            "ChargingStatus",
            "SafetyStatus",
        };

        public WcfBatteryGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Batteries";

        protected override string LocalAlias => "bat";

        /// <summary>
        /// Names the result-set column that holds the key, formed from the alias plus the column
        /// name.
        /// </summary>
        internal override string PrimaryKey => Alias + "_SerialNumber";

        internal override List<System.Tuple<string, DbParameter>> GetPrimaryKeyFilters(string key) => new List<System.Tuple<string, DbParameter>>
        {
            new System.Tuple<string, DbParameter>(Alias + ".SerialNumber = @serialNumber", DalFactory.GetDbParameter("@serialNumber", SqlDbType.Char, key ?? "aaaaaaaa")),
        };

        public List<WcfBattery> FilterByLocationId(int locationId)
        {
            // Matches the battery's own LocationID only; unlike the closure-based lookups
            // elsewhere, descendant locations are not included.
            var filters = new List<string>
            {
                Alias + ".LocationID = @locationId",
            };
            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId),
            };
            return Get(GetDbQuery(filters), parameters);
        }

        public override WcfBattery ExtractFromDataReader(DbDataReader dr)
        {
            var serialNumber = ReadString(dr, "SerialNumber");
            // The serial number is the presence test, so a left-joined row without a battery
            // returns null.
            if (serialNumber == null)
                return null;
            return new WcfBattery
            {
                SerialNumber = serialNumber,
                Slot = ReadInt(dr, "Slot"),
                UpsSlot = ReadBoolean(dr, "UpsSlot"),
                LocationId = ReadInt(dr, "LocationID"),
                ChargeLevel = ReadInt(dr, "ChargeLevel"),
                ChargeCapacity = ReadInt(dr, "ChargeCapacity"),
                BatteryState = (BatteryState)ReadInt(dr, "BatteryState"),
                LastUpdatedTime = ReadDateTime(dr, "LastUpdatedTime"),
                ManufacturingDate = ReadDateTime(dr, "ManufacturingDate"),
                TemperatureDegF = ReadDouble(dr, "TemperatureDegF"),
                ChargingStatus = ReadInt(dr, "ChargingStatus"),
                SafetyStatus = ReadInt(dr, "SafetyStatus"),
            };
        }
    }
}
