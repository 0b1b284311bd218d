/*
 * Stores and maintains ToolsInProcess rows, which record a tool or personal tool being moved, with
 * its responsible employee, current location and compartment, and destination, over one shared
 * DbConnection. Add inserts a row and writes the generated ID back into the object. Update
 * rewrites the tracking, responsibility and location fields. Delete removes rows by tool, personal
 * tool or row ID. Three bulk updates move all rows at one location, or in one compartment, to a
 * new location and clear their compartment.
 */
using System;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class ToolsInProcessDb : IDbUpdaterFull<WcfToolInProcess>, IDbDelete<WcfToolInProcess>
    {
        private readonly DbConnection mDbConnection;

        public ToolsInProcessDb(DbConnection dbConnection)
        {
            this.mDbConnection = dbConnection;
        }

        /// <summary>
        /// OUTPUT INSERTED.ID returns the generated key as the single result value, which
        /// ExecuteScalar reads back below.
        /// </summary>
        public void Add(WcfToolInProcess item)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"INSERT INTO ToolsInProcess
            (
                ToolID,
                PersonalToolID,
                TrackingID,
                StartTime,
                OriginatorID,
                RespEmpID,
                LocationID,
                Compartment,
                DestLocationId,
                DestEmpId
            )
            OUTPUT INSERTED.ID
            VALUES
            (
                @toolId,
                @personalToolId,
                @trackingId,
                @startTime,
                @originatorId,
                @respEmpId,
                @locationId,
                @compartment,
                @destLocationId,
                @destEmpId
            )", mDbConnection))
            {
                this.AddParams(command, item);

                item.Id = (int)command.ExecuteScalar(); //Important, the itemsToUpdate are returned with updated ids.
            }
        }

        /// <summary>
        /// AddParams adds all ten parameters, but this statement uses only six. ToolID,
        /// PersonalToolID, StartTime and OriginatorID stay as they were inserted, and tip.Id must
        /// hold the row's stored ID.
        /// </summary>
        public void Update(WcfToolInProcess tip)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
                UPDATE ToolsInProcess
                SET
                    TrackingID = @trackingId,
                    RespEmpID = @respEmpId,
                    LocationID = @locationId,
                    Compartment = @compartment,
                    DestLocationId = @destLocationId,
                    DestEmpId = @destEmpId
                    
                WHERE ToolsInProcess.ID = @targetId;", mDbConnection))
            {
                this.AddParams(command, tip);

                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, tip.Id));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Nullable properties are sent as DBNull so the columns become NULL.
        /// </summary>
        private void AddParams(DbCommand command, WcfToolInProcess tip)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, tip.ToolID.HasValue ? tip.ToolID.Value : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@personalToolId", SqlDbType.Int, tip.PersonalToolID.HasValue ? tip.PersonalToolID.Value : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@trackingId", SqlDbType.Int, tip.TrackingID.HasValue ? tip.TrackingID.Value : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@startTime", SqlDbType.DateTime, tip.StartTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@originatorId", SqlDbType.Int, tip.OriginatorID));
            command.Parameters.Add(DalFactory.GetDbParameter("@respEmpId", SqlDbType.Int, tip.RespEmpId));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, tip.LocationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@compartment", SqlDbType.Int, tip.Compartment.HasValue ? tip.Compartment.Value : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@destLocationId", SqlDbType.Int, tip.DestLocationId.HasValue ? tip.DestLocationId.Value : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@destEmpId", SqlDbType.Int, tip.DestEmpId.HasValue ? tip.DestEmpId.Value : (object)DBNull.Value));
        }

        /// <summary>
        /// The temporary object carries only ToolID, so PersonalToolID is sent as -1 and Id keeps
        /// its default value.
        /// </summary>
        public void DeleteByToolId(int toolId)
        {
            this.Delete(new WcfToolInProcess { ToolID = toolId });
        }

        //ID is optional, and used only if wcf object is an update, and has an created ID already.
        public void Delete(WcfToolInProcess tip)
        {
            // A row is deleted if any one of the three keys matches. Missing ToolID or
            // PersonalToolID values are sent as -1, so that condition matches only rows actually
            // holding -1.
            using (DbCommand command = DalFactory.GetDbCommand(@"
DELETE FROM ToolsInProcess 
WHERE 
    ToolID = @toolId
    OR PersonalToolID = @pToolID
    OR ID = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@toolID", SqlDbType.Int, tip.ToolID.GetValueOrDefault(-1)));
                command.Parameters.Add(DalFactory.GetDbParameter("@pToolID", SqlDbType.Int, tip.PersonalToolID.GetValueOrDefault(-1)));
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, tip.Id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves every row at locationId to newLocationId and clears the compartment, whatever
        /// compartment the row was in.
        /// </summary>
        public void UpdateLocationIdAndClearCompartmentByLocationId(int locationId, int newLocationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
                UPDATE ToolsInProcess
                SET
                    LocationID = @newLocationId,
                    Compartment = NULL
                    
                WHERE ToolsInProcess.LocationID = @locationId", mDbConnection))
            {

                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Narrows the move to one compartment. Trace with locationId 5, compartmentId 2 and
        /// newLocationId 9: rows at 5 in compartment 2 move to 9 with no compartment, while rows at
        /// 5 in compartment 3 stay unchanged.
        /// </summary>
        public void UpdateForAbandonedOrChangedCompartment(int compartmentId, int locationId, int newLocationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
                UPDATE ToolsInProcess
                SET
                    LocationID = @newLocationId,
                    Compartment = NULL
                    
                WHERE ToolsInProcess.LocationID = @locationId AND ToolsInProcess.Compartment = @compartmentId", mDbConnection))
            {

                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@compartmentId", SqlDbType.Int, compartmentId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the same statement as UpdateLocationIdAndClearCompartmentByLocationId, moving all
        /// rows at the device's location regardless of compartment.
        /// </summary>
        public void UpdateForAbandonedOrChangedCompartmentEntireDevice(int locationId, int newLocationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
                UPDATE ToolsInProcess
                SET
                    LocationID = @newLocationId,
                    Compartment = NULL
                    
                WHERE ToolsInProcess.LocationID = @locationId", mDbConnection))
            {

                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                command.ExecuteNonQuery();
            }
        }
    }
}
