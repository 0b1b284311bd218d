/*
 * Writes locations and their tags to the Locations and Tags tables and runs the lookups that
 * location handling needs: the next unused ID, the locations an employee holds a permission on,
 * and whether an active location of a type exists. A location's tag lives in a separate Tags row
 * keyed by LocationID, so the single Add and Update also add, change or delete that row in the
 * same SQL batch. The constructor's identity flag decides whether the single Add lets the database
 * choose the ID or writes the supplied one; the bulk Add always writes supplied IDs. Each method
 * creates and disposes its own command on the shared connection.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class LocationDb :
        IDbUpdaterFull<WcfLocation>,
        IDbUpdaterBulk<WcfLocation>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseIdentityPK;

        public LocationDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        /// <summary>
        /// Builds one table of location rows and one of tag rows whose columns match Locations and
        /// Tags, then bulk inserts locations first and tags second. A tag row is made only for a
        /// location with a non-null Tag, with ToolID and MasterToolID left null; for three
        /// locations of which one is tagged, three location rows and one tag row are written, and
        /// the Tags insert is skipped entirely when no location is tagged.
        /// </summary>
        public void Add(List<WcfLocation> locs)
        {
            using (var locations = new DataTable())
            {
                locations.Columns.Add("ID", typeof(int));
                locations.Columns.Add("Deactivated", typeof(bool));
                locations.Columns.Add("CustomerID", typeof(string));
                locations.Columns.Add("Name", typeof(string));
                locations.Columns.Add("TemplateID", typeof(int));
                locations.Columns.Add("LocationType", typeof(int));
                locations.Columns.Add("Notes", typeof(string));
                using (var tags = new DataTable())
                {

                    tags.Columns.Add("Tag", typeof(string));
                    tags.Columns.Add("ToolID", typeof(int));
                    tags.Columns.Add("LocationID", typeof(int));
                    tags.Columns.Add("MasterToolID", typeof(int));

                    for (var i = 0; i < locs.Count; i++)
                    {
                        locations.Rows.Add(
                            locs[i].Id,
                            locs[i].Deactivated,
                            locs[i].CustomerId,
                            locs[i].Name,
                            locs[i].TemplateId,
                            (int)locs[i].LocationType,
                            locs[i].Notes);

                        if (locs[i].Tag != null)
                        {
                            tags.Rows.Add(
                                locs[i].Tag,
                                null,
                                locs[i].Id,
                                null
                                );
                        }
                    }

                    DalFactory.BulkInsert(mDbConnection, "Locations", locations);
                    if (tags.Rows.Count > 0)
                    {
                        DalFactory.BulkInsert(mDbConnection, "Tags", tags);
                    }
                }
            }
        }

        public void Add(WcfLocation location)
        {

            // With identity keys the new ID goes through OUTPUT INTO a table variable rather than
            // straight back to the caller, so the INSERT yields no result set; @locationId is then
            // read from it for the tag row, and the closing SELECT makes the ID the first result,
            // which ExecuteScalar reads. Without identity keys the supplied @id serves both the
            // location and its tag. The Tags insert is part of the batch only when the location
            // has a tag.
            string queryString =
            $@"
            {(mUseIdentityPK ? @"
                DECLARE @locationId int
                DECLARE @table table (id int)
            " : string.Empty)}

            INSERT INTO Locations
            (
                {(mUseIdentityPK ? string.Empty : "ID, ")}
                Deactivated,
                CustomerID,
                Name,
                TemplateID,
                LocationType,
                Notes
            )

            {(mUseIdentityPK ? @"
            OUTPUT INSERTED.ID into @table
            " : string.Empty)}

            VALUES
            (
                {(mUseIdentityPK ? string.Empty : "@id, ")}
                @deactivated,
                @customerId,
                @name,
                @templateId,
                @locationType,
                @notes
            );

            {(mUseIdentityPK ? @"
            SELECT @locationId = id from @table;
            " : string.Empty)}

            {(location.Tag != null ? @"
                    INSERT INTO Tags
                    (
                        Tag,
                        LocationID
                    )
                    VALUES
                    (
                        @tag,
                        " + (mUseIdentityPK ? "@locationId" : "@id") + @" 
                    );
            " : string.Empty)}

            {(mUseIdentityPK ? @"
            SELECT id from @table;
            " : string.Empty)}

            ";

            using (var command = DalFactory.GetDbCommand(queryString, mDbConnection))
            {
                // @tag is always bound, as DBNull when there is no tag, even though the batch then
                // does not reference it.
                AddParams(command, location);
                if (!mUseIdentityPK)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, location.Id));
                    command.ExecuteNonQuery();
                }
                else
                {
                    location.Id = (int)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Overwrites every location column by ID and brings its tag row in line in the same batch:
        /// a null Tag deletes any tag rows for the location. Otherwise, for a location with no tag
        /// row the UPDATE touches nothing and the INSERT adds one; for one that has a tag row the
        /// UPDATE changes it and the NOT EXISTS check skips the INSERT.
        /// </summary>
        public void Update(WcfLocation location)
        {
            var queryString =
            $@"UPDATE Locations
                SET
                    Deactivated = @deactivated,
                    CustomerID = @customerId,
                    Name = @name,
                    TemplateID = @templateId,
                    LocationType = @locationType,
                    Notes = @notes
                    
                WHERE Locations.ID = @targetId;

                {(location.Tag == null ? @"
                    DELETE FROM Tags WHERE LocationID=@targetId;
                " : @"
                    UPDATE Tags 
                    SET
                        Tag = @tag
                    WHERE LocationID=@targetId;

                    INSERT INTO Tags
                    (
                        Tag,
                        LocationID
                    )
                    SELECT @tag, @targetId
                    WHERE NOT EXISTS (
                        SELECT 1 FROM Tags
                        WHERE LocationID=@targetId);
                ")}
            ";


            using (var command = DalFactory.GetDbCommand(queryString, mDbConnection))
            {
                AddParams(command, location);
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, location.Id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Shared by both Add forms' single path and Update; nullable values are sent as DBNull so
        /// the columns receive NULL, while Name is passed without that mapping.
        /// </summary>
        private void AddParams(DbCommand command, WcfLocation location)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, location.Deactivated));
            command.Parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, location.CustomerId ?? (object)System.DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, location.Name));
            command.Parameters.Add(DalFactory.GetDbParameter("@templateId", SqlDbType.Int, location.TemplateId.HasValue ? location.TemplateId.Value : (object)System.DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationType", SqlDbType.Int, (int)location.LocationType));
            command.Parameters.Add(DalFactory.GetDbParameter("@notes", SqlDbType.NVarChar, location.Notes ?? (object)System.DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, location.Tag ?? (object)System.DBNull.Value));
        }

        /// <summary>
        /// Takes all the locations with the specified template ID and sets their template ID to NULL
        /// </summary>
        public void ClearTemplateFromAllLocations(int templateId)
        {
            using (var templateCommand = DalFactory.GetDbCommand("UPDATE Locations SET TemplateID = NULL WHERE TemplateID = @targetTemplateId", mDbConnection))
            {
                templateCommand.Parameters.Add(DalFactory.GetDbParameter("@targetTemplateId", SqlDbType.Int, templateId));
                templateCommand.ExecuteNonQuery();
            }
        }

        public void ClearTagNotAssignedToLocation(int locationId, string tag)
        {
            if (tag == null)
            {
                return;
            }

            using (var command = DalFactory.GetDbCommand("DELETE FROM Tags Where Tag = @targetTag AND (LocationID IS NULL OR LocationID <> @locationId)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@targetTag", SqlDbType.NVarChar, tag ?? (object)System.DBNull.Value));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Clears this customer ID from every other location so that afterwards only location id
        /// can still carry it; a null customerId returns without a query.
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string customerId)
        {
            if (customerId == null)
            {
                return;
            }

            using (var command = DalFactory.GetDbCommand("UPDATE Locations SET CustomerId = NULL WHERE CustomerId = @customerId AND ID <> @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                command.Parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId ?? (object)System.DBNull.Value));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// If ID 1 is free it returns 1, otherwise one past the smallest ID whose successor is
        /// missing. With IDs 1, 2, 3, 5 the row 3 has no 4 after it, giving 4; with IDs 1, 2, 3 it
        /// gives 4; with only 2 and 3, or an empty table, the MIN over ID = 1 is NULL, the CASE
        /// falls to ELSE and gives 1.
        /// </summary>
        public int GetNextAvailableId()
        {
            const string queryString =
                    @"SELECT
    CASE(SELECT MIN(ID) FROM Locations WHERE ID = 1)
        WHEN 1 THEN
        (
            SELECT MIN(curr.id) + 1 FROM Locations as curr
            LEFT JOIN Locations as next on curr.id + 1 = next.id
            WHERE next.id is null
        )
        ELSE 1
    END";

            using (DbCommand command = DalFactory.GetDbCommand(queryString, mDbConnection))
            {
                return System.Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Yields each location reached through the closure table from a location where the
        /// employee holds a profile with the permission, either directly or through a group; UNION
        /// removes rows found both ways. The task value is formatted into the query as the Profiles
        /// column tested. As an iterator, the query runs only once the result is enumerated, and
        /// the command and reader stay open until enumeration ends, so the connection stays in use
        /// that long.
        /// </summary>
        public IEnumerable<(int id, LocationTypes type)> GetLocationsWithPermission(int employeeId, Permissions task)
        {
            string selectQuery = string.Format(@"SELECT loc.*
    FROM LocationsClosure tree
    INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
    INNER JOIN Profiles P ON elp.ProfileId = P.ID
    INNER JOIN Locations loc ON loc.ID = tree.Descendant
    WHERE elp.EmployeeId = @employeeId AND p.{0} = 1

    UNION

    SELECT loc.*
    FROM LocationsClosure tree
    INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
    INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
    INNER JOIN Profiles p ON p.ID = glp.ProfileId
    INNER JOIN Locations loc ON loc.ID = tree.Descendant
    WHERE eg.EmployeeId = @employeeId AND p.{1} = 1", task, task);

            using (var command = DalFactory.GetDbCommand(selectQuery, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));

                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Only the ID and location type are taken from the selected columns.
                        yield return (System.Convert.ToInt32(dr["Id"]), (LocationTypes)System.Convert.ToInt32(dr["LocationType"]));
                    }
                }
            }
        }

        /// <summary>
        /// ExecuteScalar returns null when the query finds no row, so the result is true as soon as
        /// one active location of the type exists.
        /// </summary>
        public bool HasActiveLocationType(LocationTypes locationType)
        {
            const string queryString =
                @"SELECT 1 FROM Locations
                    WHERE LocationType = @locationType AND Deactivated = 0";

            using (DbCommand command = DalFactory.GetDbCommand(queryString, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationType", SqlDbType.Int, (int)locationType));
                return command.ExecuteScalar() != null;
            }
        }
    }
}
