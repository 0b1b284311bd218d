/*
 * Reads Units rows together with their custom text. The text is joined through a
 * WcfCustomTextGetter made in GetJoinedGetters and read from the same row during extraction.
 * Besides the base lookups, it can find the issue unit of a master tool.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static Database.DalFactory;
using static System.String;

namespace Database.Getters
{
    public class WcfUnitGetter : AbstractGetter<WcfUnit>
    {
        #region Fields

        private WcfCustomTextGetter mWcfCustomTextGetter;

        #endregion

        #region Constructors

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "AllowDecimals"
        };

        public WcfUnitGetter(DbConnection dbConnection,
                             string inheritedAlias = null,
                             string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {}

        #endregion

        #region Overrides

        public override string Table { get; } = "Units";
        protected override string LocalAlias { get; } = "u";
        
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // Custom text is matched by ID to the unit's CustomTextID; ExtractFromDataReader uses
            // this field afterwards.
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, "ID = " + Alias + ".CustomTextID");

            return new List<IQueryBuilder>
            {
                mWcfCustomTextGetter
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Joins master tools whose IssueUnit equals the unit ID, and returns the first unit for
        /// the given master tool, or null if none matches. The cache is only passed on to the
        /// master tool getter's constructor.
        /// </summary>
        public WcfUnit GetByMasterToolId(int masterToolID, IUserDefinedFieldCacheProvider udfCache)
        {
            var masterToolGetter = new WcfMasterToolGetter(mDbConnection, udfCache, Alias, null);

            var joinCondition = masterToolGetter.LeftJoin + ".IssueUnit = " + Alias + ".ID";
            var clause = masterToolGetter.Alias + ".ID = @masterToolId";
            var parameter = GetDbParameter("@masterToolId", SqlDbType.Int, masterToolID);

            return Get(GetDbQuery(clause, joinCondition), new List<DbParameter> {parameter}).FirstOrDefault();
        }

        public override WcfUnit ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID yields null.
            var id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
                return null;

            var unit = new WcfUnit
            {
                Id = id.Value,
                CustomText = mWcfCustomTextGetter.ExtractFromDataReader(dr),
                AllowDecimals = ReadBoolean(dr, "AllowDecimals")
            };

            return unit;
        }

        #endregion
    }
}
