/*
 * Stores issue rules keyed by category and reads per-employee usage figures against them. Every
 * write uses the connection given to the constructor: one-row insert, bulk insert through a
 * DataTable, update and delete, all matching rows by CategoryId. The two stat queries link rule
 * categories to individual tools through their master tools and group by category and the tool's
 * device location. One sums issued quantity, and the other counts assigned tools that are not
 * issued.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    /// <summary>
    /// Update and Delete both select rows by CategoryId, so they affect every IssueRules row with
    /// that category.
    /// </summary>
    public class IssueRuleDb : IDbUpdaterFull<WcfIssueRule>, IDbUpdaterBulk<WcfIssueRule>, IDbDeleteById
    {
        private readonly DbConnection mDbConnection;

        public IssueRuleDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Builds an in-memory table whose column names match the single-row INSERT below. It
        /// passes the whole table to DalFactory.BulkInsert in one call instead of issuing one
        /// INSERT per rule.
        /// </summary>
        public void Add(List<WcfIssueRule> automations)
        {
            using (var output = new DataTable())
            {
                output.Columns.Add("CategoryId", typeof(int));
                output.Columns.Add("Name", typeof(string));
                output.Columns.Add("RuleSerialized", typeof(string));

                for (var i = 0; i < automations.Count; i++)
                {
                    output.Rows.Add(automations[i].CategoryId, automations[i].Name, automations[i].RuleSerialized);
                }

                DalFactory.BulkInsert(mDbConnection, "IssueRules", output);
            }
        }

        public void Add(WcfIssueRule item)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO IssueRules
            (
                CategoryId,
                Name,
                RuleSerialized
            )
            VALUES
            (
                @categoryId,
                @name,
                @ruleSerialized
            )", mDbConnection))
            {
                AddParameters(command, item);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// CategoryId is the match key here, not a changed value: AddParameters still binds it, and
        /// only Name and RuleSerialized are overwritten.
        /// </summary>
        public void Update(WcfIssueRule item)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE IssueRules
            SET
                Name = @name,
                RuleSerialized = @ruleSerialized
            WHERE IssueRules.CategoryId = @categoryId", mDbConnection))
            {
                AddParameters(command, item);
                command.ExecuteNonQuery();
            }
        }

        public void Delete(int masterToolId)
        {
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM IssueRules WHERE CategoryId = @categoryId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@categoryId", SqlDbType.Int, masterToolId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Shared by Add and Update; both SQL texts refer to exactly these three parameter names.
        /// </summary>
        private void AddParameters(DbCommand command, WcfIssueRule item)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@categoryId", SqlDbType.Int, item.CategoryId));
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, item.Name));
            command.Parameters.Add(DalFactory.GetDbParameter("@ruleSerialized", SqlDbType.NVarChar, item.RuleSerialized));
        }

        /// <summary>
        /// For one employee, sums IssuedTools.Quantity per rule category and device location. A
        /// tool reaches a category through Categories_MasterTools, so a tool whose master tool sits
        /// in two ruled categories is counted under both. Example: issued rows of quantity 2 and 3
        /// for tools in category 5 at location 9 give one entry with category 5, location 9 and
        /// count 5.
        /// </summary>
        public List<WcfIssueRuleStat> GetIssueRuleIssuedStats(int employeeId, int? excludedDeviceLocationId = null)
        {
            using (var command = DalFactory.GetDbCommand(@"
SELECT
 ir.CategoryId,
 t.DeviceLocationID,
 SUM(it.Quantity) as issQty
FROM IssueRules ir
INNER JOIN Categories_MasterTools cmt ON cmt.CategoryId = ir.CategoryId
INNER JOIN Tools t ON t.MasterToolID = cmt.MasterToolId
INNER JOIN IssuedTools it ON it.ToolID = t.ID
WHERE it.EmployeeID = @employeeId " + (excludedDeviceLocationId != null ? "AND t.DeviceLocationID <> @excludedDeviceLocationId" : "") + @"
GROUP BY ir.CategoryId, t.DeviceLocationID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));

                // The optional exclusion appears in two places, the SQL text and this parameter,
                // and both depend on the same null test, so they must change together.
                if (excludedDeviceLocationId != null)
                    command.Parameters.Add(DalFactory.GetDbParameter("@excludedDeviceLocationId", SqlDbType.Int, excludedDeviceLocationId.Value));

                var retVal = new List<WcfIssueRuleStat>();

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by position, so the SELECT order of category, location
                        // and total must stay as it is.
                        retVal.Add(new WcfIssueRuleStat
                        {
                            CategoryId = Convert.ToInt32(reader[0]),
                            DeviceLocationId = Convert.ToInt32(reader[1]),
                            Count = Convert.ToInt32(reader[2])
                        });
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Counts assigned tools that have no IssuedTools row: the LEFT JOIN together with
        /// it.ToolID IS NULL keeps only tools that are not currently issued. COUNT counts rows, not
        /// quantity, so each such tool adds one per matching category.
        /// </summary>
        public List<WcfIssueRuleStat> GetIssueRuleAssignedNotIssuedStats(int employeeId, int? excludedDeviceLocationId = null)
        {
            using (var command = DalFactory.GetDbCommand(@"
SELECT
 ir.CategoryId,
 t.DeviceLocationID,
 COUNT(at.ToolId) as assignedQty
FROM AssignedTools at
LEFT JOIN IssuedTools it ON it.ToolID = at.ToolId
INNER JOIN Tools t ON t.ID = at.ToolId
INNER JOIN Categories_MasterTools cmt ON cmt.MasterToolId = t.MasterToolID
INNER JOIN IssueRules ir ON ir.CategoryId = cmt.CategoryId
WHERE at.EmployeeId = @employeeId AND it.ToolID IS NULL " + (excludedDeviceLocationId != null ? "AND t.DeviceLocationID <> @excludedDeviceLocationId" : "") + @"
GROUP BY ir.CategoryId, t.DeviceLocationID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));

                if (excludedDeviceLocationId != null)
                    command.Parameters.Add(DalFactory.GetDbParameter("@excludedDeviceLocationId", SqlDbType.Int, excludedDeviceLocationId.Value));

                var retVal = new List<WcfIssueRuleStat>();

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        retVal.Add(new WcfIssueRuleStat
                        {
                            CategoryId = Convert.ToInt32(reader[0]),
                            DeviceLocationId = Convert.ToInt32(reader[1]),
                            Count = Convert.ToInt32(reader[2]),
                        });
                    }
                }

                return retVal;
            }
        }
    }
}
