/*
 * Inserts, updates and deletes compartment rows, each tied to a location and optionally holding
 * one tool. Depending on the service-database flag, the single Add either lets the database assign
 * the ID and writes it back to the item, or inserts the item's own ID. Single changes use
 * parameterized commands that share AddParams, and lists go through one bulk insert. Deletes work
 * by compartment ID or by location; to detach a tool, the ToolID is cleared on whichever
 * compartments hold it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    /// <summary>
    /// Can be used to update the COMPARTMENTS database.
    /// </summary>
    public class CompartmentDb : IDbUpdaterFull<WcfCompartment>, IDbUpdaterBulk<WcfCompartment>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Set from isServiceDb: a service database assigns compartment IDs itself, while other
        /// databases receive them from the caller.
        /// </summary>
        private readonly bool mUseIdentityPk;
        private readonly bool mIsDeviceDb;

        public CompartmentDb(DbConnection dbConnection, bool isServiceDb, bool isDeviceDb)
        {
            this.mDbConnection = dbConnection;
            this.mUseIdentityPk = isServiceDb;
            this.mIsDeviceDb = isDeviceDb;
        }

        /// <summary>
        /// In identity mode the ID column is left out of the insert and the new ID comes back from
        /// ExecuteScalar into item.ID; otherwise item.ID is inserted as it is.
        /// </summary>
        public void Add( WcfCompartment item )
		{
            using (DbCommand command = DalFactory.GetDbCommand(@"INSERT INTO Compartments
            (
                " + (mUseIdentityPk ? string.Empty : @"ID, ")
                + @"LocationID,
                CompartmentNumber,
                Type,
                ToolID
            )
            " + (mUseIdentityPk ? DalFactory.OutputInsertedValue("ID") : string.Empty) + @"
            VALUES
            (
               " + (mUseIdentityPk ? string.Empty : @"@id, ")
                + @"@locationID,
                @compartmentNumber,
                @type,
                @toolID
            );
            " + (mUseIdentityPk ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
			{
				AddParams( command, item );
                if (!mUseIdentityPk)
                {
                    command.ExecuteNonQuery();
                }
                else
                {
                    item.ID = (int) command.ExecuteScalar();
                }
			}
        }

        /// <summary>
        /// Every column, ID included, is copied from the items, so this path keeps the caller's IDs
        /// even on a service database.
        /// </summary>
        public void Add(List<WcfCompartment> items)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("ID", typeof(int));
                dataTable.Columns.Add("LocationID", typeof(int));
                dataTable.Columns.Add("CompartmentNumber", typeof(int));
                dataTable.Columns.Add("Type", typeof(int));
                dataTable.Columns.Add("ToolID", typeof(int));

                for (int i = 0; i < items.Count; i++)
                {
                    dataTable.Rows.Add(new object[] { items[i].ID,
                        items[i].LocationID,
                        items[i].CompartmentNumber,
                        items[i].Type,
                        items[i].ToolID,
                    });
                }

                DalFactory.BulkInsert(mDbConnection, "Compartments", dataTable);
            }
        }

        /// <summary>
        /// Location, type and tool can change here, while CompartmentNumber and ID stay as stored;
        /// an ID with no matching row changes nothing.
        /// </summary>
        public void Update(WcfCompartment item)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"UPDATE Compartments
            SET
                LocationID = @locationID,
                Type = @type,
                ToolID = @toolID
            WHERE Compartments.ID = @targetId", mDbConnection))
			{
				AddParams( command, item );
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, item.ID));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Binds every column value, so one helper serves the insert in both key modes and the
        /// update. A null ToolID is sent as DBNull, which stores an empty tool slot.
        /// </summary>
        private void AddParams(DbCommand command, WcfCompartment item)
        {
			command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, item.ID ));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, item.LocationID));
            command.Parameters.Add(DalFactory.GetDbParameter("@compartmentNumber", SqlDbType.Int, item.CompartmentNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@type", SqlDbType.Int, item.Type));
            command.Parameters.Add(DalFactory.GetDbParameter("@toolID", SqlDbType.Int, item.ToolID ?? (object)DBNull.Value ));
        }

        public void Delete(int id)
        {
            using (DbCommand command = DalFactory.GetDbCommand("DELETE FROM Compartments WHERE ID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every compartment of the location in one statement; a location without
        /// compartments is left unchanged.
        /// </summary>
        public void DeleteAllForLocation(int locationID)
        {
            using (DbCommand command = DalFactory.GetDbCommand("DELETE FROM Compartments WHERE LocationID = @locationID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, locationID));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Since tools are manually sent to a device to be assigned to a compartment,
        /// this method is used to make sure there is not more than one compartment assigned to each tool.
        /// </summary>
        public void RemoveToolFromCompartment(int toolId)
        {
            // Affects every row with that ToolID, whether zero, one or several, by setting the
            // tool slot back to NULL.
            using (DbCommand command = DalFactory.GetDbCommand($"UPDATE Compartments SET ToolID = NULL WHERE ToolID = @targetToolId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetToolId", SqlDbType.Int, toolId));
                command.ExecuteNonQuery();
            }
        }
    }
}
