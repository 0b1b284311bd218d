/*
 * Reads the WorkOrderWhiteList table as plain strings: each row is its Name, which also serves as
 * the key for lookups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using static Database.DalFactory;

namespace Database.Getters
{
    public class WorkOrderWhiteListGetter : AbstractGetter<string, string>
    {
        public override string Table { get; } = "WorkOrderWhiteList";
        protected override string LocalAlias { get; } = "wowl";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "Name"
        };

        /// <summary>
        /// Takes no inherited alias or parent join, so it always queries the table on its own.
        /// </summary>
        public WorkOrderWhiteListGetter(DbConnection dbConnection)
            : base(dbConnection, null, null)
        { }

        internal override string PrimaryKey => Alias + "_Name";

        public override string ExtractFromDataReader(DbDataReader dr)
        {
            return ReadString(dr, "Name");
        }

        /// <summary>
        /// A null key is sent as the empty string, so it can only match an empty Name.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(string key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".Name = @name",
                                               GetDbParameter("@name", SqlDbType.NVarChar, key ?? ""))
            };
        }
    }
}
