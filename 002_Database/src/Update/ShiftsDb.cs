/*
 * Stores shifts and moves employees off a shift, optionally writing one event log entry per
 * affected employee. Each instance is built in one of two modes. The connection-and-flag
 * constructor suppresses logging and lets the caller choose whether the database assigns IDs. The
 * LogInfo constructor turns logging on, always uses database-assigned IDs, and records who made
 * the change and when. Add, Update and Delete work on single rows, the list Add bulk copies rows,
 * and SwapShiftForAllEmployees runs a temp-table sequence whose logging steps depend on the mode.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using ToolControlSystem.EventLog;
using ToolControlSystem.Enums;
using Database.ChangeLogging;

namespace Database.Update
{
    public class ShiftsDb : IDbUpdaterFull<WcfShift>, IDbUpdaterBulk<WcfShift>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// True only for instances made by the connection constructor. In that mode
        /// SwapShiftForAllEmployees drops the OUTPUT clause, the temp table and the event log
        /// insert.
        /// </summary>
        private readonly bool mSuppressLogs;

        private readonly int mResponsibleEmployeeId;
        private readonly DateTime mLogTime;

        /// <summary>
        /// When true, the database generates Shifts.ID and Add reads it back. When false, Add
        /// writes shift.Id explicitly.
        /// </summary>
        private readonly bool mUseIdentityPK;

        public ShiftsDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1;
            mUseIdentityPK = useIdentityPK;
        }

        public ShiftsDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
            mUseIdentityPK = true;
        }

        public void Add(WcfShift shift)
        {
            // The ID column, the @id placeholder and the OUTPUT clause are spliced in by mode.
            // With identity keys, ID is left out and OUTPUT INSERTED.ID returns the new value.
            // Otherwise ID is inserted from shift.Id and nothing is returned.
            string query =
@"INSERT INTO Shifts
            (
                " + (mUseIdentityPK ? string.Empty : "ID, ") + @"
                Name,
                StartTime,
                EndTime,
                DayCode
            )
            " + (mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty) + @"
            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : "@id, ") + @"
                @name,
                @startTime,
                @endTime,
                @dayCode
            )";

            using (DbCommand addCommand = DalFactory.GetDbCommand(query, mDbConnection))
            {
                AddParameters(addCommand, shift);
                if (!mUseIdentityPK)
                {
                    addCommand.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, shift.Id));
                    addCommand.ExecuteNonQuery();
                }
                else
                {
                    // The new identity is written back into the caller's object, so after Add the
                    // shift carries its database ID.
                    shift.Id = (int)addCommand.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Always sends each shift's own Id in the ID column, whichever mode the instance is in.
        /// The column names must match the Shifts table.
        /// </summary>
        public void Add(List<WcfShift> shifts)
        {
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("ID", typeof(int));
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("StartTime", typeof(int));
                dt.Columns.Add("EndTime", typeof(int));
                dt.Columns.Add("DayCode", typeof(int));
                for (int i = 0; i < shifts.Count; i++)
                {
                    dt.Rows.Add(shifts[i].Id, shifts[i].Name, shifts[i].StartTime, shifts[i].EndTime, shifts[i].DayCode);
                }
                DalFactory.BulkInsert(mDbConnection, "Shifts", dt);
            }
        }

        /// <summary>
        /// Matches on shift.Id and overwrites every other column. If no row has that ID, nothing
        /// changes and no error is raised.
        /// </summary>
        public void Update(WcfShift shift)
        {
            const string query =
@"UPDATE Shifts
            SET
                Name = @name,
                StartTime = @startTime,
                EndTime = @endTime,
                DayCode = @dayCode
            WHERE ID = @targetId";

            using (DbCommand updateCommand = DalFactory.GetDbCommand(query, mDbConnection))
            {
                AddParameters(updateCommand, shift);
                updateCommand.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, shift.Id));
                updateCommand.ExecuteNonQuery();
            }
        }

        public void Delete(WcfShift shift)
        {
            const string query =
@"DELETE FROM Shifts WHERE ID = @targetId";

            using (DbCommand deleteCommand = DalFactory.GetDbCommand(query, mDbConnection))
            {
                deleteCommand.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, shift.Id));
                deleteCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves the name out of the way of any other shift that holds it, so shift id can take
        /// that name without breaking uniqueness. For example, a clashing row with id 3 is renamed
        /// to SHIFTS_TEMP_PLACEHOLDER_4291_3.
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            // Under standard SQL null comparison, a null name matches no row, so nothing is
            // renamed. Each renamed row gets its own ID as a suffix, so two moved names cannot
            // collide with each other.
            const string query =
@"UPDATE Shifts SET Name = ('SHIFTS_TEMP_PLACEHOLDER_4291_' + CAST(ID AS nvarchar)) WHERE Name = @name AND ID <> @id";

            using (DbCommand clearCommand = DalFactory.GetDbCommand(query, mDbConnection))
            {
                clearCommand.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                clearCommand.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, (object)name ?? DBNull.Value));

                clearCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Points every employee on oldshiftId at newShift, where a null newShift clears their
        /// shift, and returns one log per moved employee when logging is on. The old shift row must
        /// still exist when this runs, because the log query inner-joins it. If that shift has
        /// already been deleted, no log rows come back.
        /// </summary>
        public List<WcfEventLog> SwapShiftForAllEmployees(int oldshiftId, int? newShift)
        {
            // Only a fragment; the create command prefixes it with DalFactory.CREATE_TEMP_TABLE.
            const string tempTableQuery =
@"TempLog (EmployeeId int);";

            // In logging mode, the OUTPUT clause copies the ID of each updated employee into
            // #TempLog, which the event query then reads.
            string updateEmployeesQuery =
@"UPDATE Employees SET ShiftId = @newShiftId
                " + (!mSuppressLogs ? @"
                OUTPUT DELETED.Id EmployeeId INTO #TempLog
                " : string.Empty) + @"
                WHERE Employees.ShiftId = @oldShiftId";

            // Writes one EventLog row per employee in the temp table, with that employee's home
            // location as ParentAffEmpId. Data is the old name, then the change symbol, then the
            // new name. When newShift is null or has no row, the left join yields no name and the
            // empty symbol is used instead. For example, moving from Day to Night gives Day, the
            // change symbol, Night. OUTPUT INSERTED.* returns the written rows so they are read
            // back without another query.
            const string eventQuery =
@"INSERT INTO EventLog (
   EventTime
  ,ActionId
  ,EmployeeId
  ,AffectedEmployeeId
  ,ParentAffEmpId   
  ,DataType
  ,DataIdWas
  ,DataIdIs
  ,Data)
OUTPUT
    INSERTED.*
SELECT
   @time
  ,@logActionId
  ,@employeeId
  ,temp.EmployeeId
  ,emp.HomeLocationId
  ,@dataType
  ,@oldShiftId
  ,@newShiftId
  ,ShiftsOld.Name + @changeSymbol + COALESCE(ShiftsNew.Name, @emptySymbol)
FROM #TempLog temp
INNER JOIN Shifts ShiftsOld ON ShiftsOld.Id = @oldShiftId
LEFT JOIN Shifts ShiftsNew ON ShiftsNew.Id = @newShiftId
INNER JOIN Employees emp ON emp.Id = temp.EmployeeId";

            string tempTablePostQuery =
@"DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + "TempLog;";

            // The temp table must exist before the update runs, because the update's OUTPUT clause
            // writes into it.
            if (!mSuppressLogs)
            {
                using (DbCommand createTableCommand = DalFactory.GetDbCommand(DalFactory.CREATE_TEMP_TABLE + tempTableQuery, mDbConnection))
                {
                    createTableCommand.ExecuteNonQuery();
                }
            }

            int employeesUpdated;
            using (DbCommand createTableCommand = DalFactory.GetDbCommand(
                updateEmployeesQuery, mDbConnection))
            {
                createTableCommand.Parameters.Add(DalFactory.GetDbParameter("@oldShiftId", SqlDbType.Int, oldshiftId));
                createTableCommand.Parameters.Add(DalFactory.GetDbParameter("@newShiftId", SqlDbType.Int, (object)newShift ?? DBNull.Value));

                employeesUpdated = createTableCommand.ExecuteNonQuery();
            }

            //Supress logs and just return an empty list of logs
            List<WcfEventLog> eventLogs;
            if (!mSuppressLogs)
            {
                // Sized to the number of employees moved, which is also the number of log rows
                // expected.
                eventLogs = new List<WcfEventLog>(employeesUpdated);
                using (DbCommand createTableCommand = DalFactory.GetDbCommand(eventQuery, mDbConnection))
                {
                    createTableCommand.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
                    createTableCommand.Parameters.Add(DalFactory.GetDbParameter("@logActionId", SqlDbType.Int, (int)LogActions.EmployeeShiftChanged));
                    createTableCommand.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, mResponsibleEmployeeId));
                    createTableCommand.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, EventLogDataTypes.Shifts));
                    createTableCommand.Parameters.Add(DalFactory.GetDbParameter("@oldShiftId", SqlDbType.Int, oldshiftId));
                    createTableCommand.Parameters.Add(DalFactory.GetDbParameter("@newShiftId", SqlDbType.Int, (object)newShift ?? DBNull.Value));
                    createTableCommand.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, EventLog.CHANGE_SYMBOL));
                    createTableCommand.Parameters.Add(DalFactory.GetDbParameter("@emptySymbol", SqlDbType.NVarChar, EventLog.EMPTY_SYMBOL));
                    using (DbDataReader dr = createTableCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Each output row is mapped by EventLogDb's reader helper, so it
                            // relies on INSERTED.* matching the EventLog layout that helper reads.
                            eventLogs.Add(EventLogDb.ReadEventLogFromSqlDataReader(dr));
                        }
                    }
                }
            }
            else
            {
                eventLogs = new List<WcfEventLog>(0);
            }

            // Dropped after the log rows have been read, and only in logging mode, the one mode
            // that created it.
            if (!mSuppressLogs)
            {
                using (DbCommand dropTable = DalFactory.GetDbCommand(tempTablePostQuery, mDbConnection))
                {
                    //clean up
                    dropTable.ExecuteNonQuery();
                }
            }

            return eventLogs;
        }

        /// <summary>
        /// Shared by Add and Update. It leaves out ID, which each caller adds under its own
        /// parameter name.
        /// </summary>
        private void AddParameters(DbCommand command, WcfShift shift)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, shift.Name));
            command.Parameters.Add(DalFactory.GetDbParameter("@startTime", SqlDbType.Int, shift.StartTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@endTime", SqlDbType.Int, shift.EndTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@dayCode", SqlDbType.Int, shift.DayCode));
        }

    }
}
