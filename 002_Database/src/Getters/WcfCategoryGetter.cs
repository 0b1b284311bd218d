/*
 * Reads categories as an ID and a name. The ID-less overload returns null when the row holds no
 * category. The other overload builds a category from a caller-supplied ID.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfCategoryGetter : AbstractGetter<WcfCategory>
    {
        public override string Table { get; } = "Categories";

        protected override string LocalAlias { get; } = "cat";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "Name",
        };

        public WcfCategoryGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// Performs no presence check; callers must already know the row holds a category.
        /// </summary>
        public WcfCategory ExtractFromDataReader(DbDataReader dr, int id)
        {
            var name = ReadString(dr, "Name");
            return new WcfCategory(id, name);
        }

        public override WcfCategory ExtractFromDataReader(DbDataReader dr)
        {
            var id = ExtractIdFromDataReader(dr);
            if (id == null)
                return null;
            return ExtractFromDataReader(dr, (int)id);
        }
    }
}
