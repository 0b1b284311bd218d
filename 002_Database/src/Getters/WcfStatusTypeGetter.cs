/*
 * Reads StatusTypes rows into WcfStatusType objects, loading each type's name and abbreviation
 * texts in the same query. GetJoinedGetters creates two WcfCustomTextGetter instances and stores
 * them in fields, and ExtractFromDataReader reads the joined text columns through them.
 * GetJoinedGetters must therefore run before any row is extracted. Three boolean columns are
 * folded into one Behavior value by StatusTypeBehaviorsHelper.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfStatusTypeGetter : AbstractGetter<WcfStatusType>
    {
        /// <summary>
        /// Both fields stay null until GetJoinedGetters sets them. Each call to GetJoinedGetters
        /// replaces them with new instances.
        /// </summary>
        private WcfCustomTextGetter mAbbrevCustomTextGetter;
        private WcfCustomTextGetter mCustomTextGetter;

        public override string Table { get; } = "StatusTypes";

        protected override string LocalAlias { get; } = "st";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "Background",
            "SupportedDevices",
            "Protected",
            "GenerateWarning",
            "GenerateAlert",
            "HideIssuedTool",
            "ReturnClearPrompt",
            "BlockSetPresent",
            "AndonCustomBehavior",
            "UndefinedState",
            "IssueLockOut",
        };

        public WcfStatusTypeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // The two text getters join the same text table under different aliases (_abbrev and
            // _name) so their columns do not clash. Each is joined on the matching text ID column
            // of this status type.
            mAbbrevCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias + "_abbrev", $"ID = {Alias}.AbbrevTextID");
            mCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias + "_name", $"ID = {Alias}.NameTextID");
            return new List<IQueryBuilder> { mAbbrevCustomTextGetter, mCustomTextGetter };
        }

        public List<WcfStatusType> FilterByAssignedToTools()
        {
            // The DISTINCT subquery yields each status ID once, so a status type comes back once
            // however many tools carry it.
            var extraJoin = $"INNER JOIN (Select distinct StatusID AS tsid FROM ToolStatus) applied ON applied.tsid = {Alias}.ID";
            return Get(GetDbQuery(null, extraJoin));
        }

        public List<WcfStatusType> FilterByKitParentToolId(int parentToolId)
        {
            // Joins statuses to tools, then to parent-child rows by child tool. With no DISTINCT,
            // a status type is returned once per matching tool under the top parent.
            var join = $"INNER JOIN ToolStatus ts ON ts.StatusID = {Alias}.ID INNER JOIN ToolsParentChild tpc ON tpc.ChildId = ts.ToolID";
            var filter = $"tpc.TopParentId = @toolParentChildTopParentId";
            var parameters = new List<DbParameter>()
            {
                 DalFactory.GetDbParameter("@toolParentChildTopParentId", SqlDbType.Int, parentToolId)
            };
            return Get(GetDbQuery(filter, join), parameters);
        }

        public WcfStatusType GetByCustomTextNameId(int customTextNameId)
        {
            // The base GetByAlternate receives the column name, here the name text ID.
            return GetByAlternate("NameTextID", customTextNameId);
        }

        public WcfStatusType GetByCustomTextAbbrevId(int customTextAbbrevId)
        {
            return GetByAlternate("AbbrevTextID", customTextAbbrevId);
        }

        public override WcfStatusType ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
            {
                return null;
            }

            var statusType = new WcfStatusType
            {
                Id = id.Value,
                Background = ReadString(dr, "Background"),
                SupportedDevices = (StatusTypeSupportedDevices)ReadInt(dr, "SupportedDevices"),
                Protected = ReadBoolean(dr, "Protected"),
                Behavior = StatusTypeBehaviorsHelper.GetBehavior(
                    ReadBoolean(dr, "GenerateWarning"), ReadBoolean(dr, "GenerateAlert"), ReadBoolean(dr, "HideIssuedTool")),
                ReturnClearPrompt = ReadBoolean(dr, "ReturnClearPrompt"),
                BlockSetPresent = ReadBoolean(dr, "BlockSetPresent"),
                AndonCustomBehavior = ReadInt(dr, "AndonCustomBehavior"),
                UndefinedState = ReadBoolean(dr, "UndefinedState"),
                NameText = mCustomTextGetter.ExtractFromDataReader(dr),
                AbbrevText = mAbbrevCustomTextGetter.ExtractFromDataReader(dr),
                IssueLockOut = (StatusTypeSupportedDevices)ReadInt(dr, "IssueLockOut"),
            };
            return statusType;
        }
    }
}
