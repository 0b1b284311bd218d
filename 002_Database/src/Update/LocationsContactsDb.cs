/*
 * Keeps the contact employee of each location in LocationsContacts and maps rows to WcfIdRelation,
 * with Id1 as LocationID and Id2 as EmployeeID. Single Add sets or clears a location's contact,
 * bulk Add loads rows as given, and the readers return one contact or all pairs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class LocationsContactsDb : IDbUpdater<WcfIdRelation>,
                                       IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public LocationsContactsDb(DbConnection dbConnection) => mDbConnection = dbConnection;

        public void Add(WcfIdRelation locationContact)
        {
            // An Id2 of -1 clears the contact by deleting every row for the location.
            if (locationContact.Id2 == -1)
            {
                using (var command = DalFactory.GetDbCommand("DELETE FROM LocationsContacts where LocationID = @targetId", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, locationContact.Id1));
                    command.ExecuteNonQuery();
                }
            }
            else
            {
                // Runs as one batch. If a row exists, the UPDATE changes it and NOT EXISTS blocks
                // the INSERT. Otherwise the UPDATE touches nothing and the INSERT adds the pair,
                // so each call leaves at most one row per location that this path created.
                using (var command = DalFactory.GetDbCommand(
                @"UPDATE LocationsContacts SET EmployeeId = @contactId WHERE LocationID = @targetId;
                INSERT INTO LocationsContacts (LocationID, EmployeeID)
                SELECT @targetId, @contactId
                WHERE NOT EXISTS(SELECT 1 FROM LocationsContacts WHERE LocationID = @targetId);", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, locationContact.Id1));
                    command.Parameters.Add(DalFactory.GetDbParameter("@contactId", SqlDbType.Int, locationContact.Id2));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Rows are copied straight into a table whose columns are named like LocationsContacts.
        /// There is no -1 handling and no check for existing rows here.
        /// </summary>
        public void Add(List<WcfIdRelation> contacts)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("LocationID", typeof(int));
                dataTable.Columns.Add("EmployeeID", typeof(int));

                for (int i = 0; i < contacts.Count; i++)
                    dataTable.Rows.Add(contacts[i].Id1, contacts[i].Id2);

                DalFactory.BulkInsert(mDbConnection, "LocationsContacts", dataTable);
            }
        }

        public int GetContactIdForLocationId(int locationId)
        {
            // COALESCE turns a missing row into -1, so a location without a contact yields -1. The
            // subquery must return at most one row, or SQL Server raises an error.
            using (var command = DalFactory.GetDbCommand("SELECT COALESCE((SELECT EmployeeId FROM LocationsContacts WHERE LocationId = @targetId), -1)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, locationId));
                var scalar = command.ExecuteScalar();
                return Convert.ToInt32(scalar);
            }
        }

        /// <summary>
        /// Columns are read by name, so the column order of SELECT * does not matter.
        /// </summary>
        public List<WcfIdRelation> GetListOfAll()
        {
            using (var command = DalFactory.GetDbCommand("SELECT * FROM LocationsContacts", mDbConnection))
            {
                var list = new List<WcfIdRelation>();

                using (var dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        list.Add(new WcfIdRelation
                        {
                            Id1 = Convert.ToInt32(dataReader["LocationID"]),
                            Id2 = Convert.ToInt32(dataReader["EmployeeID"]),
                        });
                    }
                }

                return list;
            }
        }
    }
}
