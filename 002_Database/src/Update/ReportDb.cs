/*
 * Writes Reports rows on a single shared connection: single inserts, bulk inserts, updates, and
 * deletes by id or by owner. Single inserts use mUseIdentityPK to choose between taking the id
 * from the caller and reading back the one the database assigns. Both delete paths first remove
 * the scheduled reports tied to the affected reports, through a ScheduledReportDb on the same
 * connection.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class ReportDb : IDbUpdaterFull<WcfReport>, IDbUpdaterBulk<WcfReport>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// When true, the database assigns ID and Add writes it back into the report; when false,
        /// the caller's Id is inserted as given.
        /// </summary>
        readonly bool mUseIdentityPK;

        public ReportDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        /// <summary>
        /// The column list and the VALUES list gain or lose the ID entry together, so they always
        /// line up. In identity mode, OUTPUT INSERTED.ID makes ExecuteScalar return the new key.
        /// </summary>
        public void Add(WcfReport report)
        {
            using (var dbc = DalFactory.GetDbCommand(
                @"INSERT INTO Reports
            (
                " + (mUseIdentityPK ? string.Empty : @"ID, ") + @"
                Name,
                Description,
                ReportType,
                Owner,
                Data
            )
            " + (mUseIdentityPK ? @"OUTPUT INSERTED.ID" : string.Empty) + @"
            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : @"@id, ") + @"
                @name,
                @description,
                @reportType,
                @owner,
                @data
            )", mDbConnection))
            {
                AddParameters(dbc, report);

                if (!mUseIdentityPK)
                {
                    // @id is bound only in the mode whose SQL references it.
                    dbc.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, report.Id));
                    dbc.ExecuteNonQuery();
                }
                else
                {
                    report.Id = (int)dbc.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Bulk rows always carry each report's own Id, whatever mUseIdentityPK is set to.
        /// </summary>
        public void Add(List<WcfReport> reports)
        {
            using (var dt = new DataTable())
            {
                dt.Columns.Add("ID", typeof(int));
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("Description", typeof(string));
                dt.Columns.Add("ReportType", typeof(int));
                dt.Columns.Add("Owner", typeof(int));
                dt.Columns.Add("Data", typeof(string));

                for (var x = 0; x < reports.Count; x++)
                    dt.Rows.Add(
                        reports[x].Id,
                        reports[x].Name,
                        reports[x].Description,
                        reports[x].ReportType,
                        reports[x].Owner,
                        reports[x].Data
                        );

                DalFactory.BulkInsert(mDbConnection, "Reports", dt);
            }
        }

        public void Update(WcfReport report)
        {
            using (var dbc = DalFactory.GetDbCommand(
            @"UPDATE Reports
            SET
                Name = @name,
                Description = @description,
                ReportType = @reportType,
                Owner = @owner,
                Data = @data
            WHERE Reports.ID = @targetId", mDbConnection))
            {
                AddParameters(dbc, report);
                dbc.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, report.Id));
                dbc.ExecuteNonQuery();
            }
        }

        void AddParameters(DbCommand command, WcfReport report)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, report.Name));
            command.Parameters.Add(DalFactory.GetDbParameter("@description", SqlDbType.NVarChar, report.Description));
            command.Parameters.Add(DalFactory.GetDbParameter("@reportType", SqlDbType.Int, report.ReportType));
            // A null Owner is sent as DBNull, so the column is stored as NULL.
            command.Parameters.Add(DalFactory.GetDbParameter("@owner", SqlDbType.Int, report.Owner == null ? System.DBNull.Value : (object)report.Owner.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@data", SqlDbType.NVarChar, report.Data));
        }

        /// <summary>
        /// Scheduled reports for the id are removed before the report row, so none is left
        /// referring to a deleted report.
        /// </summary>
        public void Delete(int id)
        {
            ScheduledReportDb scheduledReportDb = new ScheduledReportDb(mDbConnection, mUseIdentityPK);
            scheduledReportDb.DeleteForReportId(id);

            using (var dbc = DalFactory.GetDbCommand(@"DELETE FROM Reports WHERE ID = @targetId", mDbConnection))
            {
                dbc.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, id));
                dbc.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Finds the reports the employee owns and removes each one's scheduled reports, then
        /// deletes all of that owner's reports in one statement.
        /// </summary>
        public void DeleteForEmployeeID(int id)
        {
            ScheduledReportDb scheduledReportDb = new ScheduledReportDb(mDbConnection, mUseIdentityPK);
            Getters.WcfReportGetter getter = new Getters.WcfReportGetter(mDbConnection, null, null);

            getter.FilterByOwnerId(id, false).ForEach(i =>
                {
                    scheduledReportDb.DeleteForReportId(i.Id);
                });

            using (var dbc = DalFactory.GetDbCommand(@"DELETE FROM Reports WHERE Owner = @targetId", mDbConnection))
            {
                dbc.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, id));
                dbc.ExecuteNonQuery();
            }
        }
    }
}
