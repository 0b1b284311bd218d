/*
 * Reads temporary badges from the Badges table into WcfTemporaryBadge objects, keyed by employee
 * rather than by an ID column. Every query is limited to Temporary = 1 rows and ordered by
 * employee, and the base class's ID allocation methods are disabled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfTemporaryBadgeGetter : AbstractGetter<WcfTemporaryBadge>
    {
        public override string Table { get; } = "Badges";

        protected override string LocalAlias { get; } = "tmpbdg";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "EmployeeId",
            "Badge",
            "EndTime",
        };

        public WcfTemporaryBadgeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        /// <summary>
        /// The key passed in is matched against EmployeeId, since this table has no ID column in
        /// the list.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>($"{Alias}.EmployeeId = @targetId", DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key))
            };
        }

        /// <summary>
        /// Both ID methods throw NotSupportedException, so callers must not use them to allocate
        /// keys for badges.
        /// </summary>
        public override int GetMaxId()
        {
            throw new NotSupportedException();
        }

        public override int GetNextAvailableLocalId()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Non-temporary badges in the same table are never returned by any query from this getter.
        /// </summary>
        protected override string Filter_AllQueries => $"{Alias}.Temporary = 1";

        protected override string OrderBy => $"ORDER BY {Alias}_EmployeeId";

        public override WcfTemporaryBadge ExtractFromDataReader(DbDataReader dr)
        {
            // A row without an employee ID yields null instead of a badge.
            var id = ReadNullableInt(dr, "EmployeeId");
            if (id == null)
            {
                return null;
            }

            var user = new WcfTemporaryBadge
            {
                EmployeeId = id.Value,
                Badge = ReadString(dr, "Badge"),
                EndTime = ReadDateTime(dr, "EndTime")
            };
            return user;
        }
    }
}
