/*
 * Stores customizations and the per-employee and per-location default choices that point at them.
 * Customizations rows are written one at a time through parameterised commands that share
 * AddParameters, or in bulk through DataTables passed to DalFactory.BulkInsert. The constructor
 * flag decides whether IDs come from the caller or from the database. Each row of the two default
 * tables holds an owner ID, a customization type and a customization ID, and the Set, Get and
 * Clear methods treat owner plus type as the key. The Update...Relationships methods rewrite which
 * owners use a given customization as their default by staging the owner IDs in a temporary table
 * and running update, insert and delete statements against it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class CustomizationDb : IDbUpdaterFull<WcfCustomization>, IDbDeleteById
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseIdentityPK;

        public CustomizationDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        /// <summary>
        /// Bulk-inserts whole Customizations rows with the IDs already set on each object, so
        /// mUseIdentityPK is not consulted here. An empty list still passes an empty table to
        /// BulkInsert.
        /// </summary>
        public void Add(List<WcfCustomization> customizations)
        {
            // Create a datatable with the same layout as the Customizations database table
            using (DataTable customizationsTable = new DataTable())
            {
                // Define the columns for this data table
                customizationsTable.Columns.Add("ID", typeof(int));
                customizationsTable.Columns.Add("CustomizationType", typeof(int));
                customizationsTable.Columns.Add("Name", typeof(string));
                customizationsTable.Columns.Add("OwnerId", typeof(int));
                customizationsTable.Columns.Add("SerializedData", typeof(string));

                // Add all the elements of the customizations list to the table
                for (int i = 0; i < customizations.Count; i++)
                {
                    // Values are matched to columns by position, so this argument order must
                    // follow the Columns.Add calls above: ID, type, name, owner, data.
                    customizationsTable.Rows.Add(customizations[i].ID, customizations[i].CustomizationType, customizations[i].Name,
                                                    customizations[i].OwnerId, customizations[i].SerializedData);
                }

                // Bulk insert for speed and better performance
                DalFactory.BulkInsert(mDbConnection, "Customizations", customizationsTable);
            }
        }

        /// <summary>
        /// Bulk-inserts rows into EmployeeDefaultCustomizations, with each relation's OwnerId
        /// treated as an employee ID.
        /// </summary>
        public void AddEmployeeRelations(List<WcfCustomizationRelation> relations)
        {
           AddRelations(relations, true);
        }

        /// <summary>
        /// Bulk-inserts rows into LocationDefaultCustomizations, with each relation's OwnerId
        /// treated as a location ID.
        /// </summary>
        public void AddLocationRelations(List<WcfCustomizationRelation> relations)
        {
            AddRelations(relations, false);
        }

        /// <summary>
        /// The flag selects two things together: the owner column name (EmployeeID or LocationID)
        /// and the target table. Existing rows are not checked, so each relation is added as a new
        /// row even if the owner already has a default for that type; SetEmployeeDefault and
        /// SetLocationDefault avoid that.
        /// </summary>
        private void AddRelations(List<WcfCustomizationRelation> relations, bool isEmployeeRelations)
        {
            // Create a datatable with the same layout as the DefaultCustomizations database table
            using (DataTable customizationRelationsTable = new DataTable())
            {
                // Define the columns for this data table
                string ownerIdColumnName = isEmployeeRelations ? "EmployeeID" : "LocationID";
                customizationRelationsTable.Columns.Add(ownerIdColumnName, typeof(int));
                customizationRelationsTable.Columns.Add("CustomizationType", typeof(int));
                customizationRelationsTable.Columns.Add("CustomizationID", typeof(string));

                // Add all the elements of the relations list to the table
                for (int i = 0; i < relations.Count; i++)
                {
                    customizationRelationsTable.Rows.Add(relations[i].OwnerId, relations[i].Type, relations[i].CustomizationId);
                }

                // Bulk insert for speed and better performance
                DalFactory.BulkInsert(mDbConnection, isEmployeeRelations ? "EmployeeDefaultCustomizations" : "LocationDefaultCustomizations", customizationRelationsTable);
            }
        }


        /// <summary>
        /// Without identity keys, the caller's ID is inserted and ExecuteNonQuery is used. With
        /// identity keys, OUTPUT INSERTED.ID makes the insert return the generated ID, which
        /// ExecuteScalar reads and stores back on the object. Unlike CustomTextDb.Add, no exception
        /// is caught here, so a failed insert reaches the caller.
        /// </summary>
        public void Add(WcfCustomization customization)
        {
            using (DbCommand command = DalFactory.GetDbCommand($@"INSERT INTO Customizations
            (
                {(mUseIdentityPK ? string.Empty : "ID, ")}
                CustomizationType,
                Name,
                OwnerId,
                SerializedData
            )
            {(mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty)}
            VALUES
            (
                {(mUseIdentityPK ? string.Empty : "@id, ")}
                @customizationType,
                @name,
                @ownerId,
                @serializedData
            )", mDbConnection))
            {
                AddParameters(command, customization);

                if (!mUseIdentityPK)
                {
                    // Add the extra parameter here since we added it to the insert
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, customization.ID));

                    command.ExecuteNonQuery();
                }
                else
                {
                    customization.ID = (int)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Overwrites type, name, owner and serialized data of the row whose ID equals
        /// customization.ID. If no row matches, nothing changes and no error is raised.
        /// </summary>
        public void Update(WcfCustomization customization)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"UPDATE Customizations
            SET
                CustomizationType = @customizationType,
                Name = @name,
                OwnerId = @ownerId,
                SerializedData = @serializedData
            WHERE Customizations.ID = @targetId", mDbConnection))
            {
                AddParameters(command, customization);
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, customization.ID));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only the Customizations row is removed. Rows in the two default tables that point at
        /// this ID stay until they are cleared, for example by calling UpdateEmployeeRelationships
        /// or UpdateLocationRelationships with an empty list.
        /// </summary>
        public void Delete(int customizationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand("DELETE FROM Customizations WHERE Customizations.ID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, customizationId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the employee's default rows only where they point at this customization,
        /// whatever their type. If the employee's default is a different customization, nothing is
        /// deleted.
        /// </summary>
        public void ClearEmployeeDefault(WcfCustomization customization, int employeeId)
        {
            using (DbCommand command = DalFactory.GetDbCommand("DELETE FROM EmployeeDefaultCustomizations " +
                "WHERE EmployeeID = @employeeID " +
                "AND CustomizationID = @customizationID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeID", SqlDbType.Int, employeeId));
                command.Parameters.Add(DalFactory.GetDbParameter("@customizationID", SqlDbType.Int, customization.ID));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the CustomizationId of the first matching row, or null (the default of int?)
        /// when the employee has no default for that type. If several rows match, only the first
        /// one read is used.
        /// </summary>
        public int? GetEmployeeDefaultIdForType(int employeeId, CustomizationTypes type)
        {
            using (DbCommand command = DalFactory.GetDbCommand("SELECT CustomizationId FROM EmployeeDefaultCustomizations " +
                "WHERE EmployeeID = @employeeId " +
                "AND CustomizationType = @customizationType", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeID", SqlDbType.Int, employeeId));
                command.Parameters.Add(DalFactory.GetDbParameter("@customizationType", SqlDbType.Int, (int)type));

                using (DbDataReader dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return Convert.ToInt32(dr[0]);
                    }
                }
            }

            return default;
        }

        /// <summary>
        /// Two statements give update-or-insert behaviour keyed on employee plus type. Example:
        /// employee 7 has type 2 set to customization 5, and this is called with customization 12
        /// of type 2. The UPDATE repoints the row to 12, and the INSERT is skipped because the NOT
        /// EXISTS check now finds that row. For an employee with no type-2 row, the UPDATE matches
        /// nothing and the INSERT adds one.
        /// </summary>
        public void SetEmployeeDefault(WcfCustomization customization, int employeeId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"UPDATE EmployeeDefaultCustomizations
                SET CustomizationID = @customizationID
                WHERE EmployeeId = @employeeID AND CustomizationType = @customizationType;

              INSERT INTO EmployeeDefaultCustomizations(EmployeeID, CustomizationType, CustomizationID)
                SELECT @employeeID, @customizationType, @customizationID
                    WHERE NOT EXISTS (
                        SELECT 1 FROM EmployeeDefaultCustomizations
                        WHERE EmployeeId = @employeeID AND CustomizationType = @customizationType);",
                mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeID", SqlDbType.Int, employeeId));
                command.Parameters.Add(DalFactory.GetDbParameter("@customizationType", SqlDbType.Int, (int)customization.CustomizationType));
                command.Parameters.Add(DalFactory.GetDbParameter("@customizationID", SqlDbType.Int, customization.ID));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Location counterpart of ClearEmployeeDefault: deletes only rows for this location that
        /// point at this customization.
        /// </summary>
        public void ClearLocationDefault(WcfCustomization customization, int locationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand("DELETE FROM LocationDefaultCustomizations " +
                "WHERE LocationID = @locationID " +
                "AND CustomizationID = @customizationId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@customizationID", SqlDbType.Int, customization.ID));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Location counterpart of GetEmployeeDefaultIdForType. It returns null when no row matches
        /// and the first row's value otherwise.
        /// </summary>
        public int? GetLocationDefaultIdForType(int locationId, CustomizationTypes type)
        {
            using (DbCommand command = DalFactory.GetDbCommand("SELECT CustomizationId FROM LocationDefaultCustomizations " +
                "WHERE LocationID = @locationID " +
                "AND CustomizationType = @customizationType", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@customizationType", SqlDbType.Int, (int)type));

                using (DbDataReader dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return Convert.ToInt32(dr[0]);
                    }
                }
            }

            return default;
        }

        /// <summary>
        /// Same update-then-insert pattern as SetEmployeeDefault, keyed on location plus the
        /// customization's type.
        /// </summary>
        public void SetLocationDefault(WcfCustomization customization, int locationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"UPDATE LocationDefaultCustomizations
                SET CustomizationID = @customizationID
                WHERE LocationID = @locationID AND CustomizationType = @customizationType;

              INSERT INTO LocationDefaultCustomizations(LocationID, CustomizationType, CustomizationID)
                SELECT @locationID, @customizationType, @customizationID
                    WHERE NOT EXISTS (
                        SELECT 1 FROM LocationDefaultCustomizations
                        WHERE LocationID = @locationID AND CustomizationType = @customizationType);",
                mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@customizationType", SqlDbType.Int, (int)customization.CustomizationType));
                command.Parameters.Add(DalFactory.GetDbParameter("@customizationID", SqlDbType.Int, customization.ID));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Makes the given employees the exact set that uses this customization as their default
        /// for its type. A null or empty list means no employee should keep it, so every row
        /// pointing at it is deleted and the method returns early.
        /// </summary>
        public void UpdateEmployeeRelationships(WcfCustomization customization, List<int> employeeIdsForDefault)
        {
            if(employeeIdsForDefault == null || employeeIdsForDefault.Count == 0)
            {
                using (DbCommand command = DalFactory.GetDbCommand("DELETE FROM EmployeeDefaultCustomizations WHERE CustomizationID = @targetId", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, customization.ID));

                    command.ExecuteNonQuery();
                }

                return;
            }

            // This check comes after the empty-list branch, so clearing works on any engine, while
            // the temporary-table path below is allowed only on SQLite.
            if (DalFactory.SQLEngine != DalFactory.SQLEngineType.SQLite)
            {
                throw new NotSupportedException("SQLITE ONLY!!!");
            }

            // Create a temp table
            using (DataTable employeeIdsTable = new DataTable())
            {
                // Define the columns for this data table
                employeeIdsTable.Columns.Add("EmployeeId", typeof(int));

                // Add all the employee ids to the table
                for (int i = 0; i < employeeIdsForDefault.Count; i++)
                {
                    employeeIdsTable.Rows.Add(employeeIdsForDefault[i]);
                }

                // Create our temporary employee id table
                using (DbCommand tempTableCommand = DalFactory.GetDbCommand($@"{DalFactory.CREATE_TEMP_TABLE}TempEmployees
                    (
                        EmployeeId   int
                    );", mDbConnection))
                {
                    tempTableCommand.ExecuteNonQuery();
                }

                // Bulk insert for speed and better performance
                DalFactory.BulkInsert(mDbConnection, $"{DalFactory.TEMP_TABLE_PREFIX}TempEmployees", employeeIdsTable);

                // Apparently sqlite3 doesn't support upsert functionality in c#...
                // https://stackoverflow.com/questions/15277373/sqlite-upsert-update-or-insert/15277374#15277374
                using (DbCommand upsertCommand = DalFactory.GetDbCommand(@"UPDATE EmployeeDefaultCustomizations SET CustomizationID = @customizationId
                        WHERE CustomizationType = @customizationType
                            AND EmployeeId IN (SELECT EmployeeId FROM TempEmployees);

                    INSERT INTO EmployeeDefaultCustomizations (EmployeeId, CustomizationType, CustomizationID)
                    SELECT te.EmployeeId, @customizationType, @customizationId FROM TempEmployees te
                    WHERE NOT EXISTS (
                        SELECT 1 FROM EmployeeDefaultCustomizations edc
                        WHERE edc.EmployeeId = te.EmployeeId AND edc.CustomizationType = @customizationType);

                    DELETE FROM EmployeeDefaultCustomizations
                        WHERE CustomizationID = @customizationId
                            AND EmployeeId NOT IN (SELECT EmployeeId FROM TempEmployees);", mDbConnection))
                {
                    // Add our parameters
                    upsertCommand.Parameters.Add(DalFactory.GetDbParameter("@customizationId", SqlDbType.Int, customization.ID));
                    upsertCommand.Parameters.Add(DalFactory.GetDbParameter("@customizationType", SqlDbType.Int, (int)customization.CustomizationType));
                    upsertCommand.ExecuteNonQuery();
                }

                // Clean it up so we don't leave temp tables all over the place!
                using (DbCommand cleanupCommand = DalFactory.GetDbCommand($"DROP TABLE {DalFactory.TEMP_TABLE_PREFIX}TempEmployees;", mDbConnection))
                {
                    cleanupCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Location counterpart of UpdateEmployeeRelationships. A null or empty list clears every
        /// location default pointing at this customization. Otherwise a TempLocations table stages
        /// the IDs, and update, insert and delete make the listed locations exactly the ones
        /// defaulting to it for its type.
        /// </summary>
        public void UpdateLocationRelationships(WcfCustomization customization, List<int> locationIdsForDefault)
        {
            if (locationIdsForDefault == null || locationIdsForDefault.Count == 0)
            {
                // No locations have this customization as their default
                using (DbCommand command = DalFactory.GetDbCommand("DELETE FROM LocationDefaultCustomizations WHERE CustomizationID = @targetId", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, customization.ID));
                    command.ExecuteNonQuery();
                }
                return;
            }

            // This check comes after the clearing branch, so only the temporary-table path is
            // limited to SQLite.
            if (DalFactory.SQLEngine != DalFactory.SQLEngineType.SQLite)
            {
                throw new NotSupportedException("SQLITE ONLY!!!");
            }

            // Create a temp table
            using (DataTable locationIdsTable = new DataTable())
            {

                // Define the columns for this data table
                locationIdsTable.Columns.Add("LocationId", typeof(int));

                // Add all the location ids to the table
                for (int i = 0; i < locationIdsForDefault.Count; i++)
                {
                    locationIdsTable.Rows.Add(locationIdsForDefault[i]);
                }

                // Create our temporary location id table
                using (DbCommand tempTableCommand = DalFactory.GetDbCommand($@"{DalFactory.CREATE_TEMP_TABLE}TempLocations
                    (
                        LocationId   int
                    );", mDbConnection))
                {
                    tempTableCommand.ExecuteNonQuery();
                }

                // Bulk insert for speed and better performance
                DalFactory.BulkInsert(mDbConnection, $"{DalFactory.TEMP_TABLE_PREFIX}TempLocations", locationIdsTable);

                // Apparently sqlite3 doesn't support upsert functionality in c#...
                // https://stackoverflow.com/questions/15277373/sqlite-upsert-update-or-insert/15277374#15277374
                using (DbCommand upsertCommand = DalFactory.GetDbCommand(@"UPDATE LocationDefaultCustomizations SET CustomizationID = @customizationId
                        WHERE CustomizationType = @customizationType
                            AND LocationId IN (SELECT LocationId FROM TempLocations);

                    INSERT INTO LocationDefaultCustomizations (LocationId, CustomizationType, CustomizationID)
                    SELECT tl.LocationId, @customizationType, @customizationId FROM TempLocations tl
                    WHERE NOT EXISTS (
                        SELECT 1 FROM LocationDefaultCustomizations ldc
                        WHERE ldc.LocationId = tl.LocationId AND ldc.CustomizationType = @customizationType);

                    DELETE FROM LocationDefaultCustomizations
                        WHERE CustomizationID = @customizationId
                            AND LocationId NOT IN (SELECT LocationId FROM TempLocations);", mDbConnection))
                {
                    // Add our parameters
                    upsertCommand.Parameters.Add(DalFactory.GetDbParameter("@customizationId", SqlDbType.Int, customization.ID));
                    upsertCommand.Parameters.Add(DalFactory.GetDbParameter("@customizationType", SqlDbType.Int, (int)customization.CustomizationType));
                    upsertCommand.ExecuteNonQuery();
                }

                // Clean it up so we don't leave temp tables all over the place!
                using (DbCommand cleanupCommand = DalFactory.GetDbCommand($"DROP TABLE {DalFactory.TEMP_TABLE_PREFIX}TempLocations;", mDbConnection))
                {
                    cleanupCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds the four parameters shared by Add and Update. A null OwnerId becomes DBNull.Value
        /// so the column is stored as NULL. CustomizationType is passed as the enum value, and Name
        /// and SerializedData are passed unchanged.
        /// </summary>
        private void AddParameters(DbCommand command, WcfCustomization customization)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@customizationType", SqlDbType.Int, customization.CustomizationType));
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, customization.Name));
            command.Parameters.Add(DalFactory.GetDbParameter("@ownerId", SqlDbType.Int, customization.OwnerId ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@serializedData", SqlDbType.NVarChar, customization.SerializedData));
        }
    }
}
