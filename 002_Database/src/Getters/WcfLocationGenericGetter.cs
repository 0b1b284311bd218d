/*
 * Reads LocationGenerics rows, each with an id, a name and a Types value cast to the location
 * generic types enum.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfLocationGenericGetter : AbstractGetter<WcfLocationGeneric>
    {
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "Name",
            "Types",
        };

        public WcfLocationGenericGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        public override string Table => "LocationGenerics";
        protected override string LocalAlias => "lg";

        /// <summary>
        /// A null ID, as from a left join with no matching row, gives null.
        /// </summary>
        public override WcfLocationGeneric ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null) return null;
            return new WcfLocationGeneric(id.Value, ReadString(dr, "Name"), (ToolControlSystem.Enums.LocationGenericTypes)ReadInt(dr, "Types"));
        }
    }
}
