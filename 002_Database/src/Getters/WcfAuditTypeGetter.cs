/*
 * Reads audit type definitions, each with its custom text attached through a left join on
 * CustomTextID. Lookups are available by exact name or by location. The location lookup returns
 * audit types assigned to that location or to any of its ancestors, using the LocationsClosure
 * table. A row whose audit type ID is null produces no object, which lets this getter sit on the
 * nullable side of a parent's join.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfAuditTypeGetter : AbstractGetter<WcfAuditType>
    {
        private WcfCustomTextGetter mWcfCustomTextGetter;

        public override string Table { get; } = "AuditTypes";

        protected override string LocalAlias { get; } = "at";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "Name",
            "ConfirmationType",
            "ToolType",
            "DualUser",
            "AssumeConfirm",
            "OptionsSerialized",
        };

        public WcfAuditTypeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
        : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // The custom text join uses this getter's own alias, so the extractor can read the
            // text from the same row.
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, "ID = " + Alias + ".CustomTextID");
            return new List<IQueryBuilder>
            {
                mWcfCustomTextGetter,
            };
        }

        public WcfAuditType GetByName(string name)
        {
            var filters = new List<string>
            {
                Alias + ".Name = @name",
            };
            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? string.Empty),
            };
            return Get(GetDbQuery(filters), parameters).FirstOrDefault();
        }

        public List<WcfAuditType> FilterByLocation(int locationId)
        {
            List<string> filters;
            List<DbParameter> parameters;
            // Example: an audit type assigned to location 3 is returned for location 9 when the
            // closure holds Ancestor 3 and Descendant 9. The closure also lists each location as
            // its own descendant, so direct assignments match as well.
            filters = new List<string>
            {
                Alias + ".ID IN (" +
                    "SELECT AuditTypeID FROM AuditTypes_Locations\r\n" +
                    "INNER JOIN LocationsClosure as " + Alias + "_lc ON " + Alias + "_lc.Ancestor = LocationID\r\n" +
                    "WHERE " + Alias + "_lc.Descendant = @locationId\r\n" +
                ")",
            };
            parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId),
            };
            return Get(GetDbQuery(filters), parameters);
        }

        public override WcfAuditType ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID means the left join found no audit type, so the caller gets null rather
            // than an object with default values.
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;
            return new WcfAuditType(
                (int)id,
                ReadString(dr, "Name"),
                (ToolControlSystem.Enums.AuditConfirmationTypes)ReadInt(dr, "ConfirmationType"),
                (ToolControlSystem.Enums.AuditToolTypes)ReadInt(dr, "ToolType"),
                ReadBoolean(dr, "DualUser"),
                ReadBoolean(dr, "AssumeConfirm"),
                mWcfCustomTextGetter.ExtractFromDataReader(dr),
                ReadString(dr, "OptionsSerialized")
            );
        }
    }
}
