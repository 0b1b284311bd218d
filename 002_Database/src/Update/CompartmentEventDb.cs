/*
 * Stores compartment events, each holding a serialized payload string and looked up, updated and
 * deleted by its CompartmentID. The single add and update use parameterized commands and share
 * AddParameters to bind both columns. A list is written with one bulk insert instead.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class CompartmentEventDb : IDbUpdaterFull<WcfCompartmentEvent>
    {
        private readonly DbConnection mDbConnection;

        public CompartmentEventDb(DbConnection dbConnection)
        {
            this.mDbConnection = dbConnection;
        }

        /// <summary>
        /// Writes one row per item with the compartment ID and payload; an empty list gives an
        /// empty bulk insert.
        /// </summary>
        public void Add(List<WcfCompartmentEvent> items)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("CompartmentID", typeof(int));
                dataTable.Columns.Add("DataSerialized", typeof(string));

                for (int i = 0; i < items.Count; i++)
                {
                    dataTable.Rows.Add(new object[] { items[i].CompartmentID,
                        items[i].DataSerialized
                    });
                }

                DalFactory.BulkInsert(mDbConnection, "CompartmentEvents", dataTable);
            }
        }

        public void Add(WcfCompartmentEvent item)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"INSERT INTO CompartmentEvents
            (
                CompartmentID,
                DataSerialized
            )
            VALUES
            (
                @compartmentID,
                @dataSerialized
            )", mDbConnection))
            {
                AddParameters(command, item);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only the payload changes, because the compartment ID is the match key. Moving an event
        /// to another compartment therefore takes a delete and an add, as the remapper does.
        /// </summary>
        public void Update(WcfCompartmentEvent item)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"UPDATE CompartmentEvents
            SET
                DataSerialized = @dataSerialized
            WHERE CompartmentID = @compartmentID", mDbConnection))
            {
                AddParameters(command, item);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes by compartment ID and removes every event row stored for that compartment; an ID
        /// with no rows changes nothing.
        /// </summary>
        public void Delete(int compartmentID)
        {
            using (DbCommand command = DalFactory.GetDbCommand("DELETE FROM CompartmentEvents WHERE CompartmentID = @compartmentID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@compartmentID", SqlDbType.Int, compartmentID));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Shared by Add and Update, so both commands bind the same two values under the same
        /// parameter names.
        /// </summary>
        private void AddParameters(DbCommand command, WcfCompartmentEvent item)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@compartmentID", SqlDbType.Int, item.CompartmentID));
            command.Parameters.Add(DalFactory.GetDbParameter("@dataSerialized", SqlDbType.NVarChar, item.DataSerialized));
        }
    }
}
