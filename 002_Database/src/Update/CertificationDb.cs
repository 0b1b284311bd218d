/*
 * Writes certifications, each of which owns one custom text record stored through CustomTextDb
 * alongside it. With identity keys, the single Add lets the database assign the certification ID
 * and writes it back to the object; otherwise the caller's ID is inserted. Add stores the custom
 * text before the certification, Delete removes it after, and AddParams supplies the shared column
 * values.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class CertificationDb : IDbUpdaterFull<WcfCertification>, IDbUpdaterBulk<WcfCertification>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// When true, the ID column is left out of the insert and the value is taken from the
        /// database.
        /// </summary>
        private readonly bool mUseIdentityPK;

        public CertificationDb(DbConnection dbConnection, bool useIdentityPK)
        {
            this.mDbConnection = dbConnection;
            this.mUseIdentityPK = useIdentityPK;
        }

		public void Add( WcfCertification certification )
		{
			// The custom text is stored first because the certification row carries its ID, which
			// AddParams reads below.
			CustomTextDb customTextUpdater = new CustomTextDb(mDbConnection, mUseIdentityPK);
			customTextUpdater.Add( certification.CustomText );

			using (DbCommand command = DalFactory.GetDbCommand(@"INSERT INTO Certifications
            (
                " + (mUseIdentityPK ? string.Empty : @"ID, ")
                + @"CustomTextID,
                PinRequired
            )
            " + (mUseIdentityPK ? DalFactory.OutputInsertedValue("ID") : string.Empty) + @"
            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : @"@id, ") + @"
                @CustomTextID,
                @PinRequired
            );
            " + (mUseIdentityPK ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
			{
				AddParams(command, certification);

				if (!mUseIdentityPK)
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, certification.Id));
					command.ExecuteNonQuery();
				}
				else
				{
					// ExecuteScalar returns the new ID from the output clause or the
					// last-inserted-row select, and it is written back onto the object.
					certification.Id = (int)command.ExecuteScalar();
				}
			}
		}

	    /// <summary>
	    /// Writes ids, custom text ids and pin flags in one bulk insert, always using the objects'
	    /// own ids. Each CustomText must already be set, because its Id is read, and the custom
	    /// texts themselves are not written here.
	    /// </summary>
	    public void Add(List<WcfCertification> certs)
	    {
		    using (var dataTable = new DataTable())
		    {
		        dataTable.Columns.Add("ID", typeof(int));
		        dataTable.Columns.Add("CustomTextID", typeof(int));
                dataTable.Columns.Add("PinRequired", typeof(bool));

                for (int i = 0; i < certs.Count; i++)
		        {
		            dataTable.Rows.Add(new object[] { certs[i].Id, certs[i].CustomText.Id, certs[i].PinRequired });
		        }

		        DalFactory.BulkInsert(mDbConnection, "Certifications", dataTable);
		    }
	    }

	    /// <summary>
	    /// Only PinRequired changes on the certification row; the custom text is then updated
	    /// through its own updater.
	    /// </summary>
	    public void Update( WcfCertification certification )
		{
			using (DbCommand command = DalFactory.GetDbCommand(@"UPDATE Certifications
                SET
                    PinRequired = @PinRequired
                WHERE ID = @targetId", this.mDbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, certification.Id));
				AddParams( command, certification );

				command.ExecuteNonQuery();
			}

			CustomTextDb customTextUpdater = new CustomTextDb(mDbConnection, mUseIdentityPK);
			customTextUpdater.Update( certification.CustomText );
		}

		public void Delete( WcfCertification certification )
		{
			// A caller may pass only an ID; the custom text is then loaded from the stored
			// certification so it can be removed too, and it stays null if no certification is
			// found.
			if (certification.CustomText == null)
			{
                certification.CustomText = new Getters.WcfCertificationGetter(mDbConnection, null, null).GetByPrimaryKey(certification.Id)?.CustomText;
			}
			
            // The certification row is deleted before the custom text it refers to, the reverse of
            // the order in Add.
            using ( DbCommand command = DalFactory.GetDbCommand("DELETE FROM Certifications WHERE ID = @targetId", this.mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, certification.Id));
                command.ExecuteNonQuery();
            }

		    if (certification.CustomText != null)
		    {
		        CustomTextDb customTextUpdater = new CustomTextDb(mDbConnection, mUseIdentityPK);
		        customTextUpdater.Delete(certification.CustomText);
		    }
		}

		private void AddParams( DbCommand command, WcfCertification certification )
		{
			command.Parameters.Add(DalFactory.GetDbParameter("@CustomTextID", SqlDbType.Int, certification.CustomText.Id));
			command.Parameters.Add(DalFactory.GetDbParameter("@PinRequired", SqlDbType.Bit, certification.PinRequired ));
		}
	}
}
