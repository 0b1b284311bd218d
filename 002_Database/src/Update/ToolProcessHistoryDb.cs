using System;
using System.Data;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    /// <summary>
    /// Queries on the ToolProcessHistory table that retrieve, update, or delete data. Includes specific 
    /// queries for the Process UI
    /// </summary>
    public class ToolProcessHistoryDb
    {
        /// <summary>
        /// Every command runs on this connection, which the caller supplies.
        /// </summary>
        private readonly System.Data.Common.DbConnection mDbConnection;

        public ToolProcessHistoryDb(System.Data.Common.DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(int toolInProcessId)
        {
            // Copies the active ToolsInProcess row into history and keeps its ID, so both tables
            // share the ID. If no row has that ID, nothing is inserted.
            const string xaml = @"INSERT INTO ToolProcessHistory
            (
                ID,
                ToolID,
                PersonalToolID,
                StartTime,
                OriginatorID
            )
            SELECT
                ID,
                ToolID,
                PersonalToolID,
                StartTime,
                OriginatorID
            FROM ToolsInProcess tip
            WHERE tip.ID = @id
            ";

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, toolInProcessId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates the completion time for an active process.
        /// </summary>
        /// <param name="processId">
        /// Process Id to be updated. 
        /// This is the ID field and not the ToolInProcessID and has a seperate ID for each time a process is 
        /// removed and re-added to the system
        /// </param>
        /// <param name="completionTime">Time the process was completed at</param>
        public void UpdateCompletionTimeByProcessIdForActiveProcesses(int processId, DateTime completionTime)
        {
            // Targets the history row ID, so at most the single open record for that ID is closed.
            UpdateCompletionTimeForActiveProcesses(processId, completionTime, "ID");
        }

        /// <summary>
        /// Updates the completion time of a tool process history related to the tool Id.
        /// </summary>
        /// <param name="toolId">A physical tool Id, related to the ToolId column</param>
        /// <param name="completionTime">Time the tool process was completed at</param>
        public void UpdateCompletionTimeByToolIdForActiveProcesses(int toolId, DateTime completionTime)
        {
            // Closes every open history row for the physical tool.
            UpdateCompletionTimeForActiveProcesses(toolId, completionTime, "ToolID");
        }

        /// <summary>
        /// Updates the completion time of a tool process history related to the personal tool Id. 
        /// So when a the tool removes the personal tool record, but maintains the tool record for the shadow copy
        /// </summary>
        /// <param name="personalToolId">A personal tool Id, related to the PersonalToolID column</param>
        /// <param name="completionTime">Time the process was completed at</param>
        /// <remarks>
        /// We don't allow processes to be completed from the personal tool level and don't support that in 
        /// this method, because we will never remove a process from the tool and not the physical tool.
        /// </remarks>
        public void UpdateCompletionTimeByPersonalToolIdForActiveProcesses(int personalToolId, DateTime completionTime)
        {
            throw new NotSupportedException("A personal tool process cannot be completed from the perspective of the personal tool so don't support that functionality here..");
        }

        /// <summary>
        /// filterColumn is placed into the SQL text unparameterised, so it must be a column name.
        /// The callers here pass only "ID" or "ToolID".
        /// </summary>
        private void UpdateCompletionTimeForActiveProcesses(int filterId, DateTime completionTime, string filterColumn)
        {
            const string xamlTemplate = @"
                UPDATE ToolProcessHistory
                SET CompletionTime = @completionTime
                WHERE {0} = @filterId AND CompletionTime IS NULL;
                ";
            var xaml = string.Format(xamlTemplate, filterColumn);

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@filterId", SqlDbType.Int, filterId));
                command.Parameters.Add(DalFactory.GetDbParameter("@completionTime", SqlDbType.DateTime, completionTime));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gets the Id of the ToolProcessHistory record that applies to the tool at the event time passed in.
        /// </summary>
        public int? GetIdForToolEvent(int toolId, DateTime eventTime)
        {
            return GetIdForToolEvent_Base(toolId, eventTime, "ToolId");
        }

        /// <summary>
        /// Gets the Id of the ToolProcessHistory record that applies to the personal tool at the event time passed in.
        /// </summary>
        public int? GetIdForPersonalToolEvent(int personalToolId, DateTime eventTime)
        {
            return GetIdForToolEvent_Base(personalToolId, eventTime, "PersonalToolId");
        }

        /// <summary>
        /// Gets the Id of the tool process history associated with the <paramref name="toolId"/> at the time of <paramref name="eventTime"/>.
        /// As only one process can be active on a tool at once, this method just determines if the event time is greater than the start
        /// time and either (a) the process has not been completed or (b) the event occurred before the process was completed.
        /// </summary>
        private int? GetIdForToolEvent_Base(int toolId, DateTime eventTime, string toolColumnName)
        {
            // The column name is concatenated into the SQL text. The callers here pass only
            // "ToolId" or "PersonalToolId".
            string xaml = @"SELECT ID FROM ToolProcessHistory
                    WHERE 
                        " + toolColumnName + @" = @toolId 
                        AND startTime <= @eventTime 
                        AND (completionTime IS NULL OR completionTime >= @eventTime)";

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId));
                command.Parameters.Add(DalFactory.GetDbParameter("@eventTime", SqlDbType.DateTime, eventTime));

                using (var dr = command.ExecuteReader())
                {
                    // Only the first row read is returned. If several rows overlap the event time,
                    // which one comes back depends on the order the database returns them.
                    if (dr.Read())
                    {
                        return Convert.ToInt32(dr["ID"]);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
    }
}
