/*
 * Reads Locations rows, each joined to its tag and contact rows, and offers lookups that take the
 * first match, or null when nothing matches. Parent, child and ancestor queries go through
 * LocationsClosure, whose rows link an Ancestor to a Descendant at a given Depth. Depth 1 is a
 * direct parent or child, and Depth 0 rows are left out where only other locations are wanted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfLocationGetter : AbstractGetter<WcfLocation>
    {
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "Id",
            "LocationType",
            "Deactivated",
            "CustomerId",
            "Name",
            "TemplateId",
            "Notes",
        };
        public WcfLocationGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }
        public override string Table => "Locations";
        protected override string LocalAlias => "l";

        public override int GetNextAvailableLocalId() { throw new System.NotSupportedException(); }

        /// <summary>
        /// Both join aliases are built from Alias, so several instances in one query do not clash.
        /// The selected columns are renamed to {Alias}_Tag and {Alias}_ContactId, which the
        /// extractor reads as Tag and ContactId.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            IQueryBuilder getTagJoinedGetter()
            {
                var tagAlias = $@"{Alias}_Tag";
                return new BasicQueryBuilder($@"LEFT JOIN Tags as {tagAlias} ON {tagAlias}.LocationID = {Alias}.ID", $@"{tagAlias}.Tag AS {Alias}_Tag");
            }

            IQueryBuilder getLocationContactsJoinedGetter()
            {
                var contactAlias = $@"{Alias}_lc";
                return new BasicQueryBuilder($@"LEFT JOIN LocationsContacts as {contactAlias} ON {contactAlias}.LocationID = {Alias}.ID", $@"{contactAlias}.EmployeeId AS {Alias}_ContactId");
            }

            return new List<IQueryBuilder>
            {
                getTagJoinedGetter(),
                getLocationContactsJoinedGetter(),
            };
        }

        /// <summary>
        /// The join only keeps the location that a Devices row with this ToolId names as its
        /// InventoryLocationID.
        /// </summary>
        public WcfLocation GetByDeviceToolId(int toolId)
        {
            var joinedclause = $@"
                INNER JOIN Devices AS {Alias}_devices ON
                    {Alias}_devices.ToolId = @toolId
                    AND {Alias}_devices.InventoryLocationID = {Alias}.Id";
            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId)
            };
            return Get(GetDbQuery(null, joinedclause), parameters).FirstOrDefault();
        }

        /// <summary>
        /// Depth = 1 picks the direct parent, so a location with no parent gives null.
        /// </summary>
        public WcfLocation GetByChildLocationId(int childLocationId)
        {
            var joinedclause = $@"INNER JOIN LocationsClosure tree ON tree.Descendant = @childLocationID AND tree.Depth = 1 AND tree.Ancestor = {Alias}.Id";
            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@childLocationID", SqlDbType.Int, childLocationId)
            };
            return Get(GetDbQuery(null, joinedclause), parameters).FirstOrDefault();
        }

        /// <summary>
        /// Returns the location only if LocationsClosure lists ancestorLocationId as an ancestor of
        /// it. Otherwise it returns null.
        /// </summary>
        public WcfLocation GetByIdAndLocationAncestor(int id, int ancestorLocationId)
        {
            var joinedClause = $@"INNER JOIN LocationsClosure lc ON lc.Descendant = {Alias}.Id";
            var filters = new List<string> { "lc.Ancestor = @locationId", $@"{Alias}.Id = @id"};
            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, ancestorLocationId),
                DalFactory.GetDbParameter("@id", SqlDbType.Int, id),
            };
            return Get(GetDbQuery(filters, joinedClause), parameters).FirstOrDefault();
        }

        /// <summary>
        /// A null name is sent as an empty string, so it only matches rows whose Name is empty.
        /// </summary>
        public WcfLocation GetByName(string name)
        {
            var filters = new List<string> { $@"{Alias}.Name = @name"};
            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? string.Empty)
            };
            return Get(GetDbQuery(filters), parameters).FirstOrDefault();
        }

        public WcfLocation GetByCustomerId(string customerId)
        {
            // A blank or whitespace id returns null without running a query.
            if (string.IsNullOrWhiteSpace(customerId)) return null;
            var filters = new List<string> { $@"{Alias}.CustomerId = @customerId"};
            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId ?? string.Empty)
            };
            return Get(GetDbQuery(filters), parameters).FirstOrDefault();
        }

        /// <summary>
        /// Depth = 1 limits the result to direct children of the parent.
        /// </summary>
        public List<WcfLocation> FilterByParentLocationId(int parentLocationId)
        {
            var joinedclause = $@"INNER JOIN LocationsClosure tree ON tree.Descendant = {Alias}.Id";
            var filters = new List<string> { "tree.Depth = 1", "tree.Ancestor = @parentLocationId"};
            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@parentLocationId", SqlDbType.Int, parentLocationId)
            };
            return Get(GetDbQuery(filters, joinedclause), parameters);
        }

        /// <summary>
        /// Depth &lt;&gt; 0 drops the ancestor itself. The result is ordered deepest first. The
        /// deactivated flag is written into the SQL as 1 or 0, which is safe to do because it comes
        /// from a bool.
        /// </summary>
        public List<WcfLocation> FilterByAncestorLocationIdOrderedByDescDepth(int ancestorLocationId, bool? isDeactivated = null)
        {
            var joinedclause = $@"INNER JOIN LocationsClosure tree ON tree.Descendant = {Alias}.Id";
            var filters = new List<string> { "tree.Depth <> 0", "tree.Ancestor = @ancestorLocationId"};
            if (isDeactivated != null)
            {
                filters.Add($@"{Alias}.Deactivated = {(isDeactivated.Value ? 1 : 0)}");
            }
            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@ancestorLocationId", SqlDbType.Int, ancestorLocationId)
            };
            return Get(GetDbQuery(filters, joinedclause, $@"ORDER BY tree.Depth DESC"), parameters);
        }

        /// <summary>
        /// Keeps locations outside the excluded subtree. When includeDeactivatedDescendants is
        /// true, the filter becomes "({alias}.Deactivated = 1 OR {alias}.ID NOT IN (...))", so
        /// deactivated locations inside the subtree are kept too. The outer parentheses keep the OR
        /// separate from any other filters.
        /// </summary>
        public List<WcfLocation> FilterByNotDescendantOfLocationId(int excludedAncestorId, bool includeDeactivatedDescendants)
        {
            var filter = "(" +
                (includeDeactivatedDescendants ? $@"{Alias}.Deactivated = 1 OR " : string.Empty) +
                $@"{Alias}.ID NOT IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @excludedAncestorId))";
            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@excludedAncestorId", SqlDbType.Int, excludedAncestorId)
            };
            return Get(GetDbQuery(filter), parameters);
        }
        /// <summary>
        /// Reads the Id column and hands it to the overload below.
        /// </summary>
        public override WcfLocation ExtractFromDataReader(DbDataReader dr) => ExtractFromDataReader(dr, ReadNullableInt(dr, "Id"));
        /// <summary>
        /// Tag and ContactId come from the left joins and are null when there is no tag or contact
        /// row.
        /// </summary>
        public WcfLocation ExtractFromDataReader(DbDataReader dr, int? itemId)
        {
            if (itemId == null) return null;
            return new WcfLocation((ToolControlSystem.Enums.LocationTypes)ReadInt(dr, "LocationType"))
            {
                Id = itemId.Value,
                Deactivated = ReadBoolean(dr, "Deactivated"),
                CustomerId = ReadString(dr, "CustomerId"),
                Name = ReadString(dr, "Name"),
                TemplateId = ReadNullableInt(dr, "TemplateId"),
                Notes = ReadString(dr, "Notes"),
                Tag = ReadString(dr, "Tag"),
                ContactId = ReadNullableInt(dr, "ContactId")
            };
        }
    }
}
