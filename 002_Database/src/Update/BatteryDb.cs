/*
 * Reads and writes the Batteries table, keyed by SerialNumber, on a connection the caller
 * supplies. Adding a battery either inserts one row with parameters or bulk-loads a DataTable
 * through DalFactory. AddParameters is shared by the insert and the update, so both bind the same
 * twelve values. UpdateBatteryStatesForLocation first marks a location's batteries Disconnected,
 * then updates or inserts each reported battery. ExtractFromDataReader turns rows back into
 * WcfBattery objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Database;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class BatteryDb : IDbUpdater<WcfBattery>, IDbUpdaterBulk<WcfBattery>, IDbDelete<WcfBattery>
    {
        private readonly DbConnection mDbConnection;

        public const int SERIAL_NUMBER_LENGTH = 15;

        public BatteryDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Single-row insert. It does not check for an existing serial number first;
        /// UpdateBatteryStatesForLocation calls it only after an update has changed no row.
        /// </summary>
        public void Add(WcfBattery battery)
        {
            using (var command = DalFactory.GetDbCommand(
            @"INSERT INTO Batteries
            (
                SerialNumber,
                Slot,
                UpsSlot,
                LocationID,
                ChargeLevel,
                ChargeCapacity,
                BatteryState,
                LastUpdatedTime,
                ManufacturingDate,
                TemperatureDegF,
                ChargingStatus,
                SafetyStatus
            )
            VALUES
            (
                @serialNumber,
                @slot,
                @upsSlot,
                @locationId,
                @chargeLevel,
                @chargeCapacity,
                @batteryState,
                @lastUpdatedTime,
                @manufacturingDate,
                @temperatureDegF,
                @chargingStatus,
                @safetyStatus
            )", mDbConnection))
            {
                AddParameters(command, battery);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The values in Rows.Add are positional, so they must stay in the same order as the
        /// columns declared above. Null ChargingStatus and SafetyStatus become 0, the same as in
        /// AddParameters.
        /// </summary>
        private void BulkInsert(IEnumerable<WcfBattery> batteries, string tableTarget)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("SerialNumber", typeof (String));
                dataTable.Columns.Add("Slot", typeof (Int32));
                dataTable.Columns.Add("UpsSlot", typeof (Boolean));
                dataTable.Columns.Add("LocationID", typeof (Int32));
                dataTable.Columns.Add("ChargeLevel", typeof (Int32));
                dataTable.Columns.Add("ChargeCapacity", typeof (Int32));
                dataTable.Columns.Add("BatteryState", typeof(Int32));
                dataTable.Columns.Add("LastUpdatedTime", typeof (DateTime));
                dataTable.Columns.Add("ManufacturingDate", typeof (DateTime));
                dataTable.Columns.Add("TemperatureDegF", typeof(Double));
                dataTable.Columns.Add("ChargingStatus", typeof(Int32));
                dataTable.Columns.Add("SafetyStatus", typeof(Int32));

                foreach (var battery in batteries)
                {
                    dataTable.Rows.Add(
                        battery.SerialNumber,
                        battery.Slot,
                        battery.UpsSlot,
                        battery.LocationId,
                        battery.ChargeLevel,
                        battery.ChargeCapacity,
                        (int) battery.BatteryState,
                        battery.LastUpdatedTime,
                        battery.ManufacturingDate,
                        battery.TemperatureDegF,
                        battery.ChargingStatus ?? default(int),
                        battery.SafetyStatus ?? default(int));
                }

                DalFactory.BulkInsert(mDbConnection, tableTarget, dataTable);
            }
        }

        public void Add(List<WcfBattery> batteries)
        {
            BulkInsert(batteries, "Batteries");
        }

        private bool Update(WcfBattery battery)
        {
            using (var command = DalFactory.GetDbCommand(
            @"UPDATE Batteries
            SET
                Slot = @slot,
                UpsSlot = @upsSlot,
                LocationID = @locationId,
                ChargeLevel = @chargeLevel,
                ChargeCapacity = @chargeCapacity,
                BatteryState = @batteryState,
                LastUpdatedTime = @lastUpdatedTime,
                ManufacturingDate = @manufacturingDate,
                TemperatureDegF = @temperatureDegF,
                ChargingStatus = @chargingStatus,
                SafetyStatus = @safetyStatus
                    
            WHERE Batteries.SerialNumber = @serialNumber;
            SELECT @@ROWCOUNT", mDbConnection))
            {
                AddParameters(command, battery);
                return DalFactory.CheckIfCommandReturnsNonZero(command);
            }
        }

        private void AddParameters(DbCommand command, WcfBattery battery)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.VarChar, battery.SerialNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@slot", SqlDbType.Int, battery.Slot));
            command.Parameters.Add(DalFactory.GetDbParameter("@upsSlot", SqlDbType.Bit, battery.UpsSlot));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, battery.LocationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@chargeLevel", SqlDbType.Int, battery.ChargeLevel));
            command.Parameters.Add(DalFactory.GetDbParameter("@chargeCapacity", SqlDbType.Int, battery.ChargeCapacity));
            command.Parameters.Add(DalFactory.GetDbParameter("@batteryState", SqlDbType.Int, (int) battery.BatteryState));
            command.Parameters.Add(DalFactory.GetDbParameter("@lastUpdatedTime", SqlDbType.DateTime, battery.LastUpdatedTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@manufacturingDate", SqlDbType.DateTime, battery.ManufacturingDate));
            command.Parameters.Add(DalFactory.GetDbParameter("@temperatureDegF", SqlDbType.Float, battery.TemperatureDegF));
            command.Parameters.Add(DalFactory.GetDbParameter("@chargingStatus", SqlDbType.Int, battery.ChargingStatus ?? default(int)));
            command.Parameters.Add(DalFactory.GetDbParameter("@safetyStatus", SqlDbType.Int, battery.SafetyStatus ?? default(int)));
        }

        public void Delete(WcfBattery battery)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM Batteries WHERE Batteries.SerialNumber = @serialNumber", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.VarChar, battery.SerialNumber));
                command.ExecuteNonQuery();
            }
        }

        public void DeleteAll()
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM Batteries", mDbConnection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first matching row, or null when none exists.
        /// </summary>
        public WcfBattery GetBySerialNumber(string serialNumber)
        {
            using (var command = DalFactory.GetDbCommand(
            @"SELECT * FROM Batteries WHERE SerialNumber = @serialNumber", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.VarChar, serialNumber));
                using (var dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return ExtractFromDataReader(dr);
                    }
                }
                return null;
            }
        }

        public List<WcfBattery> GetListOfAll()
        {
            using (var command = DalFactory.GetDbCommand("SELECT * FROM Batteries", mDbConnection))
            {
                using (var dr = command.ExecuteReader())
                {
                    var list = new List<WcfBattery>();
                    while (dr.Read())
                    {
                        list.Add(ExtractFromDataReader(dr));
                    }
                    return list;
                }
            }
        }

        public void UpdateBatteryStatesForLocation(int locationId, List<WcfBattery> batteryStatuses)
        {
            if (DalFactory.SQLEngine != DalFactory.SQLEngineType.SQLServer)
            {
                throw new NotSupportedException("SQL ONLY!");
            }

            // Sets every battery at the location to Disconnected first, so batteries missing from
            // the list keep that state. Example: location 4 holds A, B and C, and the list holds A
            // and D. A is updated with its reported state. D updates no row and is inserted. B and
            // C stay Disconnected.
            using (var command = DalFactory.GetDbCommand(
            string.Format(@"UPDATE Batteries
            SET BatteryState = {0}
            WHERE Batteries.LocationID = @locationId", (int) BatteryState.Disconnected), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                command.ExecuteNonQuery();
            }
            foreach (var battery in batteryStatuses)
            {
                // Runs one update per battery, and an insert only when that update changed
                // nothing.
                if (!Update(battery))
                {
                    Add(battery);
                }
            }
        }

        /// <summary>
        /// Convert cannot turn a DBNull into a number or date, so a NULL in any numeric or date
        /// column throws here.
        /// </summary>
        private static WcfBattery ExtractFromDataReader(DbDataReader dr)
        {
            return new WcfBattery
            {
                SerialNumber = Convert.ToString(dr["SerialNumber"]),
                Slot = Convert.ToInt32(dr["Slot"]),
                UpsSlot = Convert.ToBoolean(dr["UpsSlot"]),
                LocationId = Convert.ToInt32(dr["LocationId"]),
                ChargeLevel = Convert.ToInt32(dr["ChargeLevel"]),
                ChargeCapacity = Convert.ToInt32(dr["ChargeCapacity"]),
                BatteryState = (BatteryState) Convert.ToInt32(dr["BatteryState"]),
                LastUpdatedTime = Convert.ToDateTime(dr["LastUpdatedTime"]),
                ManufacturingDate = Convert.ToDateTime(dr["ManufacturingDate"]),
                TemperatureDegF = Convert.ToDouble(dr["TemperatureDegF"]),
                ChargingStatus = Convert.ToInt32(dr["ChargingStatus"]),
                SafetyStatus = Convert.ToInt32(dr["SafetyStatus"])
            };
        }
    }
}
