/*
 * Builds and runs queries against MasterTools, including its user-defined field columns handled by
 * the base class, with a left join to Tags for each tool's tag. The public filter methods each
 * assemble filter strings, extra joins and parameters, then call Get(GetDbQuery(...)) so rows are
 * mapped by ExtractFromDataReader. GetExtendedFilteringHandler and AddFiltering let a generic
 * filtering path request a description search; the handler returns a deferred action that appends
 * the condition to the caller's lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfMasterToolGetter : AbstractGetterWithUdf<WcfMasterTool>
    {
        /// <summary>
        /// These columns come on top of the user-defined field columns handled by
        /// AbstractGetterWithUdf; ExtractFromDataReader reads each of them back by name.
        /// </summary>
        protected override List<string> StandardColumnNames { get; } = new List<string>
        {
            "ID", "Deactivated", "PartNumber", "Description", "IssueBehavior", "ImageUpdated",
            "IssueUnit", "ReturnVerify", "IssueVerify", "DefaultTolerance",
            "RecordChildEvents", "StatusOnTemplateMismatch"
        };

        /// <summary>
        /// The MasterTool target tells the base class which user-defined fields from udfCache
        /// belong to this table.
        /// </summary>
        public WcfMasterToolGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, string inheritedAlias = null, string leftJoinToParent = null) :
            base(dbConnection, ToolControlSystem.Enums.UserDefinedFieldTargets.MasterTool, udfCache, inheritedAlias, leftJoinToParent) { }

        public override string Table { get; } = "MasterTools";
        protected override string LocalAlias { get; } = "mt";
        /// <summary>
        /// Serves both as the table alias of the joined Tags table and, by the same text, as the
        /// name its Tag column is selected under; with alias mt both are "mt_Tag".
        /// </summary>
        public string TagAlias => Alias + "_Tag";
        
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // A left join keeps master tools that have no tag, leaving their Tag column null.
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Tags as {TagAlias} ON {TagAlias}.MasterToolID = {Alias}.ID", $"{TagAlias}.Tag AS {Alias}_Tag")
            };
        }

        internal override Action GetExtendedFilteringHandler(string parameterRoot, List<string> parameterResidualPath,
            string filterValue, List<string> filters,
            List<DbParameter> parameters, List<string> additionalJoins, List<Action> cleanupTasks)
        {
            // Only a single-segment parameter is handled; a nested path, or any root other than
            // description_search, makes this method return null.
            if (parameterResidualPath.Count > 0) return null;
            string description_search = null;

            
            if (parameterRoot == "description_search")
            {
                description_search = filterValue;
            }
            else
                return null;

            // Nothing is added yet; the returned action appends the description filter to the
            // caller's lists when it is invoked.
            return () => AddFiltering(filters, parameters, additionalJoins, description_search: description_search);
        }

        /// <summary>
        /// Each non-null argument appends one condition and its named parameter, and null arguments
        /// add nothing, so a call with every argument null leaves the lists as they were.
        /// additionalJoins is left untouched because the tag condition relies on the Tags join that
        /// GetJoinedGetters already supplies.
        /// </summary>
        internal void AddFiltering(List<string> filters, List<DbParameter> parameters, List<string> additionalJoins, bool? deactivated = null, string partNumber = null, int? issueBehavior = null,
            int? returnVerify = null, int? issueVerify = null, string tag = null, string description_search = null)
        {
            if (deactivated != null)
            {
                filters.Add(Alias + ".Deactivated = @deactivated");
                parameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, deactivated));
            }
            if (partNumber != null)
            {
                filters.Add(Alias + ".PartNumber = @partNumber");
                parameters.Add(DalFactory.GetDbParameter("@partNumber", SqlDbType.NVarChar, partNumber));
            }
            if (issueBehavior != null)
            {
                filters.Add(Alias + ".IssueBehavior = @issuebehavior");
                parameters.Add(DalFactory.GetDbParameter("@issuebehavior", SqlDbType.Int, issueBehavior));
            }
            if (returnVerify != null)
            {
                filters.Add(Alias + ".ReturnVerify = @returnVerify");
                parameters.Add(DalFactory.GetDbParameter("@returnVerify", SqlDbType.Int, returnVerify));
            }
            if (issueVerify != null)
            {
                filters.Add(Alias + ".IssueVerify = @issueVerify");
                parameters.Add(DalFactory.GetDbParameter("@issueVerify", SqlDbType.Int, issueVerify));
            }
            if (tag != null)
            {
                filters.Add(TagAlias + ".Tag = @tag");
                parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, tag));
            }
            if (description_search != null)
            {
                // LIKE uses the value as given, so wildcards must already be in it: "%drill%"
                // matches any description containing drill, while "drill" matches only that exact
                // text.
                filters.Add(Alias + ".Description LIKE @description_search");
                parameters.Add(DalFactory.GetDbParameter("@description_search", SqlDbType.NVarChar, description_search));
            }
        }

        /// <summary>
        /// Gets a filtered list of tools based on the IDs of assigned tools
        /// </summary>
        /// <returns>List of WcfMasterTools</returns>
        public List<WcfMasterTool> FilterByNonLocalIdsAssignedToTools()
        {
            // The inner join drops master tools that no tool references, and produces one row per
            // referencing tool.
            string additionalJoin = $@"INNER JOIN Tools ON Tools.MasterToolID = {Alias}.Id";
            // Keeps IDs at or above TableCreation.LOCAL_RESERVED_ID_LIMIT, the complement of the
            // range used by FilterByLocalIdsNotReferencedByDefaultAndAssignedToTools.
            List<string> filters = new List<string>
            {
                $@"{Alias}.ID >= {TableCreation.LOCAL_RESERVED_ID_LIMIT}"
            };
            List<DbParameter> queryParams = new List<DbParameter>(0);

            return Get(GetDbQuery(filters, additionalJoin), queryParams);
        }


        /// <summary>
        /// Gets a filtered list of tools, where the master tool IDs are < 100000, but the the master tools have no default tools
        /// 
        /// </summary>
        /// <returns>List of WcfMasterTool</returns>
        public List<WcfMasterTool> FilterByLocalIdsNotReferencedByDefaultAndAssignedToTools()
        {
            // The left join with the "defaultTools.Id IS NULL" filter keeps only master tools that
            // no DefaultTools row names in MasterIdDefault, while the inner join on Tools still
            // requires at least one referencing tool.
            string additionalJoin = $@"INNER JOIN Tools ON Tools.MasterToolID = {Alias}.Id
LEFT JOIN DefaultTools defaultTools ON defaultTools.MasterIdDefault = {Alias}.Id";
            List<string> filters = new List<string>
            {
                $@"{Alias}.ID < {TableCreation.LOCAL_RESERVED_ID_LIMIT}",
                "defaultTools.Id IS NULL"
            };
            List<DbParameter> queryParams = new List<DbParameter>(0);

            return Get(GetDbQuery(filters, additionalJoin), queryParams);
        }
        
        /// <summary>
        /// Gets a filtered list of master tools based on a given part number andl issue behavior
        /// </summary>
        /// <param name="partNumber">Part number of master tool</param>
        /// <param name="issueBehavior">Issue behavior pertaining to master tool</param> 
        /// <param name="includeDeactivated">Whether to include deactivated records in the query results</param> 
        /// <returns>List of WcfMasterTools</returns>
        public List<WcfMasterTool> FilterByPartNumberAndIssueBehavior(string partNumber, ToolControlSystem.Enums.IssueBehavior issueBehavior, bool includeDeactivated = false)
        {
            List<string> filters = new List<string>
            {
                Alias + ".PartNumber = @partNumber",
                Alias + ".IssueBehavior = @issueBehavior",
            };
            // Unless includeDeactivated is true, deactivated master tools are excluded by a
            // literal condition that needs no parameter.
            if (!includeDeactivated) {
                filters.Add( Alias + ".Deactivated = 0");
            }

            // The issueBehavior enum is passed directly as the parameter value, declared with type
            // Int.
            List<DbParameter> queryParams = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@partNumber", SqlDbType.NVarChar, partNumber),
                DalFactory.GetDbParameter("@issueBehavior", SqlDbType.Int, issueBehavior),
            };

            return Get(GetDbQuery(filters), queryParams);
        }

        /// <summary> Gets a filtered list of master tool records filtered by tool id</summary>
        /// <param name="toolId">Tool identifier</param> 
        /// <returns>WcfMasterTool object</returns>
        public WcfMasterTool GetByToolId(int toolId)
        {
            string additionalJoin = $"INNER JOIN Tools ON Tools.MasterToolID = {Alias}.Id";
            
            List<string> filters = new List<string>
            {
                "Tools.ID = @toolId"
            };

            List<DbParameter> queryParams = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId)
            };

            // FirstOrDefault returns null when no tool has the given id.
            return Get(GetDbQuery(filters, additionalJoin), queryParams)
                .FirstOrDefault();
        }

        public List<WcfMasterTool> FilterByCertificationId(int certificationId)
        {
            // The certification match sits in the join condition rather than in a filter, so null
            // is passed for the filters.
            string additionalJoin = $@"INNER JOIN MasterTools_Certifications mtc ON {Alias}.ID = mtc.MasterToolID AND mtc.CertificationID = @certificationID";
            var queryParams = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@certificationID", SqlDbType.Int, certificationId)
            };

            return Get(GetDbQuery(null, additionalJoin), queryParams);
        }

        public List<WcfMasterTool> FilterByCategoryId(int categoryId)
        {
            // Same pattern as FilterByCertificationId, here through the Categories_MasterTools
            // link table.
            string additionalJoin = $@"INNER JOIN Categories_MasterTools cmt ON {Alias}.ID = cmt.MasterToolId AND cmt.CategoryId = @categoryId";
            var queryParams = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@categoryId", SqlDbType.Int, categoryId)
            };

            return Get(GetDbQuery(null, additionalJoin), queryParams);
        }

        public List<WcfMasterTool> FilterByHasActiveInventoryAndImage()
        {
            // EXISTS tests for at least one tool without joining Tools, so each master tool gives
            // a single row however many tools reference it; a null ImageUpdated excludes the
            // master tool.
            string filters = $@"
{Alias}.ImageUpdated IS NOT NULL AND
EXISTS (SELECT 1 FROM Tools WHERE Tools.MasterToolID = {Alias}.ID)";

            // The conditions use no parameters, so null is passed as the parameter list.
            return Get(GetDbQuery(filters), null);
        }

        /// <summary>Extracts the object</summary>
        /// <param name="dr">The open datareader</param>
        /// <returns>The specific object filled with values</returns>
        public override WcfMasterTool ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            // A row with a null ID gives null and no object is built.
            if (id == null) return null;

            // IssueBehavior is stored as an int and cast to the enum. The base class's
            // UserDefinedFields decides which user-defined columns ReadUserDefinedFields reads
            // from the row.
            return new WcfMasterTool
            {
                Id = id.Value,
                Deactivated = ReadBoolean(dr, "Deactivated"),
                PartNumber = ReadString(dr, "PartNumber"),
                Description = ReadString(dr, "Description"),
                IssueBehavior = (ToolControlSystem.Enums.IssueBehavior)ReadInt(dr, "IssueBehavior"),
                ImageUpdated = ReadNullableDateTime(dr, "ImageUpdated"),
                IssueUnit = ReadNullableInt(dr, "IssueUnit"),
                ReturnVerify = ReadNullableInt(dr, "ReturnVerify"),
                IssueVerify = ReadNullableInt(dr, "IssueVerify"),
                Tag = ReadString(dr, "Tag"),
                DefaultTolerance = ReadNullableInt(dr, "DefaultTolerance"),
                RecordChildEvents = ReadBoolean(dr, "RecordChildEvents"),
                StatusOnTemplateMismatch = ReadBoolean(dr, "StatusOnTemplateMismatch"),
                UserDefinedFields = ReadUserDefinedFields(dr, UserDefinedFields)
            };
        }
    }
}
