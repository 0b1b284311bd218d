/*
 * Reads rows of the Shifts table into WcfShift objects and finds a shift by its exact name,
 * returning the first match or null.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfShiftGetter : AbstractGetter<WcfShift>
    {
        public override string Table { get; } = "Shifts";

        protected override string LocalAlias { get; } = "shi";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "Name",
            "StartTime",
            "EndTime",
            "DayCode",
        };

        public WcfShiftGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        public WcfShift GetByName(string name)
        {
            var filters = new List<string>()
            {
                 $"{Alias}.Name = @name"
            };
            var parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? string.Empty)
            };
            return Get(GetDbQuery(filters), parameters).FirstOrDefault();
        }

        public override WcfShift ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
            {
                return null;
            }

            var shift = new WcfShift
            {
                Id = id.Value,
                Name = ReadString(dr, "Name"),
                StartTime = ReadInt(dr, "StartTime"),
                EndTime = ReadInt(dr, "EndTime"),
                DayCode = ReadInt(dr, "DayCode")
            };
            return shift;
        }
    }
}
