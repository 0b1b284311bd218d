/*
 * Reads ToolsParentChild rows, which link a child tool to its parent, a location generic and a top
 * parent. Key lookups use ChildId alone. The filters select rows by parent, by location generic,
 * or by the parent tool's device location.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using static Database.DalFactory;

namespace Database.Getters
{
    public class WcfToolsParentChildGetter : AbstractGetter<WcfToolsParentChild>
    {
        public override string Table { get; } = "ToolsParentChild";
        protected override string LocalAlias { get; } = "tpc";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ParentId",
            "ChildId",
            "LocationGenericsId",
            "TopParentId"
        };

        public WcfToolsParentChildGetter(DbConnection dbConnection,
                                         string inheritedAlias = null,
                                         string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {}

        /// <summary>
        /// ChildId alone serves as the key.
        /// </summary>
        internal override string PrimaryKey => Alias + "_ChildId";

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".ChildId = @childId",
                                               GetDbParameter("@childId", SqlDbType.Int, key))
            };
        }

        /// <summary>
        /// The highest id is taken from ChildId, the key column of this table.
        /// </summary>
        public override int GetMaxId() => GetMaxId("ChildId");

        /// <summary>
        /// New ids can't be produced locally for this table; calling this throws.
        /// </summary>
        public override int GetNextAvailableLocalId()
            => throw new NotSupportedException();

        public List<WcfToolsParentChild> FilterByParentId(int parentId)
        {
            return FilterByAlternate("ParentId", parentId);
        }

        /// <summary>
        /// A null argument selects rows with no location generic, since an SQL equality test
        /// against NULL matches nothing.
        /// </summary>
        public List<WcfToolsParentChild> FilterByLocationGenericId(int? locationGenericId)
        {
            return locationGenericId.HasValue
                       ? FilterByAlternate("LocationGenericsId", locationGenericId.Value)
                       : Get(GetDbQuery("LocationGenericsId IS NULL"));
        }

        /// <summary>
        /// Joins Tools on ParentId, so the match is on the parent's device location, not the
        /// child's.
        /// </summary>
        public List<WcfToolsParentChild> FilterByDeviceLocationId(int deviceLocationId)
        {
            var toolGetter = new WcfToolGetter(mDbConnection, Alias, null);

            string joinCondition = toolGetter.LeftJoin + ".ID = " + Alias + ".ParentId";
            string whereClause = toolGetter.Alias + ".DeviceLocationID = @deviceLocationId";
            List<DbParameter> parameters = new List<DbParameter>
            {
                GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId)
            };

            return Get(GetDbQuery(whereClause, joinCondition), parameters);
        }

        public override WcfToolsParentChild ExtractFromDataReader(DbDataReader dr)
        {
            // A null ChildId yields null.
            int? childId = ReadNullableInt(dr, "ChildId");
            if (!childId.HasValue)
                return null;

            return new WcfToolsParentChild(ReadInt(dr, "ParentId"),
                                           childId,
                                           ReadNullableInt(dr, "LocationGenericsId"),
                                           ReadInt(dr, "TopParentId"));
        }
    }
}
