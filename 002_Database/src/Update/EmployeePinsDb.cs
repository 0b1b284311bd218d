/*
 * Writes employee PIN records, each an employee ID with hash and salt strings, to the EmployeePins
 * table over a connection supplied by the caller. Single-row add and update share one parameter
 * helper. Bulk add builds a DataTable and hands it to DalFactory.BulkInsert. Delete matches on
 * employee ID only.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database;

namespace Database.Update
{
    public class EmployeePinsDb : IDbUpdaterFull<WcfEmployeePin>, IDbUpdaterBulk<WcfEmployeePin>
    {
        /// <summary>
        /// Supplied by the caller and never opened, closed or disposed here; every command in this
        /// class runs on it.
        /// </summary>
        private readonly DbConnection mDbConnection;

        public EmployeePinsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfEmployeePin pin)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"INSERT INTO EmployeePins
            (
                EmployeeId,
                Hash,
                Salt
            )
            VALUES
            (
                @employeeId,
                @hash,
                @salt
            )", mDbConnection))
            {
                AddParameters(command, pin);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Copies each pin into an in-memory table whose column names and order mirror the
        /// single-row INSERT, then sends the whole table in one BulkInsert call instead of one
        /// INSERT per pin.
        /// </summary>
        public void Add(List<WcfEmployeePin> employeePins)
        {
            using (DataTable table = new DataTable())
            {
                table.Columns.Add("EmployeeId", typeof(int));
                table.Columns.Add("Hash", typeof(string));
                table.Columns.Add("Salt", typeof(string));
                for (int i = 0; i < employeePins.Count; i++)
                {
                    table.Rows.Add(employeePins[i].EmployeeId, employeePins[i].Hash, employeePins[i].Salt);
                }

                DalFactory.BulkInsert(mDbConnection, "EmployeePins", table);
            }
        }

        /// <summary>
        /// Keyed on EmployeeId alone, so the hash and salt of every row for that employee are
        /// overwritten; the employee ID itself cannot be changed through this method.
        /// </summary>
        public void Update(WcfEmployeePin pin)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"UPDATE EmployeePins
            SET
                Hash = @hash,
                Salt = @salt
            WHERE EmployeePins.EmployeeId = @employeeId", mDbConnection))
            {
                AddParameters(command, pin);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only the pin's EmployeeId is used; its hash and salt play no part in choosing what to
        /// delete.
        /// </summary>
        public void Delete(WcfEmployeePin deleteItem)
        {
            Delete(deleteItem.EmployeeId);
        }

        public void Delete(int employeeId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"DELETE FROM EmployeePins WHERE EmployeeId = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, employeeId));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Shared by Add and Update, whose statements use the same three parameter names, so the
        /// SQL text and these names must change together. Hash and salt are sent as VarChar.
        /// </summary>
        private static void AddParameters(DbCommand command, WcfEmployeePin pin)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, pin.EmployeeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@hash", SqlDbType.VarChar, pin.Hash));
            command.Parameters.Add(DalFactory.GetDbParameter("@salt", SqlDbType.VarChar, pin.Salt));
        }
    }
}
