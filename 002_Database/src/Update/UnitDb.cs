/*
 * Writes Units rows, each tied to a CustomText row that is added, updated or deleted alongside it
 * through CustomTextDb. mUseIdentityPK decides whether the database assigns the unit ID, which is
 * then read back, or the caller's Id is inserted. The bulk path always inserts the caller's Id and
 * writes no custom text.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database.Getters;

namespace Database.Update
{
    // ===============================================================================================================
    public class UnitDb : IDbUpdaterFull<WcfUnit>, IDbUpdater<WcfUnit>, IDbUpdaterBulk<WcfUnit>, IDbDelete<WcfUnit>
    {
        // private constructor attributes
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// When true, the database assigns the ID and OUTPUT INSERTED.ID returns it. When false,
        /// unit.Id is written explicitly. The same value is passed on to CustomTextDb.
        /// </summary>
        private readonly bool mUseIdentityPK;

        // ===============================================================================================================
        public UnitDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        // ===============================================================================================================
        public void Add(WcfUnit unit)
        {
            // make the custom text
            var ctXmlTransactor = new CustomTextDb(mDbConnection, mUseIdentityPK);
            // The custom text is written first because its Id is bound as CustomTextID below.
            ctXmlTransactor.Add(unit.CustomText);

            // add the unit
            using var cmd = DalFactory.GetDbCommand(
                $@"INSERT INTO Units
            (
                {(mUseIdentityPK ? string.Empty : "ID, ")}
                CustomTextID,
                AllowDecimals
            )

            {(mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty)}

            VALUES
            (
                {(mUseIdentityPK ? string.Empty : "@id, ")}
                @CustomTextID,
                @AllowDecimals
            );", mDbConnection);
            cmd.Parameters.Add(DalFactory.GetDbParameter("@CustomTextID", SqlDbType.Int, unit.CustomText.Id));
            cmd.Parameters.Add(DalFactory.GetDbParameter("@AllowDecimals", SqlDbType.Bit, unit.AllowDecimals));

            // Without identity, the given Id is inserted and nothing is read back.
            if (!mUseIdentityPK)
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, unit.Id));
                cmd.ExecuteNonQuery();
                return;
            }

            // With identity, the OUTPUT clause makes the new ID the scalar result, and it is
            // stored on the unit.
            unit.Id = (int)cmd.ExecuteScalar();
        }

        // ===============================================================================================================
        public void Add(List<WcfUnit> units)
        {
            using var unitsTable = new DataTable();
            unitsTable.Columns.Add("ID", typeof(int));
            unitsTable.Columns.Add("CustomTextID", typeof(int));
            unitsTable.Columns.Add("AllowDecimals", typeof(bool));

            // Takes Id and CustomText.Id as they stand, so every unit needs a non-null CustomText
            // whose row is written elsewhere.
            for (var i = 0; i < units.Count; i++)
                unitsTable.Rows.Add(units[i].Id, units[i].CustomText.Id, units[i].AllowDecimals);

            DalFactory.BulkInsert(mDbConnection, "Units", unitsTable);
        }

        // ===============================================================================================================
        public void Update(WcfUnit unit)
        {
            // Only AllowDecimals changes here and CustomTextID stays the same. The text itself is
            // updated afterwards through that same custom text Id.
            using (var cmd = DalFactory.GetDbCommand(
                @"UPDATE Units
            SET
                AllowDecimals = @AllowDecimals
            WHERE ID = @targetId", mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, unit.Id));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@AllowDecimals", SqlDbType.Bit, unit.AllowDecimals));
                cmd.ExecuteNonQuery();
            }

            // update the unit's custom text
            var ctXmlTransactor = new CustomTextDb(mDbConnection, mUseIdentityPK);
            ctXmlTransactor.Update(unit.CustomText);
        }

        // ===============================================================================================================
        public void Delete(WcfUnit unit)
        {
            // When the caller gives no custom text, it is looked up from the stored unit before
            // the delete, because afterwards the unit can no longer be found. An unknown Id leaves
            // it null.
            unit.CustomText ??= new WcfUnitGetter(mDbConnection, null, null).GetByPrimaryKey(unit.Id)?.CustomText;

            using (var cmd = DalFactory.GetDbCommand("DELETE FROM Units WHERE ID = @targetId", mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, unit.Id));
                cmd.ExecuteNonQuery();
            }

            // Custom text is removed only when it was given or found above.
            if (unit.CustomText is not null)
                new CustomTextDb(mDbConnection, mUseIdentityPK).Delete(unit.CustomText);
        }
    }
}
