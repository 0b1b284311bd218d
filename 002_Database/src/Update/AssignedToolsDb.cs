/*
 * Maintains the AssignedTools link table, in which each row pairs a tool id (Id1) with an employee
 * id (Id2). A single link is written with a parameterized INSERT, and a list is written through
 * DalFactory.BulkInsert from an in-memory DataTable. UpdateEmployeesAssignedToTool replaces a
 * tool's whole set of links by deleting them and then inserting the new ones.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class AssignedToolsDb : IDbUpdater<WcfIdRelation>, IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public AssignedToolsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfIdRelation assignedTool)
        {
            using (var dbCommand = DalFactory.GetDbCommand(@"INSERT INTO AssignedTools (ToolId, EmployeeId)
            VALUES (@toolId, @employeeId)", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, assignedTool.Id1));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, assignedTool.Id2));
                dbCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The DataTable columns carry the AssignedTools column names, and each relation becomes
        /// one row in list order. An empty list still calls BulkInsert, with no rows.
        /// </summary>
        public void Add(List<WcfIdRelation> assignedTools)
        {
            using (var assignedToolsTable = new DataTable())
            {
                assignedToolsTable.Columns.Add("ToolId", typeof(int));
                assignedToolsTable.Columns.Add("EmployeeId", typeof(int));

                for (int i = 0; i < assignedTools.Count; i++)
                {
                    assignedToolsTable.Rows.Add(assignedTools[i].Id1, assignedTools[i].Id2);
                }

                DalFactory.BulkInsert(mDbConnection, "AssignedTools", assignedToolsTable);
            }
        }

        /// <summary>
        /// Deletes all existing rows for toolId first, so an empty list just clears the tool's
        /// links. For toolId 5 and employees [2, 7], the rows for tool 5 are removed and (5,2) and
        /// (5,7) are bulk inserted. employeeIds must not be null.
        /// </summary>
        public void UpdateEmployeesAssignedToTool( int toolId, List<int> employeeIds)
        {
            using (var dbCommand = DalFactory.GetDbCommand("DELETE FROM AssignedTools WHERE toolId = @toolId", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId));
                dbCommand.ExecuteNonQuery();
            }

            // One id uses the single-row insert, and zero ids insert nothing.
            if (employeeIds.Count == 1)
            {
                Add(new WcfIdRelation { Id1 = toolId, Id2 = employeeIds[0] });
            }
            else if (employeeIds.Count > 1)
            {
                Add((from ei in employeeIds
                     select new WcfIdRelation { Id1 = toolId, Id2 = ei }).ToList());
            }
        }

        /// <summary>
        /// Removes every link row for the employee; only AssignedTools is touched.
        /// </summary>
        public void ClearToolsAssignedToEmployee( int employeeId)
        {
            using (var dbCommand = DalFactory.GetDbCommand("DELETE FROM AssignedTools WHERE employeeId = @employeeId", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                dbCommand.ExecuteNonQuery();
            }
        }
    }
}
