using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    /// <summary>
    /// The same event log query, but it reports the issued tool's logging ID in place of the raw
    /// tool ID whenever one is linked.
    /// </summary>
    public class WcfEventLogGetter_LoggingToolId : WcfEventLogGetter
    {
        public WcfEventLogGetter_LoggingToolId(
            DbConnection dbConnection,
            string inheritedAlias = null,
            string leftJoinToParent = null
        ) : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override string LocalAlias => "ellt";

        /// <summary>
        /// Replaces the base joined getters, so only the IssuedTools join is present here.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>()
            {
                // Note: The eventlog will not always have the ToolId. This would be preferred, but it isn't
                //	guaranteed as for example the RFID tag for the tool might not be linked to an issued one.
                new BasicQueryBuilder(
                    $"LEFT JOIN IssuedTools ON IssuedTools.ToolID = {Alias}.ToolID",
                    $"IssuedTools.LoggingToolID AS {Alias}_LoggingToolID"
                )
            };
        }

        public override WcfEventLog ExtractFromDataReader(DbDataReader dr)
        {
            WcfEventLog thisItem = base.ExtractFromDataReader(dr);

            // The logged tool ID is kept when there is no match in IssuedTools, because the LEFT
            // JOIN then gives a null LoggingToolID.
            if(thisItem?.ToolId != null)
            {
                int? loggingToolId = ReadNullableInt(dr, "LoggingToolID");
                if (loggingToolId != null)
                {
                    thisItem.ToolId = loggingToolId;
                }
            }

            return thisItem;
        }
    }
}
