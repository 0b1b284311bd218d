/*
 * Assembles WcfToolDisplay objects for tools by reading one main tool query and then seven
 * follow-up queries, each joining the tool row to one group of related data. GetJoinedGetters
 * creates the core tool getter. GetMultiQueryJoinedGetter then builds the sub-getters, whose join
 * conditions are written against that getter's alias, and CreateMultiQueryList pairs each group of
 * builders with an extractor. The main-query extractor adds one item per tool ID, and each
 * follow-up extractor finds that item by tool ID and fills in its part. The public filter methods
 * build WHERE filters, extra joins and parameters for Get; some run inside a wrapper that
 * temporarily adds a filtering join to the main query and to every follow-up query.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    using System;
    using System.Data;
    using System.Runtime.CompilerServices;

    using ToolControlSystem.Enums;
    using ToolControlSystem.Interfaces;

    public class WcfToolDisplayGetter : AbstractMultiQueryGetter<WcfToolDisplay>
    {
        /// <summary>
        /// Used to resolve each status row's StatusType by ID in ExtractFromDataReader_Statuses;
        /// filled in the constructor and never reassigned.
        /// </summary>
        private readonly List<WcfStatusType> mStatusTypes;
        /// <summary>
        /// Used to resolve each maintenance's Type by MaintenanceTypeId in
        /// ExtractFromDataReader_Maintenances.
        /// </summary>
        private readonly List<WcfMaintenanceType> mMaintenanceTypes;

        /// <summary>
        /// Core tool getter, assigned only in GetJoinedGetters. Table, PrimaryKey, the ID helpers
        /// and every join condition in this class read it, so none of them work before that method
        /// has run.
        /// </summary>
        private WcfToolGetter mWcfToolGetter;
        /// <summary>
        /// Selects only the tool columns and adds no joins; it heads every follow-up query so that
        /// each row carries the tool ID that GetCurrentItem looks up.
        /// </summary>
        private IQueryBuilder mSimpleToolGetter;
        /// <summary>
        /// Non-null only while IncludeIssuedToolJoinInMultiQueriesWrapper is running; the
        /// MultiQueries getter checks it to decide whether to rebuild the query list.
        /// </summary>
        private IQueryBuilder mIssuedToolFilterGetter;
        private WcfIssuedToolDisplayGetter mWcfIssuedToolDisplayGetter;
        private WcfMasterToolGetter mWcfMasterToolGetter;
        private WcfLocationGetter mWcfLocationGetter;
        private WcfToolStatusGetter mWcfToolStatusGetter;
        private WcfUnitGetter mWcfUnitGetter;
        private WcfToolMaintenanceGetter mWcfToolMaintenanceGetter;
        private WcfMasterMaintenanceGetter mWcfMasterMaintenanceGetter;
        private WcfPocketGetter mWcfPocketGetter;
        /// <summary>
        /// Joined through the tool status getter's EmployeeID, so it yields the employee on each
        /// status row rather than one tied to the tool itself.
        /// </summary>
        private WcfEmployeeGetter mWcfToolStatusEmployeeGetter;
        private WcfCompartmentGetter mWcfCompartmentGetter;
        /// <summary>
        /// Non-null only while IncludeCompartmentJoinInMultiQueriesWrapper is running.
        /// </summary>
        private IQueryBuilder mCompartmentFilterGetter;
        private AssignedToolsGetter mAssignedToolsGetter;

        /// <summary>
        /// List returned by MultiQueries when neither filter getter is set; it is the one built by
        /// GetMultiQueryJoinedGetter while both filter fields were still null.
        /// </summary>
        private List<MultiQuery> mMultiQueries;

        protected override List<string> ColumnNames { get; } = new List<string>();

        public WcfToolDisplayGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, List<WcfStatusType> statusTypes = null, List<WcfMaintenanceType> maintenanceTypes = null)
            : base(dbConnection, udfCache)
        {
            // A non-null argument is used as given with no query; only a null argument makes the
            // constructor load every type from the database.
            this.mStatusTypes = statusTypes ??
                                new WcfStatusTypeGetter(dbConnection).GetAll();
            this.mMaintenanceTypes = maintenanceTypes ??
                                new WcfMaintenanceTypeGetter(dbConnection).GetAll();
        }

        /// <summary>
        /// These overrides take the tool getter's table, alias and key, so the whole display is
        /// keyed and ordered as a tool.
        /// </summary>
        public override string Table => this.mWcfToolGetter.Table;
        protected override string LocalAlias => "td";
        protected override string TableWithAlias => this.Table + " AS " + this.mWcfToolGetter.Alias;
        internal override string PrimaryKey => this.mWcfToolGetter.PrimaryKey;

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return this.mWcfToolGetter.GetPrimaryKeyFilters(key);
        }

        /// <summary>
        /// The tool ID is the key that the follow-up extractors use to find the item in the
        /// dictionary.
        /// </summary>
        protected override int GetPrimaryKey(WcfToolDisplay item)
        {
            return item.Tool.ID;
        }

        public override int GetMaxId()
        {
            return this.mWcfToolGetter.GetMaxId();
        }

        public override int GetNextAvailableLocalId()
        {
            return this.mWcfToolGetter.GetNextAvailableLocalId();
        }

        #region HomeLocationPath
        /// <summary>
        /// Each suffix is appended to this getter's Alias, which gives the joined copies of
        /// LocationsClosure and Locations names that differ from each other and from the tool
        /// alias.
        /// </summary>
        private string LocClosurePathAlias => this.Alias + "_lcp";
        private string LocPathAlias => this.Alias + "_lp";
        private string LocClosureNotIncludedPathAlias => this.Alias + "_lcnip";

        private string HomeLocationPathSelects => $@"
            {LocPathAlias}.Name AS {Alias}_HomeLocationPath,
            {LocClosurePathAlias}.Depth AS {Alias}_HomeLocationPathDepth";

        /// <summary>
        /// Joins one closure row for each ancestor of the tool's home location. An ancestor is
        /// dropped when it is also a strict ancestor (Depth &gt; 0) of the tool's device location,
        /// so the path climbs no higher than the device location. The left joins mean a tool with
        /// no closure rows still returns one row with null path columns.
        /// </summary>
        private string HomeLocationPathJoins => $@"
            LEFT JOIN LocationsClosure AS {LocClosurePathAlias}
                ON {LocClosurePathAlias}.Descendant = {mWcfToolGetter.Alias}.HomeLocationId AND NOT EXISTS 
                        (   SELECT 1 FROM LocationsClosure {LocClosureNotIncludedPathAlias} 
                            WHERE   {LocClosureNotIncludedPathAlias}.Ancestor = {LocClosurePathAlias}.Ancestor
                                    AND {LocClosureNotIncludedPathAlias}.Descendant = {mWcfToolGetter.Alias}.DeviceLocationId
                                    AND {LocClosureNotIncludedPathAlias}.Depth > 0   )
            LEFT JOIN Locations AS {LocPathAlias} ON {LocPathAlias}.Id = {LocClosurePathAlias}.Ancestor";

        private IQueryBuilder GetHomeLocationPathJoinedGetter() => new BasicQueryBuilder(HomeLocationPathJoins, HomeLocationPathSelects, null);

        /// <summary>
        /// Builds the home location path from several rows of one tool, which arrive in ascending
        /// depth order because of the follow-up query's OrderByOverride. The first row seeds the
        /// path with the home location's own name, and each later row prepends its ancestor name
        /// only when its depth equals the current segment count. For example, rows of depth 0, 1
        /// and 2 with names Bin, Shelf and Room give "Bin", then "Shelf/Bin", then
        /// "Room/Shelf/Bin". If a depth is missing, the count never matches again and the path
        /// stops growing.
        /// </summary>
        private void HomeLocationPathExtractor(DbDataReader dr, WcfToolDisplay currentItem)
        {
            var path = ReadString(dr, "HomeLocationPath");
            // The seed step uses currentItem.HomeLocation, so ExtractFromDataReader_LocationInfo
            // must set HomeLocation before calling this method.
            if (string.IsNullOrWhiteSpace(currentItem.HomeLocationPath))
            {
                currentItem.HomeLocationPath = currentItem.HomeLocation.Name;
                return;
            }

            if (path == null)
            {
                return;
            }

            // The number of '/'-separated segments equals the depth of the next ancestor that may
            // be prepended.
            var pathDepth = currentItem.HomeLocationPath.Split('/').Count();
            if (ReadInt(dr, "HomeLocationPathDepth") != pathDepth)
            {
                return;
            }
            
            currentItem.HomeLocationPath = $"{path}{'/'}{currentItem.HomeLocationPath}";
        }
        #endregion

        #region ParentDescriptionAlias
        private string ToolParentChildAlias => this.Alias + "_tpc";
        private string ParentToolAlias => this.Alias + "_pt";
        private string ParentMasterToolAlias => this.Alias + "_pmt";
        private string TopParentToolAlias => this.Alias + "_tpt";

        private string ParentDescriptionSelects => $@"
            {ParentMasterToolAlias}.PartNumber AS {Alias}_ParentPartNumber,
            {ParentMasterToolAlias}.Description AS {Alias}_ParentDescription";

        /// <summary>
        /// Finds the tool's parent through ToolsParentChild and takes its part number and
        /// description from the parent's master tool. The top parent is joined here only so that
        /// the pocket getter's join condition can use its PocketId. This builder must therefore
        /// come before mWcfPocketGetter in the same query.
        /// </summary>
        private string ParentDescriptionJoins => $@"
            LEFT JOIN ToolsParentChild as {ToolParentChildAlias} ON {ToolParentChildAlias}.ChildId = {mWcfToolGetter.Alias}.ID
            LEFT JOIN Tools AS {ParentToolAlias} ON {ParentToolAlias}.ID = {ToolParentChildAlias}.ParentId
            LEFT JOIN MasterTools AS {ParentMasterToolAlias} ON {ParentMasterToolAlias}.ID = {ParentToolAlias}.MasterToolID
            LEFT JOIN Tools AS {TopParentToolAlias} ON {TopParentToolAlias}.ID = {ToolParentChildAlias}.TopParentId";

        private IQueryBuilder GetParentDescriptionJoinedGetter() => new BasicQueryBuilder(ParentDescriptionJoins, ParentDescriptionSelects, null);

        /// <summary>
        /// Gives "part number / description", for example "A-100 / Wrench", or null when the tool
        /// has no parent row or the parent has no master tool part number.
        /// </summary>
        private string ParentDescriptionExtractor(DbDataReader dr)
        {
            var partNumber = ReadString(dr, "ParentPartNumber");
            if (partNumber == null)
            {
                return null;
            }

            return $"{partNumber} / {ReadString(dr, "ParentDescription")}";
        }

        #endregion
        
        #region StatusTypeSupportedDevices

        private string DeviceLocationAlias => Alias + "_dl";
        private string DeviceAlias => Alias + "_d";

        /// <summary>
        /// IsDevice is 1 when a Devices row refers to this tool, otherwise 0.
        /// </summary>
        private string StatusTypeSupportedDevicesSelects => $@"
	        {DeviceLocationAlias}.LocationType as {Alias}_DeviceLocationType,
	        CASE WHEN {DeviceAlias}.ToolID IS NOT NULL THEN 1 ELSE 0 END as {Alias}_IsDevice";

        /// <summary>
        /// The inner join on the device location keeps only tools whose DeviceLocationID matches a
        /// Locations row. A tool without a match has no row in the location query, so that query
        /// sets none of its location fields.
        /// </summary>
        private string StatusTypeSupportedDevicesJoins => $@"
	        INNER JOIN Locations as {DeviceLocationAlias} ON {DeviceLocationAlias}.ID = {this.mWcfToolGetter.Alias}.DeviceLocationID
	        LEFT JOIN Devices as {DeviceAlias} ON {DeviceAlias}.ToolID = {this.mWcfToolGetter.Alias}.ID";

        private IQueryBuilder GetStatusTypeSupportedDevicesJoinedGetter() => new BasicQueryBuilder(StatusTypeSupportedDevicesJoins, StatusTypeSupportedDevicesSelects, null);

        private StatusTypeSupportedDevices StatusTypeSupportDevicesExtractor(DbDataReader dr)
        {
            // Converts the stored integer location type to LocationTypes and passes it, together
            // with the device flag, to the extension method that chooses the supported status set.
            return LocationTypesExtensionMethods.GetStatusTypeSupportedDevices((LocationTypes)ReadInt(dr, "DeviceLocationType"), ReadInt(dr, "IsDevice") != 0);
        }

        #endregion

        /// <summary>
        /// Runs before the follow-up builders are created, since every sub-getter's join condition
        /// reads mWcfToolGetter.Alias.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            this.mWcfToolGetter = new WcfToolGetter(this.mDbConnection, this.Alias);
            return new List<IQueryBuilder>() { this.mWcfToolGetter };
        }

        protected override List<MultiQuery> MultiQueries
        {
            // While a filter wrapper is active, the list is rebuilt so that the current filter
            // builders appear in each follow-up query; otherwise the cached list is used.
            get
            {
                if (this.mIssuedToolFilterGetter != null || this.mCompartmentFilterGetter != null)
                {
                    return this.CreateMultiQueryList();
                }

                return this.mMultiQueries;
            }
            set => this.mMultiQueries = value;
        }

        /// <summary>
        /// Creation order matters because some join conditions use another sub-getter's alias. The
        /// unit getter needs the master tool getter, the status employee getter needs the tool
        /// status getter, and the master maintenance getter needs the tool maintenance getter.
        /// Every other sub-getter joins on the tool alias.
        /// </summary>
        protected override List<MultiQuery> GetMultiQueryJoinedGetter()
        {
            this.mSimpleToolGetter = new BasicQueryBuilder(joinToParent: null, selects: this.mWcfToolGetter.SelectsGet(null), joins: null);

            this.mWcfIssuedToolDisplayGetter = new WcfIssuedToolDisplayGetter(this.mDbConnection, this.Alias, $"ToolID = {this.mWcfToolGetter.Alias}.ID");
            this.mWcfLocationGetter = new WcfLocationGetter(this.mDbConnection, this.Alias, $"Id = {this.mWcfToolGetter.Alias}.HomeLocationID");
            this.mWcfMasterToolGetter = new WcfMasterToolGetter(this.mDbConnection, this.mUserDefinedFieldCache, this.Alias, $"ID = {this.mWcfToolGetter.Alias}.MasterToolID");
            this.mWcfUnitGetter = new WcfUnitGetter(this.mDbConnection, this.Alias, $"ID = {this.mWcfMasterToolGetter.Alias}.IssueUnit");
            // Matches the tool's own pocket or the pocket of its top kit parent. The second
            // alternative depends on the top-parent join from the parent description builder
            // coming earlier in the same query.
            this.mWcfPocketGetter = new WcfPocketGetter(this.mDbConnection, this.Alias, $"ID = {this.mWcfToolGetter.Alias}.PocketID OR {FormatAlias(this.Alias, WcfPocketGetter.StaticLocalAlias)}.ID = {TopParentToolAlias}.PocketId");
            this.mWcfToolStatusGetter = new WcfToolStatusGetter(this.mDbConnection, this.Alias, $"ToolID = {this.mWcfToolGetter.Alias}.ID");
            this.mWcfToolStatusEmployeeGetter = new WcfEmployeeGetter(this.mDbConnection, this.Alias, $"ID = {this.mWcfToolStatusGetter.Alias}.EmployeeID");
            this.mWcfToolMaintenanceGetter = new WcfToolMaintenanceGetter(this.mDbConnection, Alias, $"ToolID = {this.mWcfToolGetter.Alias}.ID");
            this.mWcfMasterMaintenanceGetter = new WcfMasterMaintenanceGetter(this.mDbConnection, this.Alias, $"ID = {this.mWcfToolMaintenanceGetter.Alias}.MasterMaintenanceID");
            this.mWcfCompartmentGetter = new WcfCompartmentGetter(this.mDbConnection, this.Alias, $"ToolID = {this.mWcfToolGetter.Alias}.ID");
            this.mAssignedToolsGetter = new AssignedToolsGetter(this.mDbConnection, this.Alias, $"ToolId = {this.mWcfToolGetter.Alias}.ID");
            return this.CreateMultiQueryList();
        }

        /// <summary>
        /// Each query starts with mSimpleToolGetter so that its rows can be matched to items by
        /// tool ID. The first query joins the full issued-tool display and compartment getters
        /// itself and leaves out the filter builders; the other six include both filter fields as
        /// they are when the list is built. Each extractor receives the tuple of reader, item
        /// dictionary and last item.
        /// </summary>
        private List<MultiQuery> CreateMultiQueryList()
        {
            var multiqueries = new List<MultiQuery>();

            multiqueries.Add(new MultiQuery() { JoinedGetters = new List<IQueryBuilder>() { this.mSimpleToolGetter, this.mWcfIssuedToolDisplayGetter, this.mWcfCompartmentGetter }, Extractor = x => this.ExtractFromDataReader_IssuedToolAndCompartment(x.Item1, x.Item2, x.Item3) });
            // The depth ordering within each tool is what HomeLocationPathExtractor needs to
            // prepend ancestors nearest first.
            multiqueries.Add(new MultiQuery()
            {
                JoinedGetters = new List<IQueryBuilder>()
                        {
                            this.mSimpleToolGetter,
                            this.mIssuedToolFilterGetter,
                            this.mCompartmentFilterGetter,
                            this.mWcfLocationGetter,
                            this.GetHomeLocationPathJoinedGetter(),
                            this.GetStatusTypeSupportedDevicesJoinedGetter()
                        },
                Extractor = x => this.ExtractFromDataReader_LocationInfo(x.Item1, x.Item2, x.Item3),
                OrderByOverride = $"ORDER BY {this.mWcfToolGetter.Alias}_ID, {this.Alias}_HomeLocationPathDepth"
            });
            multiqueries.Add(new MultiQuery() { JoinedGetters = new List<IQueryBuilder>() { this.mSimpleToolGetter, this.mIssuedToolFilterGetter, this.mCompartmentFilterGetter, this.mWcfMasterToolGetter, this.mWcfUnitGetter }, Extractor = x => this.ExtractFromDataReader_MasterTool(x.Item1, x.Item2, x.Item3) });
            multiqueries.Add(new MultiQuery() { JoinedGetters = new List<IQueryBuilder>() { this.mSimpleToolGetter, this.mIssuedToolFilterGetter, this.mCompartmentFilterGetter, this.GetParentDescriptionJoinedGetter(), this.mWcfPocketGetter }, Extractor = x => this.ExtractFromDataReader_KitAndPocket(x.Item1, x.Item2, x.Item3) });
            multiqueries.Add(new MultiQuery() { JoinedGetters = new List<IQueryBuilder>() { this.mSimpleToolGetter, this.mIssuedToolFilterGetter, this.mCompartmentFilterGetter, this.mWcfToolStatusGetter, this.mWcfToolStatusEmployeeGetter }, Extractor = x => this.ExtractFromDataReader_Statuses(x.Item1, x.Item2, x.Item3) });
            multiqueries.Add(new MultiQuery() { JoinedGetters = new List<IQueryBuilder>() { this.mSimpleToolGetter, this.mIssuedToolFilterGetter, this.mCompartmentFilterGetter, this.mWcfToolMaintenanceGetter, this.mWcfMasterMaintenanceGetter }, Extractor = x => this.ExtractFromDataReader_Maintenances(x.Item1, x.Item2, x.Item3) });
            multiqueries.Add(new MultiQuery() { JoinedGetters = new List<IQueryBuilder>() { this.mSimpleToolGetter, this.mIssuedToolFilterGetter, this.mCompartmentFilterGetter, this.mAssignedToolsGetter }, Extractor = x => this.ExtractFromDataReader_AssignedEmployeeIds(x.Item1, x.Item2, x.Item3) });

            return multiqueries;
        }

        /// <summary>
        /// Ordering by tool ID keeps all rows of one tool next to each other, which the lastItem
        /// comparison in the extractors relies on.
        /// </summary>
        protected override string OrderBy => $"ORDER BY {this.mWcfToolGetter.Alias}_ID";

        /// <summary>
        /// Builds the issued-tool filter join from the current tool getter and adds it to the main
        /// query's JoinedGetters. Setting the field also makes MultiQueries put it into every
        /// follow-up query. The finally block removes the builder and clears the field, even when
        /// the query throws, so later calls on this instance run without it.
        /// </summary>
        private List<WcfToolDisplay> IncludeIssuedToolJoinInMultiQueriesWrapper(Func<List<WcfToolDisplay>> getter)
        {
            try
            {
                this.mIssuedToolFilterGetter =
                    this.mWcfIssuedToolDisplayGetter.GetIssuedToolQueryBuilderForFiltering(this.mWcfToolGetter);
                this.JoinedGetters.Add(this.mIssuedToolFilterGetter);

                return getter.Invoke();
            }
            finally
            {
                if (this.mIssuedToolFilterGetter != null)
                {
                    this.JoinedGetters.Remove(this.mIssuedToolFilterGetter);
                    this.mIssuedToolFilterGetter = null;
                }
            }
        }

        /// <summary>
        /// Same pattern as the issued-tool wrapper, but for the compartment filter join built by
        /// the compartment getter.
        /// </summary>
        private List<WcfToolDisplay> IncludeCompartmentJoinInMultiQueriesWrapper(Func<List<WcfToolDisplay>> getter)
        {
            try
            {
                this.mCompartmentFilterGetter =
                    this.mWcfCompartmentGetter.GetCompartmentQueryBuilderForFiltering();
                this.JoinedGetters.Add(this.mCompartmentFilterGetter);

                return getter.Invoke();
            }
            finally
            {
                if (this.mCompartmentFilterGetter != null)
                {
                    this.JoinedGetters.Remove(this.mCompartmentFilterGetter);
                    this.mCompartmentFilterGetter = null;
                }
            }
        }

        public List<WcfToolDisplay> FilterByTrackingId(int trackingId)
        {
            // The in-process join and tracking filter go only into the main query; this method
            // does not use a wrapper.
            WcfToolInProcessGetter toolInProcessGetter = new WcfToolInProcessGetter(this.mDbConnection, this.Alias);

            return this.Get(this.GetDbQuery($"{toolInProcessGetter.Alias}.TrackingID = @trackingId", $"{toolInProcessGetter.LeftJoin}.ToolID = {this.mWcfToolGetter.Alias}.ID"), new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@trackingId", SqlDbType.Int, trackingId)
            });
        }
        
        /// <summary>
        /// The in-process table is left-joined, so tools with no in-process row also pass the two
        /// IS NULL checks. The result is tools issued to the employee that have no compartment or
        /// destination recorded.
        /// </summary>
        public List<WcfToolDisplay> FilterByIssuedToEmployeeAndDropOffCandidate(int includedEmployeeId)
        {
            return this.IncludeIssuedToolJoinInMultiQueriesWrapper(() =>
            {
                WcfToolInProcessGetter toolInProcessGetter = new WcfToolInProcessGetter(this.mDbConnection, this.Alias);

                List<string> filters = new List<string>()
                {
                    $"{this.mWcfIssuedToolDisplayGetter.WcfIssuedToolGetter.Alias}.EmployeeID = @includedEmployeeId",
                    $"{toolInProcessGetter.Alias}.Compartment IS NULL",
                    $"{toolInProcessGetter.Alias}.DestLocationID IS NULL"
                };
                // The filters refer to the issued-tool getter's alias, so this method relies on
                // the wrapper having added the issued-tool filter join.
                string addlJoins = $"{toolInProcessGetter.LeftJoin}.ToolID = {this.mWcfToolGetter.Alias}.ID";
                List<DbParameter> parameters = new List<DbParameter>() {
                /*(0)*/ DalFactory.GetDbParameter("@includedEmployeeId", SqlDbType.Int, includedEmployeeId)
            };

                return this.Get(this.GetDbQuery(filters, addlJoins), parameters);
            });
        }

        public List<WcfToolDisplay> FilterByIssuedToEmployee(int includedEmployeeId)
        {
            return this.IncludeIssuedToolJoinInMultiQueriesWrapper(() =>
            {
                List<string> filters = new List<string>()
                {
                    $"{this.mWcfIssuedToolDisplayGetter.WcfIssuedToolGetter.Alias}.EmployeeID = @includedEmployeeId",
                };
                List<DbParameter> parameters = new List<DbParameter>() {
                /*(0)*/ DalFactory.GetDbParameter("@includedEmployeeId", SqlDbType.Int, includedEmployeeId)
            };

                return this.Get(this.GetDbQuery(filters), parameters);
            });
        }

        /// <summary>
        /// Like FilterByIssuedToEmployeeAndDropOffCandidate, but it also keeps only tools whose
        /// home location lies under a location where permEmployeeId holds the given permission. The
        /// permission is granted either directly through an employee profile or through a group
        /// profile.
        /// </summary>
        public List<WcfToolDisplay> FilterByIssuedToEmployeeAndDropOffCandidateAndPermission(int includedEmployeeId, int permEmployeeId, Permissions permission)
        {
            return this.IncludeIssuedToolJoinInMultiQueriesWrapper(() =>
            {
                WcfToolInProcessGetter toolInProcessGetter = new WcfToolInProcessGetter(this.mDbConnection, this.Alias);

                List<string> filters = new List<string>()
                {
                    $"{this.mWcfIssuedToolDisplayGetter.WcfIssuedToolGetter.Alias}.EmployeeID = @includedEmployeeId",
                    $"{toolInProcessGetter.Alias}.Compartment IS NULL",
                    $"{toolInProcessGetter.Alias}.DestLocationID IS NULL"
                };

                // The permission enum value is formatted straight into the SQL as a Profiles
                // column name, so each Permissions member name must match a column. UNION removes
                // duplicate descendants, so a location granted both directly and through a group
                // does not duplicate tool rows.
                string permFilterJoin = $@"
                {toolInProcessGetter.LeftJoin}.ToolID = {this.mWcfToolGetter.Alias}.ID
                INNER JOIN 
                (
                    SELECT tree.Descendant FROM
                    LocationsClosure tree
                    INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
                    INNER JOIN Profiles p ON elp.ProfileId = p.ID
                    WHERE p.{permission} = 1 AND elp.EmployeeId = @permEmployeeId

                    UNION

                    SELECT tree.Descendant FROM
                    LocationsClosure tree
                    INNER JOIN Groups_Locations_Profiles glp ON glp.LocationId = tree.Ancestor
                    INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
                    INNER JOIN Profiles p ON glp.ProfileId = p.ID
                    WHERE p.{permission} = 1 AND eg.EmployeeId = @permEmployeeId
                ) perms
                ON perms.Descendant = {this.mWcfToolGetter.Alias}.HomeLocationID";

                List<DbParameter> parameters = new List<DbParameter>() {
/*(0)*/           DalFactory.GetDbParameter("@permEmployeeId", SqlDbType.Int, permEmployeeId),
/*(1)*/           DalFactory.GetDbParameter("@includedEmployeeId", SqlDbType.Int, includedEmployeeId)
            };

                return this.Get(this.GetDbQuery(filters, permFilterJoin), parameters);
            });
        }

        public List<WcfToolDisplay> FilterByActiveNotAssignedToCompartment()
        {
            return this.IncludeCompartmentJoinInMultiQueriesWrapper(() =>
            {
                // Keeps tools that are not deactivated and whose compartment filter join gives a
                // null ID.
                List<string> filters = new List<string>()
                {
                    $"{this.mWcfCompartmentGetter.Alias}.ID IS NULL",
                    $"{this.mWcfToolGetter.Alias}.Deactivated = 0"
                };

                return this.Get(this.GetDbQuery(filters), new List<DbParameter>());
            });
        }

        /// <summary>
        /// Passes null filters and parameters; the private overload creates the lists it needs.
        /// </summary>
        public List<WcfToolDisplay> FilterByLocationId(int locId, bool includeDeactivated = false)
        {
            return this.FilterByLocationId(locId, includeDeactivated, null, null);
        }

        /// <summary>
        /// Gives null when the tool is not found under the location, or when it is deactivated and
        /// includeDeactivated is false.
        /// </summary>
        public WcfToolDisplay GetByToolIdAndLocationId(int toolId, int locId, bool includeDeactivated = false)
        {
            List<string> filters = new List<string>() { $"{this.mWcfToolGetter.Alias}.ID = @toolId" };
            List<DbParameter> parameters = new List<DbParameter>() { DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId) };
            List<WcfToolDisplay> items = this.FilterByLocationId(locId, includeDeactivated, filters, parameters);
            return items.FirstOrDefault();
        }

        public List<WcfToolDisplay> FilterByMasterToolIdAndLocationId(int masterToolId, int locId, bool includeDeactivated = false)
        {
            List<string> filters = new List<string>() { $"{this.mWcfToolGetter.Alias}.MasterToolID = @masterToolId" };
            List<DbParameter> parameters = new List<DbParameter>() { DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, masterToolId) };
            return this.FilterByLocationId(locId, includeDeactivated, filters, parameters);
        }

        /// <summary>
        /// Joins Pockets under its own "_f" alias, apart from the pocket getter's alias used in the
        /// follow-up query, and matches only the tool's own PocketId, not a kit parent's pocket.
        /// </summary>
        public List<WcfToolDisplay> FilterByDrawerNumber(int drawerNumber)
        {
            string joins = $@"
                INNER JOIN Pockets AS {this.mWcfPocketGetter.Alias}_f ON
                    {this.mWcfToolGetter.Alias}.PocketId = {this.mWcfPocketGetter.Alias}_f.ID";

            List<string> filters = new List<string> { $"{this.mWcfPocketGetter.Alias}_f.Drawer = @drawerNumber" };
            List<DbParameter> parameters = new List<DbParameter> { DalFactory.GetDbParameter("@drawerNumber", SqlDbType.Int, drawerNumber) };

            return this.Get(this.GetDbQuery(filters, joins), parameters);
        }

        /// <summary>
        /// Adds to the filter and parameter lists it is given, so the callers pass new lists. A
        /// tool matches when its home location appears as a descendant of locId in
        /// LocationsClosure.
        /// </summary>
        private List<WcfToolDisplay> FilterByLocationId(int locId, bool includeDeactivated, List<string> filters, List<DbParameter> parameters)
        {
            if (!includeDeactivated)
            {
                filters = filters ?? new List<string>();
                filters.Add($"{this.mWcfToolGetter.Alias}.Deactivated = 0");
            }
            string joins = $@"
                INNER JOIN LocationsClosure AS {this.Alias}_lc ON
                    {this.Alias}_lc.Descendant = {this.mWcfToolGetter.Alias}.HomeLocationID
                    AND {this.Alias}_lc.Ancestor = @locationId";

            parameters = parameters ?? new List<DbParameter>();
            parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locId));

            return this.Get(this.GetDbQuery(filters, joins), parameters);
        }

        #region new ToolInOut
        /// <summary>
        /// Keeps tools issued to the employee when either the issue location or the tool's home
        /// location lies under the given location.
        /// </summary>
        public List<WcfToolDisplay> FilterByIssuedToEmployeeAndLocationId(int employeeId, int locationId)
        {
            return this.IncludeIssuedToolJoinInMultiQueriesWrapper(() =>
            {
                List<string> filters = new List<string>
                {
                    $"{this.mWcfIssuedToolDisplayGetter.WcfIssuedToolGetter.Alias}.EmployeeID = @includedEmployeeId",
                    $"({this.Alias}_LocationsClosure1.Ancestor IS NOT NULL OR {this.Alias}_LocationsClosure2.Ancestor IS NOT NULL)"
                }; // filter

                string addlJoins = $@"
                LEFT JOIN LocationsClosure AS {this.Alias}_LocationsClosure1 
                ON {this.Alias}_LocationsClosure1.Ancestor = @includedLocationId 
                AND {this.Alias}_LocationsClosure1.Descendant = {this.mWcfIssuedToolDisplayGetter.WcfIssuedToolGetter.Alias}.LocationID

                LEFT JOIN LocationsClosure AS {this.Alias}_LocationsClosure2 
                ON {this.Alias}_LocationsClosure2.Ancestor = @includedLocationId 
                AND {this.Alias}_LocationsClosure2.Descendant = {this.mWcfToolGetter.Alias}.HomeLocationID
                ";// addlJoins

                List<DbParameter> parameters = new List<DbParameter>
                {
                    DalFactory.GetDbParameter("@includedEmployeeId", SqlDbType.Int, employeeId),
                    DalFactory.GetDbParameter("@includedLocationId", SqlDbType.Int, locationId)
                };// params

                return this.Get(this.GetDbQuery(filters, addlJoins), parameters);
            });
        }
        #endregion

        /// <summary>
        /// Tells the base class that one item is assembled from several rows and queries, not from
        /// a single row.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads => true;

        /// <summary>
        /// Not used by this getter; items are built by the list-based overload and the per-query
        /// extractors.
        /// </summary>
        public override WcfToolDisplay ExtractFromDataReader(DbDataReader dr)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Handles main-query rows. A new item is created and added only when the row's tool ID
        /// differs from the previous item's; otherwise the previous item is returned. For example,
        /// rows with IDs 5, 5, 7 produce two items. This relies on the ordering by tool ID.
        /// </summary>
        public override WcfToolDisplay ExtractFromDataReader(DbDataReader dr, List<WcfToolDisplay> items, WcfToolDisplay lastItem)
        {
            WcfToolDisplay currentItem;

            int? id = this.mWcfToolGetter.ExtractIdFromDataReader(dr);
            if (lastItem == null || lastItem.Tool.ID != id)
            {
                currentItem = new WcfToolDisplay
                {
                    Tool = this.mWcfToolGetter.ExtractFromDataReader(dr, id),
                };

                items.Add(currentItem);
            }
            else
            {
                currentItem = lastItem;
            }

            return currentItem;
        }

        /// <summary>
        /// Reuses lastItem while the tool ID is the same and otherwise looks the item up by ID. The
        /// dictionary indexer throws when a follow-up row has a tool ID missing from the
        /// dictionary, and id.Value throws when the ID read is null.
        /// </summary>
        private WcfToolDisplay GetCurrentItem(DbDataReader dr, IDictionary<int, WcfToolDisplay> itemDictionary, WcfToolDisplay lastItem)
        {
            int? id = this.mWcfToolGetter.ExtractIdFromDataReader(dr);
            if (lastItem == null || lastItem.Tool.ID != id)
            {
                return itemDictionary[id.Value];
            }

            return lastItem;
        }

        public WcfToolDisplay ExtractFromDataReader_IssuedToolAndCompartment(DbDataReader dr, IDictionary<int, WcfToolDisplay> itemDictionary, WcfToolDisplay lastItem)
        {
            var currentItem = this.GetCurrentItem(dr, itemDictionary, lastItem);

            // Both values are assigned rather than added, so when a tool has several rows here the
            // last row's values remain.
            currentItem.IssuedTool = this.mWcfIssuedToolDisplayGetter.ExtractFromDataReader(dr);
            currentItem.Compartment = this.mWcfCompartmentGetter.ExtractFromDataReader(dr);

            return currentItem;
        }

        public WcfToolDisplay ExtractFromDataReader_LocationInfo(DbDataReader dr, IDictionary<int, WcfToolDisplay> itemDictionary, WcfToolDisplay lastItem)
        {
            var currentItem = this.GetCurrentItem(dr, itemDictionary, lastItem);

            // Runs for each ancestor row of the tool, setting the same home location and status
            // type again before the path step.
            currentItem.HomeLocation = this.mWcfLocationGetter.ExtractFromDataReader(dr);
            currentItem.SupportedStatusesType = this.StatusTypeSupportDevicesExtractor(dr);

            this.HomeLocationPathExtractor(dr, currentItem);

            return currentItem;
        }

        public WcfToolDisplay ExtractFromDataReader_MasterTool(DbDataReader dr, IDictionary<int, WcfToolDisplay> itemDictionary, WcfToolDisplay lastItem)
        {
            var currentItem = this.GetCurrentItem(dr, itemDictionary, lastItem);

            currentItem.MasterTool = this.mWcfMasterToolGetter.ExtractFromDataReader(dr);
            currentItem.IssueUnit = this.mWcfUnitGetter.ExtractFromDataReader(dr);

            return currentItem;
        }

        public WcfToolDisplay ExtractFromDataReader_KitAndPocket(DbDataReader dr, IDictionary<int, WcfToolDisplay> itemDictionary, WcfToolDisplay lastItem)
        {
            var currentItem = this.GetCurrentItem(dr, itemDictionary, lastItem);

            currentItem.Pocket = this.mWcfPocketGetter.ExtractFromDataReader(dr);
            currentItem.KitParentDescription = this.ParentDescriptionExtractor(dr);

            return currentItem;
        }

        public WcfToolDisplay ExtractFromDataReader_Statuses(DbDataReader dr, IDictionary<int, WcfToolDisplay> itemDictionary, WcfToolDisplay lastItem)
        {
            var currentItem = this.GetCurrentItem(dr, itemDictionary, lastItem);

            // A null status, meaning no joined status row, leaves Status as it was, so a tool
            // without statuses keeps a null list instead of an empty one.
            var newStatus = this.mWcfToolStatusGetter.ExtractFromDataReader(dr);
            if (newStatus != null)
            {
                if (currentItem.Status == null)
                {
                    currentItem.Status = new List<WcfToolStatusDisplay>();
                }

                currentItem.Status.Add(new WcfToolStatusDisplay()
                {
                    ToolStatus = newStatus,
                    StatusType = this.mStatusTypes.GetById(newStatus.StatusID),
                    Employee = this.mWcfToolStatusEmployeeGetter.ExtractFromDataReader(dr)
                });
            }

            return currentItem;
        }

        public WcfToolDisplay ExtractFromDataReader_Maintenances(DbDataReader dr, IDictionary<int, WcfToolDisplay> itemDictionary, WcfToolDisplay lastItem)
        {
            var currentItem = this.GetCurrentItem(dr, itemDictionary, lastItem);

            // The master maintenance row decides whether anything is added; the tool maintenance
            // read here goes into the same entry.
            var newMasterMaintenance = this.mWcfMasterMaintenanceGetter.ExtractFromDataReader(dr);
            if (newMasterMaintenance != null)
            {
                var newMaintenance = this.mWcfToolMaintenanceGetter.ExtractFromDataReader(dr);
                if (currentItem.Maintenance == null)
                {
                    currentItem.Maintenance = new List<WcfToolMaintenanceDisplay>();
                }

                currentItem.Maintenance.Add(new WcfToolMaintenanceDisplay()
                {
                    MasterMaintenance = newMasterMaintenance,
                    ToolMaintenance = newMaintenance,
                    Type = this.mMaintenanceTypes.GetById(newMasterMaintenance.MaintenanceTypeId)
                });
            }

            return currentItem;
        }

        public WcfToolDisplay ExtractFromDataReader_AssignedEmployeeIds(DbDataReader dr, IDictionary<int, WcfToolDisplay> itemDictionary, WcfToolDisplay lastItem)
        {
            var currentItem = this.GetCurrentItem(dr, itemDictionary, lastItem);

            // Each assignment row adds its Id2 as an employee ID; a tool with no rows keeps a null
            // list.
            var newWcfIdRelation = this.mAssignedToolsGetter.ExtractFromDataReader(dr);
            if (newWcfIdRelation != null)
            {
                if (currentItem.AssignedEmployeeIds == null)
                {
                    currentItem.AssignedEmployeeIds = new List<int>();
                }

                currentItem.AssignedEmployeeIds.Add(newWcfIdRelation.Id2);
            }

            return currentItem;
        }
    }
}
