/*
 * Reads and writes rows of the CustomText table, where each row holds a Localized flag and one
 * text per language column. Single inserts, updates and deletes run as parameterised commands on
 * the shared connection, and AddParams supplies the language values to both Add and Update. The
 * constructor flag decides whether IDs are supplied by the caller or generated by the database and
 * written back onto the object. The static helpers work as a pair: GetSelectAliases writes the
 * column list for a query that aliases the table as ct{num}, and ExtractFromDataReader reads those
 * aliased columns back using the same num.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class CustomTextDb : IDbUpdaterFull<WcfCustomText>, IDbUpdaterBulk<WcfCustomText>, IDbDelete<WcfCustomText>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseIdentityPK;

        public CustomTextDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        /// <summary>
        /// With caller-supplied IDs, an insert that raises SQLiteException is logged and replaced
        /// by an Update of the row with the same Id, so adding the same object twice overwrites the
        /// row. With identity keys the exception is rethrown and there is no fallback. Exceptions
        /// of other types are not caught.
        /// </summary>
        public void Add(WcfCustomText customText)
        {
            // Try and add it, if that doesn't work then update
            try
            {
                // The interpolated parts depend only on mUseIdentityPK. Without it, "ID, " and
                // "@id, " are added to the column and value lists. With it, DalFactory's output
                // clause and last-row select are added so that the command returns the new ID.
                using (DbCommand command = DalFactory.GetDbCommand($@"INSERT INTO CustomText
            (
                {(mUseIdentityPK ? string.Empty : "ID, ")}
                Localized,
                en,
                fr,
                de,
                it,
                pt,
                es,
                ja,
                ko,
                zh
            )
            {(mUseIdentityPK ? DalFactory.OutputInsertedValue("ID") : string.Empty)}
            VALUES
            (
                {(mUseIdentityPK ? string.Empty : "@id, ")}
                @localized,
                @en,
                @fr,
                @de,
                @it,
                @pt,
                @es,
                @ja,
                @ko,
                @zh
            );
            {(mUseIdentityPK ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty)}", mDbConnection))
                {
                    AddParams(command, customText);

                    if (!mUseIdentityPK)
                    {
                        // Add the extra parameter here since we added it to the insert
                        command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, customText.Id));

                        command.ExecuteNonQuery();
                    }
                    else
                    {
                        // ExecuteScalar returns the first column of the first row, which here is
                        // the generated ID. It is stored back on the passed object so the caller
                        // sees the new Id.
                        customText.Id = (int)command.ExecuteScalar();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                if (mUseIdentityPK) throw;

                // This is to be expected since we insert on launch
                Common.Log.Write(ex);
                Update(customText);
            }
        }

        /// <summary>
        /// Builds an in-memory DataTable that mirrors the CustomText columns and passes it to
        /// DalFactory.BulkInsert in one call. Every row carries the caller's Id, so this path
        /// ignores mUseIdentityPK and expects the IDs to be set already.
        /// </summary>
        public void Add(List<WcfCustomText> texts)
        {
            // Create a datatable with the same layout as the CustomText database table
            using (DataTable customTextTable = new DataTable())
            {
                // Define the columns for this data table
                customTextTable.Columns.Add("ID", typeof(int));
                customTextTable.Columns.Add("Localized", typeof(bool));
                customTextTable.Columns.Add("en", typeof(string));
                customTextTable.Columns.Add("fr", typeof(string));
                customTextTable.Columns.Add("de", typeof(string));
                customTextTable.Columns.Add("it", typeof(string));
                customTextTable.Columns.Add("pt", typeof(string));
                customTextTable.Columns.Add("es", typeof(string));
                customTextTable.Columns.Add("ja", typeof(string));
                customTextTable.Columns.Add("ko", typeof(string));
                customTextTable.Columns.Add("zh", typeof(string));

                // Add all the elements of the texts list to the table
                for (int i = 0; i < texts.Count; i++)
                {
                    // Rows.Add assigns values by position, so the argument order must match the
                    // Columns.Add calls above. Adding a column means changing both places.
                    customTextTable.Rows.Add(texts[i].Id, texts[i].Localized, texts[i].en, texts[i].fr, texts[i].de, texts[i].it,
                                            texts[i].pt, texts[i].es, texts[i].ja, texts[i].ko, texts[i].zh);
                }

                // Bulk insert for speed and better performance
                DalFactory.BulkInsert(mDbConnection, "CustomText", customTextTable);
            }
        }

        /// <summary>
        /// Adds the ten parameters shared by the insert and the update. A null language text
        /// becomes DBNull.Value so that it is stored as SQL NULL. The (object) cast gives both
        /// sides of ?? a common type.
        /// </summary>
        private void AddParams(DbCommand command, WcfCustomText customText)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@localized", SqlDbType.Bit, customText.Localized));
            command.Parameters.Add(DalFactory.GetDbParameter("@en", SqlDbType.NVarChar, customText.en ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@fr", SqlDbType.NVarChar, customText.fr ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@de", SqlDbType.NVarChar, customText.de ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@it", SqlDbType.NVarChar, customText.it ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@pt", SqlDbType.NVarChar, customText.pt ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@es", SqlDbType.NVarChar, customText.es ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@ja", SqlDbType.NVarChar, customText.ja ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@ko", SqlDbType.NVarChar, customText.ko ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@zh", SqlDbType.NVarChar, customText.zh ?? (object)DBNull.Value));
        }


        /// <summary>
        /// Overwrites every column of the row whose ID equals customText.Id. If no row has that ID,
        /// nothing changes and no error is raised, because the affected-row count is ignored.
        /// </summary>
        public void Update(WcfCustomText customText)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"UPDATE CustomText
            SET
                Localized = @localized,
                en = @en,
                fr = @fr,
                de = @de,
                it = @it,
                pt = @pt,
                es = @es,
                ja = @ja,
                ko = @ko,
                zh = @zh
            WHERE ID = @targetId", mDbConnection))
            {
                AddParams(command, customText);
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, customText.Id));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Matches on Id only; the other fields of the passed object are ignored.
        /// </summary>
        public void Delete(WcfCustomText customText)
        {
            using (DbCommand command = DalFactory.GetDbCommand("DELETE FROM CustomText WHERE ID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, customText.Id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// For example, num 3 gives "ct3", which serves both as the table alias and as the prefix
        /// of each column alias.
        /// </summary>
        public static string CreateAliasPrefix(uint num)
        {
            return $"ct{num}";
        }

        /// <summary>
        /// With num 3 this yields entries such as "ct3.ID AS ct3ID", so the calling query must
        /// alias CustomText as ct3. Using different numbers lets the table be joined more than once
        /// in one query without clashing column names.
        /// </summary>
        public static string GetSelectAliases(uint num)
        {
            return $@"
                {CreateAliasPrefix(num)}.ID AS {CreateAliasPrefix(num)}ID,
                {CreateAliasPrefix(num)}.Localized AS {CreateAliasPrefix(num)}Localized,
                {CreateAliasPrefix(num)}.en AS {CreateAliasPrefix(num)}en,
                {CreateAliasPrefix(num)}.fr AS {CreateAliasPrefix(num)}fr,
                {CreateAliasPrefix(num)}.de AS {CreateAliasPrefix(num)}de,
                {CreateAliasPrefix(num)}.it AS {CreateAliasPrefix(num)}it,
                {CreateAliasPrefix(num)}.pt AS {CreateAliasPrefix(num)}pt,
                {CreateAliasPrefix(num)}.es AS {CreateAliasPrefix(num)}es,
                {CreateAliasPrefix(num)}.ja AS {CreateAliasPrefix(num)}ja,
                {CreateAliasPrefix(num)}.ko AS {CreateAliasPrefix(num)}ko,
                {CreateAliasPrefix(num)}.zh AS {CreateAliasPrefix(num)}zh";
        }

        /// <summary>
        /// Uses the same num that was passed to GetSelectAliases. Convert.ToInt32 and
        /// Convert.ToBoolean throw on DBNull, so ID and Localized must be non-null in the row.
        /// Convert.ToString turns DBNull into an empty string, so a language that AddParams stored
        /// as NULL comes back as "" rather than null.
        /// </summary>
        public static WcfCustomText ExtractFromDataReader(uint num, DbDataReader dr)
        {
            string aliasPrefix = CreateAliasPrefix(num);

            WcfCustomText wcfCustomText = new WcfCustomText();
            wcfCustomText.Id = Convert.ToInt32(dr[$"{aliasPrefix}ID"]);
            wcfCustomText.Localized = Convert.ToBoolean(dr[$"{aliasPrefix}Localized"]);
            wcfCustomText.en = Convert.ToString(dr[$"{aliasPrefix}en"]);
            wcfCustomText.fr = Convert.ToString(dr[$"{aliasPrefix}fr"]);
            wcfCustomText.de = Convert.ToString(dr[$"{aliasPrefix}de"]);
            wcfCustomText.it = Convert.ToString(dr[$"{aliasPrefix}it"]);
            wcfCustomText.pt = Convert.ToString(dr[$"{aliasPrefix}pt"]);
            wcfCustomText.es = Convert.ToString(dr[$"{aliasPrefix}es"]);
            wcfCustomText.ja = Convert.ToString(dr[$"{aliasPrefix}ja"]);
            wcfCustomText.ko = Convert.ToString(dr[$"{aliasPrefix}ko"]);
            wcfCustomText.zh = Convert.ToString(dr[$"{aliasPrefix}zh"]);
            return wcfCustomText;
        }
    }
}
