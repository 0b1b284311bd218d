/*
 * Writes scheduled-report rows to the ScheduledReports table: adding, updating, deleting by id,
 * and deleting in bulk by destination employee, destination group, location or referenced report.
 * Each method builds a parameterized command on the connection passed at construction, runs it at
 * once and disposes it afterwards. Add and Update share AddParameters, so both send the same
 * thirteen column values. The constructor's identity flag decides whether Add supplies the ID
 * itself or reads back the one the database assigns.
 */
using System;
using System.Data;
using System.Data.Common;

using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class ScheduledReportDb : IDbUpdaterFull<WcfScheduledReport>, IDbDeleteById
    {
        /// <summary>
        /// Shared by every command built here; none of these methods open or close it.
        /// </summary>
        private readonly DbConnection mDbConnection;
        private readonly bool mUseIdentityPK;

        public ScheduledReportDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        public void Add(WcfScheduledReport scheduledReport)
        {
            // The SQL is assembled from the flag. With identity keys, the ID column and @id are
            // left out, and OUTPUT INSERTED.ID returns the new key as a one-row result. T-SQL
            // requires that clause to sit between the column list and VALUES.
            using (DbCommand command = DalFactory.GetDbCommand(@"INSERT INTO ScheduledReports
            (
                " + (mUseIdentityPK ? string.Empty : "ID,") + @"
                LocationID,
                Description,
                ReportStandardID,
                ReportCustomID,
                AttachmentType,
                DestEmployeeID,
                DestGroupID,
                Language,
                DateTimeFormat,
                TimeZoneID,
                TimeOfDayMinutes,
                DayOfWeek,
                DayOfMonth
            )

            " + (mUseIdentityPK ? @"
                OUTPUT INSERTED.ID
            " : string.Empty) + @"

            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : "@id,") + @"
                @locationId,
                @description,
                @reportStandardId,
                @reportCustomId,
                @attachmentType,
                @destEmployeeId,
                @destGroupId,
                @language,
                @dateTimeFormat,
                @timeZoneId,
                @timeOfDayMinutes,
                @dayOfWeek,
                @dayOfMonth
            )", mDbConnection))
            {
                AddParameters(command, scheduledReport);

                // ExecuteScalar reads that single returned value and writes it back into the
                // passed object, so the caller sees the assigned id once Add returns. Otherwise
                // the caller's Id is inserted as given.
                if (mUseIdentityPK)
                {
                    scheduledReport.Id = (int)command.ExecuteScalar();
                }
                else
                {
                    // @id is bound only in this branch because the identity form of the statement
                    // has no @id placeholder.
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, scheduledReport.Id));
                    command.ExecuteNonQuery();
                }
            }
        }
        public void Update(WcfScheduledReport scheduledReport)
        {
            // Every column except ID is overwritten. If no row has the given ID, nothing changes
            // and no error is raised here, since the affected-row count is ignored.
            using (DbCommand command = DalFactory.GetDbCommand(@"UPDATE ScheduledReports
            SET
                LocationID = @locationId,
                Description = @description,
                ReportStandardID = @reportStandardId,
                ReportCustomID = @reportCustomId,
                AttachmentType = @attachmentType,
                DestEmployeeID = @destEmployeeId,
                DestGroupID = @destGroupId,
                Language = @language,
                DateTimeFormat = @dateTimeFormat,
                TimeZoneID = @timeZoneId,
                TimeOfDayMinutes = @timeOfDayMinutes,
                DayOfWeek = @dayOfWeek,
                DayOfMonth = @dayOfMonth
            WHERE ScheduledReports.ID = @targetId", mDbConnection))
            {
                AddParameters(command, scheduledReport);
                // @targetId is added separately because AddParameters covers only the non-key
                // columns.
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, scheduledReport.Id));
                command.ExecuteNonQuery();
            }
        }

        public void Delete(int scheduledReportId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"DELETE FROM ScheduledReports WHERE ScheduledReports.ID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, scheduledReportId));
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Each bulk delete removes all rows matching the given foreign value; zero matching rows
        /// is not an error.
        /// </summary>
        public void DeleteForEmployeeId(int employeeId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"DELETE FROM ScheduledReports WHERE ScheduledReports.DestEmployeeID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, employeeId));
                command.ExecuteNonQuery();
            }
        }
        public void DeleteForLocationId(int locationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"DELETE FROM ScheduledReports WHERE LocationID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, locationId));
                command.ExecuteNonQuery();
            }
        }
        public void DeleteForGroupId(int groupId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"DELETE FROM ScheduledReports WHERE ScheduledReports.DestGroupID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, groupId));
                command.ExecuteNonQuery();
            }
        }
        public void DeleteForReportId(int reportId)
        {
            // One id matches either report column. For example, reportId 7 removes rows with
            // ReportStandardID 7 and rows with ReportCustomID 7 alike.
            using (DbCommand command = DalFactory.GetDbCommand(@"DELETE FROM ScheduledReports WHERE ScheduledReports.ReportStandardID = @targetId OR ScheduledReports.ReportCustomID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, reportId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Binds the thirteen non-key columns used by both Add and Update. Each parameter name must
        /// match a placeholder in both statements.
        /// </summary>
        private static void AddParameters(DbCommand command, WcfScheduledReport scheduledReport)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, scheduledReport.LocationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@description", SqlDbType.NVarChar, scheduledReport.Description));
            // A null nullable value maps to DBNull.Value so the column is stored as SQL NULL. The
            // (object) cast gives both sides of ?? a common type.
            command.Parameters.Add(DalFactory.GetDbParameter("@reportStandardId", SqlDbType.Int, scheduledReport.ReportStandardId ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@reportCustomId", SqlDbType.Int, scheduledReport.ReportCustomId ?? (object)DBNull.Value));
            // Enum values are stored as their underlying int, so renumbering enum members would
            // change the meaning of rows already stored.
            command.Parameters.Add(DalFactory.GetDbParameter("@attachmentType", SqlDbType.Int, (int)scheduledReport.AttachmentType));
            command.Parameters.Add(DalFactory.GetDbParameter("@destEmployeeId", SqlDbType.Int, scheduledReport.DestEmployeeId ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@destGroupId", SqlDbType.Int, scheduledReport.DestGroupId ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@language", SqlDbType.Int, (int)scheduledReport.Language));
            command.Parameters.Add(DalFactory.GetDbParameter("@dateTimeFormat", SqlDbType.NVarChar, scheduledReport.DateTimeFormat));
            command.Parameters.Add(DalFactory.GetDbParameter("@timeZoneId", SqlDbType.NVarChar, scheduledReport.TimeZoneId));
            command.Parameters.Add(DalFactory.GetDbParameter("@timeOfDayMinutes", SqlDbType.Int, scheduledReport.TimeOfDayMinutes));
            command.Parameters.Add(DalFactory.GetDbParameter("@dayOfWeek", SqlDbType.Int, scheduledReport.DayOfWeek ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@dayOfMonth", SqlDbType.Int, scheduledReport.DayOfMonth ?? (object)DBNull.Value));
        }
    }
}
