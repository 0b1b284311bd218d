/*
 * Writes user-defined field rows to the UserDefinedFields table and keeps each field's NameText
 * custom text in step through a CustomTextDb on the same connection. A single insert adds the text
 * first so its Id can fill NameTextID. It then either sends the caller's ID or lets the database
 * assign one, depending on useIdentityPK. A bulk insert copies fields into a DataTable whose
 * NameText entries must already carry ids. Updates change only the text, and deletes remove the
 * field row before its text, loading the text first when the caller left it out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class UserDefinedFieldDb : IDbUpdaterFull<WcfUserDefinedField>, IDbUpdaterBulk<WcfUserDefinedField>, IDbDelete<WcfUserDefinedField>
    {
        private readonly DbConnection mDbConnection;
        private readonly CustomTextDb mCustomTextDb;
        /// <summary>
        /// When true the database generates IDs and Add reads them back; when false the caller's ID
        /// is written as given.
        /// </summary>
        private readonly bool mUseIdentityPK;

        public UserDefinedFieldDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
            mCustomTextDb = new CustomTextDb(dbConnection, useIdentityPK);
        }

        public void Add(WcfUserDefinedField item)
        {
            // The text must be stored first, because the insert below reads NameText.Id for its
            // NameTextID parameter.
            mCustomTextDb.Add(item.NameText);

            using (DbCommand insertCommand = DalFactory.GetDbCommand(@"INSERT INTO UserDefinedFields
            (
                " + (mUseIdentityPK ? string.Empty : "ID, ") + @"                
                TargetTable,
                DataType,
                NameTextID
            )
            " + (mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty) + @"
            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : "@ID, ") + @"
                @TargetTable,
                @DataType, 
                @NameTextID
            )
            ", mDbConnection))
            {
                AddParameters(insertCommand, item);

                if(!mUseIdentityPK)
                {
                    insertCommand.Parameters.Add(DalFactory.GetDbParameter("@ID", SqlDbType.Int, item.ID));
                    insertCommand.ExecuteNonQuery();
                }
                else
                {
                    // OUTPUT INSERTED.ID makes the insert return the new key as its single value,
                    // which is written back onto the item so the caller sees it.
                    item.ID = (int)insertCommand.ExecuteScalar();
                }

            }
        }

        public void Add(List<WcfUserDefinedField> items)
        {
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("ID", typeof(Int32));
                dt.Columns.Add("TargetTable", typeof(Int32));
                dt.Columns.Add("DataType", typeof(Int32));
                dt.Columns.Add("NameTextID", typeof(Int32));

                // Only the field rows are written here; the NameText records are not added, so
                // each NameText.Id must already be set.
                for (int i = 0; i < items.Count; i++)
                {
                    dt.Rows.Add(
                        items[i].ID,
                        items[i].TargetTable,
                        items[i].DataType,
                        items[i].NameText.Id
                        );
                }

                DalFactory.BulkInsert(mDbConnection, "UserDefinedFields", dt);
            }
        }

        public void Update(WcfUserDefinedField item)
        {
            // Only the name text changes here; TargetTable and DataType keep their stored values.
            mCustomTextDb.Update(item.NameText);
        }

        private void AddParameters(DbCommand command, WcfUserDefinedField item)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@TargetTable", SqlDbType.Int, item.TargetTable));
            command.Parameters.Add(DalFactory.GetDbParameter("@DataType", SqlDbType.Int, item.DataType));
            command.Parameters.Add(DalFactory.GetDbParameter("@NameTextID", SqlDbType.Int, item.NameText.Id));
        }

        public void Delete(WcfUserDefinedField item)
        {
            if (item.NameText == null)
            {
                // A caller may pass just an ID, so the stored field is loaded to find its text. If
                // no row exists, NameText stays null and only the field delete runs.
                WcfUserDefinedField userDefinedField = new Getters.WcfUserDefinedFieldGetter(mDbConnection).GetByPrimaryKey(item.ID);
                item.NameText = userDefinedField?.NameText;
            }

            using (DbCommand deleteCommand = DalFactory.GetDbCommand("DELETE FROM UserDefinedFields WHERE ID = @targetId", mDbConnection))
            {
                deleteCommand.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, item.ID));
                deleteCommand.ExecuteNonQuery();
            }

            if (item.NameText != null)
            {
                mCustomTextDb.Delete(item.NameText);
            }
        }
    }
}
