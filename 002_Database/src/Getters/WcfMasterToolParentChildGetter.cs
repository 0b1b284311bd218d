/*
 * Reads master-tool parent/child rows from MasterToolsParentChild into WcfMasterToolParentChild
 * objects, keyed by parent id, child id and an optional location-generics id. AbstractGetter
 * supplies query building and row reading. This class adds the table, its columns, the key filters
 * and three single-column filters. Each filter builds a predicate and a parameter list and passes
 * them through GetDbQuery and Get, and ExtractFromDataReader turns each result row back into an
 * object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Database.Getters
{
    public class WcfMasterToolParentChildGetter : AbstractGetter<ToolControlSystem.Wcf.WcfMasterToolParentChild, (int ParentId, int ChildId, int? LocationGenericsId)>
    {
        public override string Table { get; } = "MasterToolsParentChild";

        protected override string LocalAlias { get; } = "mtpc";

        protected override List<string> ColumnNames { get; } = new List<string>
            {
                "ParentId",
                "ChildId",
                "LocationGenericsId",
                "MinQuantity",
                "ReloadQuantity"
            };

        public WcfMasterToolParentChildGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
                                    : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// Key columns are named by their select aliases (Alias, an underscore, then the column),
        /// in the same order as the key tuple.
        /// </summary>
        internal override string PrimaryKey { get { return $"{Alias}_ParentId, {Alias}_ChildId, {Alias}_LocationGenericsId"; } }

        /// <summary>
        /// Yields one filter per key part. A null LocationGenericsId becomes an IS NULL test with
        /// no parameter, because an equality against NULL never matches in SQL. For key (3, 8,
        /// null) the third filter is "{Alias}.LocationGenericsId IS NULL", paired with a null
        /// parameter.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters((int ParentId, int ChildId, int? LocationGenericsId) key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>($"{Alias}.ParentId = @parentId", DalFactory.GetDbParameter("@parentId", SqlDbType.Int, key.ParentId )),
                new Tuple<string, DbParameter>($"{Alias}.ChildId = @childId", DalFactory.GetDbParameter("@childId", SqlDbType.Int, key.ChildId)),
                key.LocationGenericsId is null ?
                    new Tuple<string, DbParameter>($"{Alias}.LocationGenericsId IS NULL", null) :
                    new Tuple<string, DbParameter>($"{Alias}.LocationGenericsId = @locationGenericId",
                        DalFactory.GetDbParameter("@locationGenericId", SqlDbType.Int, key.LocationGenericsId))
            };
        }

        public List<ToolControlSystem.Wcf.WcfMasterToolParentChild> FilterByParentId(int parentId)
        {
            string predicateText = "ParentId = @parentId";
            List<DbParameter> predicateParameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@parentId", SqlDbType.Int, parentId)
            };
            return Get(GetDbQuery(predicateText), predicateParameters);
        }

        public List<ToolControlSystem.Wcf.WcfMasterToolParentChild> FilterByChildId(int childId)
        {
            string predicateText = "ChildId = @childId";
            List<DbParameter> predicateParameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@childId", SqlDbType.Int, childId)
            };
            return Get(GetDbQuery(predicateText), predicateParameters);
        }

        /// <summary>
        /// Null selects rows without a location-generics id, using IS NULL and an empty parameter
        /// list. Any value replaces the predicate with an equality test and adds the one parameter.
        /// </summary>
        public List<ToolControlSystem.Wcf.WcfMasterToolParentChild> FilterByLocationGenericsId(int? locationGenericsId)
        {
            string predicateText = "LocationGenericsId IS NULL";
            List<DbParameter> predicateParameters = new List<DbParameter>();
            if (locationGenericsId != null)
            {
                predicateText = "LocationGenericsId = @locationGenericsId";

                predicateParameters.Add(DalFactory.GetDbParameter("@locationGenericsId", SqlDbType.Int, locationGenericsId));
            }

            return Get(GetDbQuery(predicateText), predicateParameters);
        }

        public override ToolControlSystem.Wcf.WcfMasterToolParentChild ExtractFromDataReader(DbDataReader dr)
        {
            // A null ParentId, as a left join with no match would give, yields null instead of an
            // object. Only after that check are the other columns read: ChildId and MinQuantity as
            // required values, the rest as nullable.
            var parentId = ReadNullableInt(dr, "ParentId");
            if (parentId is null)
            {
                return null;
            }

            return new ToolControlSystem.Wcf.WcfMasterToolParentChild(
                parentId.Value,
                ReadInt(dr, "ChildId"),
                ReadNullableInt(dr, "LocationGenericsId"),
                ReadDecimal(dr, "MinQuantity"),
                ReadNullableDecimal(dr, "ReloadQuantity"));
        }
    }
}
