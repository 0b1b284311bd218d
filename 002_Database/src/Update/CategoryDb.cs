/*
 * Writes WcfCategory items to the Categories table on a caller's connection. mUseIdentityPK
 * decides whether the database generates IDs or the items supply them. With generated IDs, the
 * single insert returns the new ID and writes it back to the item. Update and Delete both match on
 * ID.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class CategoryDb : IDbUpdaterFull<WcfCategory>, IDbUpdaterBulk<WcfCategory>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// When true, the insert leaves out ID and reads back the generated key with OUTPUT
        /// INSERTED.ID.
        /// </summary>
        private readonly bool mUseIdentityPK;

        public CategoryDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        public void Add(WcfCategory item)
        {
            using (var command = DalFactory.GetDbCommand(
            @"INSERT INTO Categories
            (
                " + (mUseIdentityPK ? string.Empty : "ID, ") + @"
                Name
            )
            " + (mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty) +
            @"
            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : "@id, ") +
            @"
                @name
            )", mDbConnection))
            {
                AddParameters(command, item);
                if (mUseIdentityPK)
                {
                    // Writes the generated key back to the caller's item. Example: inserting with
                    // Id 0 gives the item the new identity value, such as 17.
                    item.Id = (int) command.ExecuteScalar();
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Always includes the ID column from each item, whatever mUseIdentityPK is set to.
        /// </summary>
        public void Add(List<WcfCategory> items)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("ID", typeof (int));
                dataTable.Columns.Add("Name", typeof (string));
                for (int i = 0; i < items.Count; ++i)
                {
                    dataTable.Rows.Add(items[i].Id, items[i].Name);
                }

                DalFactory.BulkInsert(mDbConnection, "Categories", dataTable);
            }
        }

        /// <summary>
        /// An ID with no matching row changes nothing and raises no error.
        /// </summary>
        public void Update(WcfCategory item)
        {
            using (var command = DalFactory.GetDbCommand(
            @"UPDATE Categories
            SET
                Name = @name
            WHERE Categories.ID = @id", mDbConnection))
            {
                AddParameters(command, item);
                command.ExecuteNonQuery();
            }
        }

        public void Delete(WcfCategory item)
        {
            using (var cmd = DalFactory.GetDbCommand("DELETE FROM Categories WHERE ID = @id", mDbConnection))
            {
                // Adds both @id and @name; only @id appears in this statement.
                AddParameters(cmd, item);
                cmd.ExecuteNonQuery();
            }
        }

        private void AddParameters(DbCommand command, WcfCategory item)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, item.Id));
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, item.Name));
        }
    }
}
