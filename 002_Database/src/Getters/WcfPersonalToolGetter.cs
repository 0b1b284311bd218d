/*
 * Reads personal tools from PersonalTools and adds the owner's display name through a left join to
 * Employees. Two filters also left join the tool-in-process table through a WcfToolInProcessGetter
 * that shares this getter's alias. One returns an owner's tools that are not currently in process,
 * and the other returns the tools tied to a tracking id. Rows become WcfPersonalTool objects in
 * ExtractFromDataReader.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Database.Getters
{
    public class WcfPersonalToolGetter : AbstractGetter<ToolControlSystem.Wcf.WcfPersonalTool>
    {
        public override string Table => "PersonalTools";

        protected override string LocalAlias => "pt";

        protected override List<string> ColumnNames { get; } = new List<string>
            {
                "ID",
                "OwnerID",
                "PartNumber",
                "Description",
                "Notes",
                "StatusFlags",
            };

        public WcfPersonalToolGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
                    : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        /// <summary>
        /// The Employees alias is derived from Alias so it stays distinct when this getter is
        /// nested in another query. The left join keeps tools whose OwnerID has no employee; their
        /// OwnerDisplayName is then null.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            string ownerTableAlias = Alias + "_OwnerTable";
            var joinedGetters = new List<IQueryBuilder>();
            joinedGetters.Add(new BasicQueryBuilder(joinToParent: $"LEFT JOIN Employees as {ownerTableAlias} ON {ownerTableAlias}.ID = {Alias}.OwnerID",
                                                 selects: $"{ownerTableAlias}.DisplayName AS {Alias}_OwnerDisplayName"));

            return joinedGetters;
        }

        /// <summary>
        /// A tool with no in-process row passes all three IS NULL tests, since the left join then
        /// yields nulls. A tool with an in-process row passes only when its Compartment,
        /// DestLocationID and TrackingID are all null.
        /// </summary>
        public List<ToolControlSystem.Wcf.WcfPersonalTool> FilterByOwnerIdAndDropOffCandidate(int includedOwnerId)
        {
            var toolInProcessGetter = new WcfToolInProcessGetter(mDbConnection, Alias, null);

            List<string> predicate = new List<string>
                {
                    $"{Alias}.OwnerID = @includedOwnerId",
                    $"{toolInProcessGetter.Alias}.Compartment IS NULL",
                    $"{toolInProcessGetter.Alias}.DestLocationID IS NULL",
                    $"{toolInProcessGetter.Alias}.TrackingID IS NULL"
                };

            // The in-process getter's LeftJoin text is completed with the PersonalToolID match,
            // joining each personal tool to its in-process row.
            var otherJoin = $"{toolInProcessGetter.LeftJoin}.PersonalToolID = {Alias}.ID";

            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@includedOwnerId", SqlDbType.Int, includedOwnerId)
            };

            var dbQuery = GetDbQuery(predicate, otherJoin);
            return Get(dbQuery, parameters);
        }

        public List<ToolControlSystem.Wcf.WcfPersonalTool> FilterByTrackingId(int trackingId)
        {
            var toolInProcessGetter = new WcfToolInProcessGetter(mDbConnection, Alias, null);

            // Although the join is a left join, this equality test drops tools with no in-process
            // row, because a null TrackingID never equals the parameter.
            string predicateText = $"{toolInProcessGetter.Alias}.TrackingID = @trackingId";
            string otherJoin = $"{toolInProcessGetter.LeftJoin}.PersonalToolID = {Alias}.ID";
            List<DbParameter> predicateParameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@trackingId", SqlDbType.Int, trackingId)
            };

            var dbQuery = GetDbQuery(predicateText, otherJoin);
            return Get(dbQuery, predicateParameters);
        }

        public override ToolControlSystem.Wcf.WcfPersonalTool ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID yields null. OwnerDisplayName comes from the Employees join rather than
            // from PersonalTools.
            var id = ReadNullableInt(dr, "ID");
            if (id is null)
            {
                return null;
            }

            return new ToolControlSystem.Wcf.WcfPersonalTool
            {
                Id = id.Value,
                OwnerId = ReadInt(dr, "OwnerID"),
                PartNumber = ReadString(dr, "PartNumber"),
                Description = ReadString(dr, "Description"),
                Notes = ReadString(dr, "Notes"),
                StatusFlags = ReadULong(dr, "StatusFlags"),

                OwnerDisplayName = ReadString(dr, "OwnerDisplayName")
            };
        }
    }
}
