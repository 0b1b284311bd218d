/*
 * Stores audit types in the AuditTypes table, each tied to one custom text row that CustomTextDb
 * handles on the same connection. The useIdentityPK flag decides who assigns ids: when it is set,
 * the database generates the ID and Add writes it back onto the object; when it is clear, the
 * caller's Id is inserted as given. Single inserts and updates bind their data columns through
 * AddParams, while the bulk Add writes every column, ID included, through DalFactory.BulkInsert.
 * Delete removes the audit type row before its custom text, and the two Get methods delegate to
 * the link-table classes.
 */
using System;
using Database.Getters;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class AuditTypeDb : IDbUpdaterFull<WcfAuditType>, IDbUpdaterBulk<WcfAuditType>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// True when the AuditTypes ID column is an identity generated by the database.
        /// </summary>
        private readonly bool mUseIdentityPK;

        public AuditTypeDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        public void Add(WcfAuditType auditType)
        {
            // The custom text is added first, and the INSERT below then reads its Id for the
            // CustomTextId column, so CustomText must not be null.
            var customTextDb = new CustomTextDb(mDbConnection, mUseIdentityPK);

            customTextDb.Add(auditType.CustomText);

            // The SQL text depends on the flag. With identity keys the ID column and @id are left
            // out, and OUTPUT INSERTED.ID makes the statement return the new key; otherwise ID is
            // listed and bound from auditType.Id.
            using (var dbCommand = DalFactory.GetDbCommand(@"INSERT INTO AuditTypes
            (
                " + (mUseIdentityPK ? string.Empty : "ID, ") + @"
                CustomTextId,
                Name,
                ConfirmationType,
                ToolType,
                DualUser,
                AssumeConfirm,
                OptionsSerialized
            )
            " + (mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty) + @"
            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : "@id, ") + @"
                @customTextId,
                @name,
                @confirmationType,
                @toolType,
                @dualUser,
                @assumeConfirm,
                @optionsSerialized
            )", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@customTextId", SqlDbType.Int, auditType.CustomText.Id));
                AddParams(dbCommand, auditType);

                if (!mUseIdentityPK)
                {
                    dbCommand.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, auditType.Id));
                    dbCommand.ExecuteNonQuery();
                }
                else
                {
                    // ExecuteScalar returns the first column of the first row, here the OUTPUT
                    // value, and it is written back so the caller sees the generated id.
                    auditType.Id = (int)dbCommand.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Always includes the ID column taken from each object, whatever mUseIdentityPK is set to.
        /// Each item's CustomText must be set because its Id is read, and enum fields are stored as
        /// their int values.
        /// </summary>
        public void Add(List<WcfAuditType> auditTypes)
        {
            using (var auditTypesTable = new DataTable())
            {
                auditTypesTable.Columns.Add("ID", typeof(int));
                auditTypesTable.Columns.Add("Name", typeof(string));
                auditTypesTable.Columns.Add("CustomTextID", typeof(int));
                auditTypesTable.Columns.Add("ConfirmationType", typeof(int));
                auditTypesTable.Columns.Add("ToolType", typeof(int));
                auditTypesTable.Columns.Add("DualUser", typeof(bool));
                auditTypesTable.Columns.Add("AssumeConfirm", typeof(bool));
                auditTypesTable.Columns.Add("OptionsSerialized", typeof(string));

                for (int i = 0; i < auditTypes.Count; i++)
                {
                    auditTypesTable.Rows.Add(auditTypes[i].Id, auditTypes[i].Name, auditTypes[i].CustomText.Id, (int)auditTypes[i].ConfirmationType, (int)auditTypes[i].ToolType, auditTypes[i].DualUser, auditTypes[i].AssumeConfirm, auditTypes[i].OptionsSerialized);
                }
                DalFactory.BulkInsert(mDbConnection, "AuditTypes", auditTypesTable);
            }
        }

        private void AddParams(DbCommand command, WcfAuditType auditType)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, auditType.Name));
            command.Parameters.Add(DalFactory.GetDbParameter("@confirmationType", SqlDbType.Int, auditType.ConfirmationType));
            command.Parameters.Add(DalFactory.GetDbParameter("@toolType", SqlDbType.Int, auditType.ToolType));
            command.Parameters.Add(DalFactory.GetDbParameter("@dualUser", SqlDbType.Bit, auditType.DualUser));
            command.Parameters.Add(DalFactory.GetDbParameter("@assumeConfirm", SqlDbType.Bit, auditType.AssumeConfirm));
            // Empty or whitespace-only OptionsSerialized, for example "  ", is stored as NULL
            // rather than as text.
            command.Parameters.Add(DalFactory.GetDbParameter("@optionsSerialized", SqlDbType.NVarChar, string.IsNullOrWhiteSpace(auditType.OptionsSerialized) ? (object)DBNull.Value : auditType.OptionsSerialized));
        }

        /// <summary>
        /// Updates the audit type row by ID and then its custom text. CustomTextId is not changed,
        /// so the existing link is kept, and a missing row is not reported.
        /// </summary>
        public void Update(WcfAuditType auditType)
        {
            using (var dbCommand = DalFactory.GetDbCommand(@"UPDATE AuditTypes
            SET
                Name = @name,
                ConfirmationType = @confirmationType,
                ToolType = @toolType,
                DualUser = @dualUser,
                AssumeConfirm = @assumeConfirm,
                OptionsSerialized = @optionsSerialized
            WHERE ID = @targetId", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, auditType.Id));
                AddParams(dbCommand, auditType);

                dbCommand.ExecuteNonQuery();
            }
            var customTextDb = new CustomTextDb(mDbConnection, mUseIdentityPK);
            customTextDb.Update(auditType.CustomText);
        }

        public void Delete(WcfAuditType auditType)
        {
            // When the caller did not supply the custom text, it is fetched by primary key now,
            // while the audit type row still exists to be looked up; if no row is found it stays
            // null.
            if (auditType.CustomText == null)
            {
                auditType.CustomText = (new WcfAuditTypeGetter(mDbConnection)).GetByPrimaryKey(auditType.Id)?.CustomText;
            }

            using (var dbCommand = DalFactory.GetDbCommand(@"DELETE FROM AuditTypes WHERE ID = @targetId", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, auditType.Id));
                dbCommand.ExecuteNonQuery();
            }

            // The custom text is deleted after the audit type row that refers to it; when none was
            // found, only the audit type row is deleted.
            if (auditType.CustomText != null)
            {
                (new CustomTextDb(mDbConnection, mUseIdentityPK)).Delete(auditType.CustomText);
            }
        }

        /// <summary>
        /// Renames any other audit type holding this name to a placeholder ending with its own id,
        /// freeing the name for the given id; with a null name no row matches.
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId( int id, string name)
        {
            using (var dbCommand = DalFactory.GetDbCommand("UPDATE AuditTypes SET Name = ('AUDITTYPES_TEMP_PLACEHOLDER_4291_' + CAST(ID AS nvarchar)) WHERE Name = @name AND ID <> @id", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? (object)DBNull.Value));
                dbCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delegates to AuditTypesStatusTypesDb on the same connection.
        /// </summary>
        public List<int> GetStatusTypeIdsForAuditTypeId( int id)
        {
            return (new AuditTypesStatusTypesDb(mDbConnection)).GetStatusTypesForAuditType(id);
        }

        public List<int> GetMaintenanceTypeIdsForAuditTypeId( int id)
        {
            return (new AuditTypesMaintenanceTypesDb(mDbConnection)).GetMaintenanceTypesForAuditType(id);
        }
    }
}
