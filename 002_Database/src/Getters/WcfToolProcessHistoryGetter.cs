/*
 * Maps rows of ToolProcessHistory into WcfToolProcessHistory objects using the inherited query
 * machinery. There are no joins or filters of its own; only the table, alias, column list and row
 * mapping are defined here.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfToolProcessHistoryGetter : AbstractGetter<WcfToolProcessHistory>
    {
        public WcfToolProcessHistoryGetter(
            DbConnection dbConnection,
            string inheritedAlias = null,
            string leftJoinToParent = null)
            : base(
               dbConnection,
               inheritedAlias,
               leftJoinToParent)
        {
        }

        public override string Table => "ToolProcessHistory";

        protected override string LocalAlias => "tph";

        protected override List<string> ColumnNames { get; } = new List<string>()
        {
            "ID",
            "ToolID",
            "PersonalToolID",
            "StartTime",
            "CompletionTime",
            "OriginatorID"
        };


        /// <summary>
        /// A NULL ID yields null, for example a row where a left join found no history. StartTime
        /// and OriginatorID are read as required values, while ToolID, PersonalToolID and
        /// CompletionTime may be null.
        /// </summary>
        public override WcfToolProcessHistory ExtractFromDataReader(DbDataReader dr)
        {
            Nullable<int> id = ReadNullableInt(dr, "ID");
            if (id.HasValue)
            {
                return new WcfToolProcessHistory()
                {
                    Id = id.Value,
                    ToolID = ReadNullableInt(dr, "ToolID"),
                    PersonalToolID = ReadNullableInt(dr, "PersonalToolID"),
                    StartTime = ReadDateTime(dr, "StartTime"),
                    CompletionTime = ReadNullableDateTime(dr, "CompletionTime"),
                    OriginatorID = ReadInt(dr, "OriginatorID"),
                };
            }

            return null;
        }
        
    }
}
