/*
 * Writes maintenance types, where each MaintenanceTypes row points at one custom-text row through
 * CustomTextID. Single add and delete handle that custom text along with the row through
 * CustomTextDb. The bulk add writes only MaintenanceTypes rows from ids already set on the
 * objects. Update changes only the custom text and leaves the MaintenanceTypes row as it is.
 */
using Database.Getters;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class MaintenanceTypeDb : IDbUpdaterFull<WcfMaintenanceType>, IDbUpdaterBulk<WcfMaintenanceType>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// True lets the database assign IDs and read them back; false inserts the caller's Id. The
        /// flag is also passed on to CustomTextDb.
        /// </summary>
        private readonly bool mUseIdentityPK;

        public MaintenanceTypeDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        public void Add(WcfMaintenanceType maintenanceType)
        {
            // The custom text is written first because the insert below reads CustomText.Id as its
            // foreign value.
            CustomTextDb customTextdb = new CustomTextDb(mDbConnection, mUseIdentityPK);
            customTextdb.Add(maintenanceType.CustomText);

            // With identity keys this becomes INSERT INTO MaintenanceTypes (CustomTextID) OUTPUT
            // INSERTED.ID VALUES (@CustomTextID); otherwise ID and @id are included and nothing is
            // output.
            string sql = 
                $@"INSERT INTO MaintenanceTypes
            (
                {(mUseIdentityPK ? string.Empty : "ID, ")}
                CustomTextID
            )
            {(mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty)}
            VALUES
            (
                {(mUseIdentityPK ? string.Empty : "@id, ")}
                @CustomTextID
            )";

            using (DbCommand command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@CustomTextID", SqlDbType.Int, maintenanceType.CustomText.Id));

                if (!mUseIdentityPK)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, maintenanceType.Id));
                    command.ExecuteNonQuery();
                }
                else
                {
                    maintenanceType.Id = (int)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Every item needs a non-null CustomText, and Id fills the ID column whatever
        /// mUseIdentityPK is.
        /// </summary>
        public void Add(List<WcfMaintenanceType> types)
        {
            using (DataTable maint = new DataTable())
            {
                maint.Columns.Add("ID", typeof(int));
                maint.Columns.Add("CustomTextID", typeof(int));

                for (int i = 0; i < types.Count; i++)
                {
                    maint.Rows.Add(types[i].Id, types[i].CustomText.Id);
                }

                DalFactory.BulkInsert(mDbConnection, "MaintenanceTypes", maint);
            }
        }

        public void Update(WcfMaintenanceType maintenanceType)
        {
            CustomTextDb customTextdb = new CustomTextDb(mDbConnection, mUseIdentityPK);
            customTextdb.Update(maintenanceType.CustomText);
        }

        public void Delete(WcfMaintenanceType maintenanceType)
        {
            // A caller may pass only an Id, so the text is loaded from the stored row; it stays
            // null if no row has that Id.
            if (maintenanceType.CustomText == null)
            {
                maintenanceType.CustomText = new WcfMaintenanceTypeGetter(mDbConnection, null, null).GetByPrimaryKey(maintenanceType.Id)?.CustomText;
            }

            // The row is removed before its custom text, so it no longer refers to that text when
            // the text is deleted.
            using (DbCommand command = DalFactory.GetDbCommand(@"DELETE FROM MaintenanceTypes WHERE ID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, maintenanceType.Id));
                command.ExecuteNonQuery();
            }

            if (maintenanceType.CustomText != null)
            {
                CustomTextDb customTextdb = new CustomTextDb(mDbConnection, mUseIdentityPK);
                customTextdb.Delete(maintenanceType.CustomText);
            }
        }
    }
}
