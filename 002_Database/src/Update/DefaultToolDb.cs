/*
 * Writes rows of the DefaultTools table through a connection that the caller supplies and opens.
 * The list overload copies tools into a DataTable and hands it to DalFactory.BulkInsert, while the
 * single Add either sends the caller's ID or lets the database generate it, depending on the
 * constructor flag. Add and Update share AddParameters for the four non-key columns, and each adds
 * its own key parameter because the names differ (@id versus @targetId). Every command is created
 * and disposed within one call, but the connection is never opened or closed here.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class DefaultToolDb : IDbUpdaterFull<WcfDefaultTool>, IDbUpdaterBulk<WcfDefaultTool>, IDbDeleteById
    {
        /// <summary>
        /// Owned by the caller; commands are built on it as-is, so it must already be open before
        /// any method runs.
        /// </summary>
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// True means the database assigns ID and Add(WcfDefaultTool) writes it back into the
        /// object; false means the caller's Id is inserted unchanged.
        /// </summary>
        private bool mUseIdentityPK;

        public DefaultToolDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        /// <summary>
        /// Rows are added positionally, so each object array must follow the column order above.
        /// Ids are always copied from the tools whatever mUseIdentityPK says. An empty list still
        /// produces an empty table, which is passed on to BulkInsert.
        /// </summary>
        public void Add(List<WcfDefaultTool> tools)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("ID", typeof(int));
                dataTable.Columns.Add("PartNumber", typeof(string));
                dataTable.Columns.Add("Description", typeof(string));
                dataTable.Columns.Add("MasterIdDefault", typeof(int));
                dataTable.Columns.Add("IssueBehavior", typeof(int));

                for (int i = 0; i < tools.Count; i++)
                {
                    dataTable.Rows.Add(new object[] { tools[i].Id,
                                                     tools[i].PartNumber,
                                                     tools[i].Description,
                                                     tools[i].MasterIdDefault,
                                                     tools[i].IssueBehavior});
                }

                DalFactory.BulkInsert(mDbConnection, "DefaultTools", dataTable);
            }
        }

        public void Add(WcfDefaultTool defaultTool)
        {
            // Even the offline version of the database can use the output clause to return the ID. The
            // GarlaNo offline replica is able to return the ID with this same command. The issue is that
            // the offline replica does not update the original @@identity PK value; hence, it cannot be
            // used to create a sequence of PKs

            var sql = $@"INSERT INTO DefaultTools
            (
                {(mUseIdentityPK ? string.Empty : "ID, ")}
                PartNumber,
                Description,
                MasterIdDefault,
                IssueBehavior
            )
            {(mUseIdentityPK ? DalFactory.OutputInsertedValue("ID") : string.Empty)}
            VALUES
            (
                {(mUseIdentityPK ? string.Empty : "@id, ")}
                @PartNumber,
                @Description,
                @MasterIdDefault,
                @IssueBehavior
            )
            {(mUseIdentityPK ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty)}";

            using (var insertCommand = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                AddParameters(insertCommand, defaultTool);

                if (!mUseIdentityPK)
                {
                    insertCommand.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, defaultTool.Id));
                    insertCommand.ExecuteNonQuery();
                }
                else
                {
                    // The unboxing cast expects the first column of the first returned row to be a
                    // boxed int. The generated key replaces whatever Id the caller passed in.
                    defaultTool.Id = (int)insertCommand.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Overwrites all four non-key columns of the row whose ID matches. The ID itself cannot
        /// change here. An unknown ID affects zero rows, and because the affected count is ignored,
        /// no error is raised.
        /// </summary>
        public void Update(WcfDefaultTool defaultTool)
        {
            var sql = @"UPDATE DefaultTools
            SET
                PartNumber = @PartNumber,
                Description = @Description,
                MasterIdDefault = @MasterIdDefault,
                IssueBehavior = @IssueBehavior
            WHERE ID = @targetId";

            using (var updateCommand = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                AddParameters(updateCommand, defaultTool);

                updateCommand.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, defaultTool.Id));
                updateCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A missing ID deletes nothing and raises no error, since the returned row count is
        /// discarded.
        /// </summary>
        public void Delete(int ID)
        {
            var sql = "DELETE FROM DefaultTools WHERE ID = @targetId";

            using (var deleteCommand = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                deleteCommand.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, ID));
                deleteCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The parameter names must match the placeholders in both the INSERT and UPDATE texts. The
        /// key parameter is deliberately left to each caller.
        /// </summary>
        private void AddParameters(DbCommand command, WcfDefaultTool defaultTool)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@PartNumber", SqlDbType.NVarChar, defaultTool.PartNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@Description", SqlDbType.NVarChar, defaultTool.Description));
            command.Parameters.Add(DalFactory.GetDbParameter("@MasterIdDefault", SqlDbType.Int, defaultTool.MasterIdDefault));
            command.Parameters.Add(DalFactory.GetDbParameter("@IssueBehavior", SqlDbType.Int, defaultTool.IssueBehavior));
        }
    }
}
