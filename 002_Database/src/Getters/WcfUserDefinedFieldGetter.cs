/*
 * Reads UserDefinedFields rows with their name text, joined through a WcfCustomTextGetter on
 * NameTextID. It can also list the fields defined for one target table. Each such listing writes a
 * log line with a running count.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static Database.DalFactory;
using static System.String;

namespace Database.Getters
{
    public class WcfUserDefinedFieldGetter : AbstractGetter<WcfUserDefinedField>
    {
        private       WcfCustomTextGetter mWcfCustomTextGetter;
        /// <summary>
        /// Static, so the count runs across all instances; each FilterByTargetTable call raises it
        /// by one.
        /// </summary>
        private static int                mDebugCount;

        #region Overrides


        public override string Table { get; } = "UserDefinedFields";
        protected override string LocalAlias { get; } = "udf";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "TargetTable",
            "DataType"
        };

        #endregion

        #region Constructors

        public WcfUserDefinedFieldGetter(DbConnection dbConnection,
                                         string inheritedAlias = null,
                                         string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        #endregion

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, "ID = " + Alias + ".NameTextID");

            return new List<IQueryBuilder> {mWcfCustomTextGetter};
        }

        public List<WcfUserDefinedField> FilterByTargetTable(UserDefinedFieldTargets targetTable)
        {
            // Logs the count before the increment, so the first call logs 0.
            Log.Write($"dev debug: loading udf info for master tools: count = {mDebugCount++}");

            // The target is passed as its enum's int value.
            var whereClauses = new List<string> {Alias + ".TargetTable = @targetTable"};
            
            var parameters = new List<DbParameter>
            {
                GetDbParameter("@targetTable", SqlDbType.Int, (int)targetTable)
            };

            return Get(GetDbQuery(whereClauses), parameters);
        }


        public override WcfUserDefinedField ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
                return null;

            // Delete is always false on loaded fields. TargetTable and DataType are cast from
            // their stored ints without a range check.
            return new WcfUserDefinedField
            {
                ID = id.Value,
                TargetTable = (UserDefinedFieldTargets)ReadInt(dr, "TargetTable"),
                DataType = (UserDefinedFieldDataTypes)ReadInt(dr, "DataType"),
                NameText = mWcfCustomTextGetter.ExtractFromDataReader(dr),
                Delete = false
            };
        }
    }
}
