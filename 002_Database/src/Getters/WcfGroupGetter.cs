/*
 * Reads rows of the Groups table into WcfGroup objects. It offers lookups by name, by home
 * location lying under a given ancestor location, and by id combined with that ancestor check; the
 * last two use an inner join on the LocationsClosure table.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfGroupGetter : AbstractGetter<WcfGroup>
    {
        public override string Table => "Groups";

        protected override string LocalAlias => "g";

        protected override List<string> ColumnNames { get; } = new List<string>()
        {
            "ID", "Deactivated", "Name", "HomeLocationID"
        };

        public WcfGroupGetter(
            DbConnection dbConnection,
            string inheritedAlias = null,
            string leftJoinToParent = null
        ) : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// A null name is sent as an empty string so that the parameter always has a value.
        /// FirstOrDefault returns null when no group matches and the first row when several share
        /// the name.
        /// </summary>
        public WcfGroup GetByName(string name)
        {
            List<string> filters = new List<string>()
            {
                Alias + ".Name = @name"
            };

            List<DbParameter> parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? string.Empty)
            };

            string query = GetDbQuery(filters);
            return Get(query, parameters).FirstOrDefault();
        }

        public List<WcfGroup> FilterByHomeLocationAncestor(int ancestorLocationId)
        {
            // The INNER JOIN drops every group whose home location has no closure row with the
            // given ancestor.
            string additionalJoin = $"INNER JOIN LocationsClosure {Alias}_lc ON {Alias}_lc.Descendant = {Alias}.HomeLocationId";
            string filter = Alias + "_lc.Ancestor = @locationId";
            List<DbParameter> parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, ancestorLocationId)
            };

            string query = GetDbQuery(filter, additionalJoin);
            return Get(query, parameters);
        }

        /// <summary>
        /// A group that exists but whose home location lies outside the ancestor's subtree returns
        /// null, the same as a missing id.
        /// </summary>
        public WcfGroup GetByIdAndHomeLocationAncestor(int id, int ancestorLocationId)
        {
            string additionalJoin = $"INNER JOIN LocationsClosure {Alias}_lc ON {Alias}_lc.Descendant = {Alias}.HomeLocationId";
            List<string> filters = new List<string>()
            {
                Alias + "_lc.Ancestor = @locationId",
                Alias + ".ID = @id"
            };
            List<DbParameter> parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, ancestorLocationId),
                DalFactory.GetDbParameter("@id", SqlDbType.Int, id)
            };

            string query = GetDbQuery(filters, additionalJoin);
            return Get(query, parameters).FirstOrDefault();
        }

        /// <summary>
        /// This builds a group from the current row using an id that has already been read.
        /// HomeLocationID is read as a non-null int.
        /// </summary>
        public WcfGroup ExtractFromDataReader(DbDataReader dr, int id)
        {
            return new WcfGroup
            {
                Id = id,
                Deactivated = ReadBoolean(dr, "Deactivated"),
                Name = ReadString(dr, "Name"),
                HomeLocationId = ReadInt(dr, "HomeLocationID")
            };
        }

        /// <summary>
        /// A row without an id yields null, and otherwise the row is passed to the overload that
        /// takes the id.
        /// </summary>
        public override WcfGroup ExtractFromDataReader(DbDataReader dr)
        {
            int? thisId = ExtractIdFromDataReader(dr);
            if (thisId is null)
            {
                return null;
            }

            return ExtractFromDataReader(dr, thisId.Value);
        }
    }
}
