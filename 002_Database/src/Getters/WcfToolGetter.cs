/*
 * Reads tools from the Tools table into WcfTool objects. Every query also left joins
 * ToolsParentChild, for the parent id, and Tags, for the tag. Each public method builds a SQL
 * filter string and typed DbParameters, then hands them to the inherited GetDbQuery and Get, so
 * callers only choose the criteria. Join and column aliases are derived from Alias, which lets
 * another getter nest this one inside its own query, as WcfToolMaintenanceGetter does.
 * ExtractFromDataReader turns each reader row back into a WcfTool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfToolGetter : AbstractGetter<WcfTool>
    {
        public WcfToolGetter(
            DbConnection dbConnection,
            string inheritedAlias = null,
            string leftJoinToParent = null)
            : base(
                dbConnection,
                inheritedAlias,
                leftJoinToParent)
        {
        }


        public override string Table => "Tools";

        protected override string LocalAlias => "t";

        /// <summary>
        /// ExtractFromDataReader reads these columns by the same names. A column added here
        /// therefore needs a matching read there and a matching argument in the WcfTool constructor
        /// call.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>()
        {
            "ID",
            "Deactivated",
            "PocketID",
            "MasterToolID",
            "DefaultToolID",
            "HomeLocationID",
            "DeviceLocationID",
            "CustomerID",
            "SerialNumber",
            "User01",
            "User02",
            "Quantity",
            "QuantityThreshold",
            "ColorTag"
        };

        /// <summary>
        /// FilterByChildCandidates and FilterByChildrenOfTopParentRequiringCertification put
        /// conditions on {Alias}_pc. Only the ToolsParentChild join listed here defines that alias,
        /// so removing it would leave those filters pointing at an unknown table.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>()
            {
                GetToolsParentChildJoinedGetter(),
                getTagJoinedBuilder()
            };

            IQueryBuilder getTagJoinedBuilder()
            {
                // The tag is selected as {Alias}_Tag, and ExtractFromDataReader reads it under the
                // name Tag, so the two names change together. Because the join is LEFT, tools with
                // no Tags row are still returned, with a NULL tag.
                return new
                    BasicQueryBuilder(
                        $@"LEFT JOIN Tags as {TagAlias} ON {TagAlias}.ToolID = {Alias}.ID",
                        $"{TagAlias}.Tag AS {Alias}_Tag");
            }
        }

        /// <summary>
        /// With an Alias of t, this gives t_pc, and TagAlias below gives t_Tag. Each nested getter
        /// therefore gets its own join aliases.
        /// </summary>
        private string ToolsParentChildAlias => $"{Alias}_pc";

        public string TagAlias => $"{Alias}_Tag";

        private IQueryBuilder GetToolsParentChildJoinedGetter()
        {
            // The LEFT join keeps tools that appear in no ToolsParentChild row. Their ChildId and
            // ParentId come back NULL, and FilterByChildCandidates relies on that NULL ChildId.
            return new
                BasicQueryBuilder(
                    $@"LEFT JOIN ToolsParentChild as {ToolsParentChildAlias} ON {ToolsParentChildAlias}.ChildId = {Alias}.ID",
                    $"{ToolsParentChildAlias}.ParentId AS {Alias}_ParentId");
        }

        public WcfTool GetByPocketId(int pocketId)
        {
            return GetByAlternate("PocketID", pocketId);
        }

        public WcfTool GetByCustomerId(string customerId)
        {

            // A blank or whitespace id returns null without running a query, so an empty
            // CustomerID column can never be matched through this method.
            if (string.IsNullOrWhiteSpace(customerId))
            {
                return null;
            }

            var filterBy = $"{Alias}.CustomerID = @customerId";
            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId)
            };

            // An empty result gives null. If several tools share the customer id, only the first
            // row returned is used.
            return Get(GetDbQuery(filterBy), dbParameters).FirstOrDefault();
        }

        public WcfTool GetByLegacyId(int legacyToolId, string serialNumber)
        {
            string joins = $@"LEFT JOIN LegacyTools {Alias}_lt ON {Alias}_lt.ToolID = {Alias}.ID";
            string filterBy = $"({Alias}.ID = @targetId OR ({Alias}_lt.LegacyID = @targetId AND {Alias}_lt.SerialNumber = @serialNumber))";
            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@targetId", SqlDbType.Int, legacyToolId),
                DalFactory.GetDbParameter("@serialNumber", SqlDbType.NVarChar, (object)serialNumber ?? DBNull.Value),
            };

            return Get(GetDbQuery(filterBy, joins), dbParameters).FirstOrDefault();
        }

        public List<WcfTool> FilterByLocalId()
        {
            // The limit is a compile-time constant, so it is formatted straight into the SQL text
            // instead of being passed as a parameter. FilterByNonLocalId uses >= on the same
            // constant, so the two methods split the tools into disjoint sets.
            const int localIdCutoff = TableCreation.LOCAL_RESERVED_ID_LIMIT;
            var filterBy = string.Format("{0}.ID < {1}", Alias, localIdCutoff);

            return Get(GetDbQuery(filterBy));
        }

        public List<WcfTool> FilterByNonLocalId()
        {
            const int localIdCutoff = TableCreation.LOCAL_RESERVED_ID_LIMIT;
            var filterBy = string.Format("{0}.ID >= {1}", Alias, localIdCutoff);

            return Get(GetDbQuery(filterBy));
        }

        public List<WcfTool> FilterByMasterToolIsNotDefault()
        {
            // The INNER join drops tools that have no DefaultTools row. A NULL on either side of
            // the <> comparison also excludes the tool, since SQL treats that comparison as
            // unknown.
            var join =
                $@"INNER JOIN DefaultTools {Alias}_dt ON {Alias}_dt.ID = {Alias}.DefaultToolID";
            var filterBy = $"({Alias}_dt.MasterIdDefault <> {Alias}.MasterToolID)";

            return Get(GetDbQuery(filterBy, join));
        }

        public List<WcfTool> FilterByLocationId(int locationId, bool includeDeactivated = false)
        {
            // Through LocationsClosure, one query finds every tool whose HomeLocationID is listed
            // as a Descendant of the requested location, not only tools stored directly under it.
            var join =
                $@"INNER JOIN LocationsClosure as {Alias}_lc ON {Alias}_lc.Descendant = {Alias}.HomeLocationID";
            var filterBy = new List<string>()
            {
                $"{Alias}_lc.Ancestor = @locationId"
            };
            // Each list entry is a separate condition. Deactivated tools stay out unless the
            // caller passes includeDeactivated as true; the three methods below follow the same
            // pattern.
            if (!includeDeactivated)
                filterBy.Add($"{Alias}.Deactivated = 0");
            
            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId)
            };

            return Get(GetDbQuery(filterBy, join), dbParameters);
        }

        public List<WcfTool> FilterByMasterToolId(int masterToolId, bool includeDeactivated = false)
        {
            // Same shape as FilterByLocationId but without a join: the master tool id comes from a
            // parameter, and the Deactivated condition is added only when includeDeactivated is
            // false.
            var filterBy = new List<string>()
            {
                $"{Alias}.MasterToolID = @masterToolId"
            };
            if (!includeDeactivated)
                filterBy.Add($"{Alias}.Deactivated = 0");

            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, masterToolId)
            };

            return Get(GetDbQuery(filterBy), dbParameters);
        }

        public List<WcfTool> FilterByDeviceLocationId(int deviceLocationId, bool includeDeactivated = false)
        {
            // Matches on the tool's current DeviceLocationId. Unlike FilterByLocationId, which
            // walks the location hierarchy through the closure table, this test is an exact
            // equality.
            var filterBy = new List<string>()
            {
                $"{Alias}.DeviceLocationId = @deviceLocationId"
            };
            if (!includeDeactivated)
                filterBy.Add($"{Alias}.Deactivated = 0");

            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId)
            };

            return Get(GetDbQuery(filterBy), dbParameters);
        }

        public List<WcfTool> FilterByHomeLocationId(int homeLocationId, bool includeDeactivated = false)
        {
            // Matches HomeLocationId exactly, so tools homed in sub-locations of homeLocationId
            // are not included. FilterByLocationId covers the hierarchy.
            var filterBy = new List<string>()
            {
                $"{Alias}.HomeLocationId = @homeLocationId"
            };
            if (!includeDeactivated)
                filterBy.Add($"{Alias}.Deactivated = 0");

            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@homeLocationId", SqlDbType.Int, homeLocationId)
            };

            return Get(GetDbQuery(filterBy), dbParameters);
        }

        public List<WcfTool> FilterByChildCandidates(int childMasterId, WcfTool parentTool)
        {
            // A missing parent is logged and answered with an empty list rather than an exception,
            // so callers can iterate the result without a null check.
            if (parentTool == null)
            {
                Common.Log.Write(Common.Log.Type.Error, "Unexpected NULL argument: parentTool ... returning empty list");
                return new List<WcfTool>();
            }

            // A LEFT join, so tools with no IssuedTools row still qualify through the
            // IssueBehavior IS NULL branch below.
            var join = $@"LEFT JOIN IssuedTools {Alias}_it ON {Alias}_it.ToolID = {Alias}.ID";
            // A candidate must be active, at the parent's device location, and of the requested
            // master tool. It must also be either nobody's child or already a child of this
            // parent, must not be the parent itself, and must not be issued with ForceRecall.
            // Example: parent 7 at device location 3 yields active tools at location 3 other than
            // 7, including tools already under 7.
            var filterBy = new List<string>
            {
                $"{Alias}.Deactivated = 0",
                $"{Alias}.DeviceLocationID = @parentDeviceLocationId",
                $"{Alias}.MasterToolID = @childMasterId",
                $"({ToolsParentChildAlias}.ChildId IS NULL OR {ToolsParentChildAlias}.ParentId = @parentToolId)",
                $"{Alias}.Id <> @parentToolId",
                $"({Alias}_it.IssueBehavior IS NULL OR {Alias}_it.IssueBehavior<> {(int)ToolControlSystem.Enums.IssueBehavior.ForceRecall})"
            };
            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@childMasterId", SqlDbType.Int, childMasterId),
                DalFactory.GetDbParameter("@parentDeviceLocationId", SqlDbType.Int, parentTool.DeviceLocationID),
                DalFactory.GetDbParameter("@parentToolId", SqlDbType.Int, parentTool.ID)
            };

            return Get(GetDbQuery(filterBy, join), dbParameters);            
        }

        public List<WcfTool> FilterByChildrenOfTopParentRequiringCertification(int topParentToolId)
        {
            // The INNER join against a DISTINCT list of master tool ids keeps only tools whose
            // master tool has at least one certification row. DISTINCT stops a master tool with
            // several certifications from repeating the same tool.
            var join = $@"
INNER JOIN
(
    SELECT DISTINCT mtc.MasterToolID 
    FROM MasterTools_Certifications mtc
) mtKit ON mtKit.MasterToolID = {Alias}.MasterToolID";
            // TopParentId comes from the ToolsParentChild join added by GetJoinedGetters. Tools
            // with no parent-child row have NULL there and never match.
            var filterBy = new List<string>
            {                
                $"{ToolsParentChildAlias}.TopParentId = @topParentToolId"
            };
            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@topParentToolId", SqlDbType.Int, topParentToolId)
            };

            return Get(GetDbQuery(filterBy, join), dbParameters);
        }
        

        public override WcfTool ExtractFromDataReader(DbDataReader dr)
        {
            // Resolves the id first, then delegates to the overload below. A missing id, such as a
            // row where a left join found no tool, therefore yields null instead of a half-filled
            // object.
            Nullable<int> id = ExtractIdFromDataReader(dr);
            return ExtractFromDataReader(dr, id);
        }

        public WcfTool ExtractFromDataReader(DbDataReader dr, Nullable<int> id)
        {
            if (!id.HasValue)
            {
                return null;
            }
            var toolId = id.Value;

            var deactivated = ReadBoolean(dr, "Deactivated");
            var pocketId = ReadNullableInt(dr, "PocketID");
            var masterToolId = ReadInt(dr, "MasterToolID");
            var defaultToolId = ReadInt(dr, "DefaultToolID");
            var homeLocation = ReadInt(dr, "HomeLocationID");
            var deviceLocation = ReadInt(dr, "DeviceLocationID");
            var parentId = pocketId;
            var customerId = ReadString(dr, "CustomerID");
            var serialNumber = ReadString(dr, "SerialNumber");
            var user01 = ReadString(dr, "User01");
            var user02 = ReadString(dr, "User02");
            var quantity = ReadDecimal(dr, "Quantity");
            var quantityThreshold = ReadNullableDecimal(dr, "QuantityThreshold");
            var colorTag = ReadNullableInt(dr, "ColorTag");
            var tag = ReadString(dr, "Tag");

            // Arguments are positional, so their order must follow the WcfTool constructor. The
            // ParentId read here is the {Alias}_ParentId column selected by the ToolsParentChild
            // join.
            return new WcfTool(toolId, deactivated, masterToolId, defaultToolId, homeLocation, deviceLocation, parentId, ReadNullableInt(dr, "ParentId"), customerId, serialNumber, user01, user02,
                quantity, quantityThreshold, colorTag, tag);
        }
    }
}
