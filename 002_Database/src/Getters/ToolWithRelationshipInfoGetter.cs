/*
 * Loads tools together with whether each is issued, whether it has maintenance and status records,
 * its parent link and its child links. The tool getter is built first in GetJoinedGetters, and
 * nearly every other member reads its alias, table or key, so that method must run before the
 * others. The main query left-joins issued-tool display and both parent/child directions, so one
 * tool can span several rows, which are merged in row order. Two more queries then set the
 * maintenance and status flags on tools already built. Filter-only joins for issued and master
 * tools are attached on demand, and each comes with an undo action that detaches it again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Database.DataObjects;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;
using static Database.Getters.WcfIssuedToolDisplayGetter;

namespace Database.Getters
{
    public class ToolWithRelationshipInfoGetter : AbstractMultiQueryGetter<ToolWithRelationshipInfo>
    {
        /// <summary>
        /// Created in GetJoinedGetters; Table, PrimaryKey, key filters, id helpers, OrderBy and
        /// every join condition below dereference it.
        /// </summary>
        private WcfToolGetter mWcfToolGetter;
        private WcfIssuedToolDisplayGetter mWcfIssuedToolDisplayGetter;
        /// <summary>
        /// Non-null only while an issued-tool filter join is attached to the multi-queries; cleared
        /// again by the undo action.
        /// </summary>
        private IQueryBuilder mIssuedToolFilterGetter;
        private WcfToolStatusGetter mWcfToolStatusGetter;
        private WcfToolMaintenanceGetter mWcfToolMaintenanceGetter;
        /// <summary>
        /// Parent and child use the same getter type with different aliases: the parent getter
        /// matches rows whose ChildID is this tool, and the child getter matches rows whose
        /// ParentID is this tool.
        /// </summary>
        private WcfToolsParentChildGetter mWcfToolsParentGetter;
        private WcfToolsParentChildGetter mWcfToolsChildGetter;
        /// <summary>
        /// Created lazily by IncludeMasterToolsFilteringGetter and set back to null by its cleanup,
        /// so it is null outside a master-tool filtered query.
        /// </summary>
        private WcfMasterToolGetter mWcfMasterToolGetter;

        /// <summary>
        /// Holds no columns of its own; the joined getters supply everything the extractors read.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>();

        public ToolWithRelationshipInfoGetter(DbConnection dbConnection)
            : base(dbConnection)
        {
        }

        public override string Table => mWcfToolGetter.Table;

        protected override string LocalAlias => "twr";

        // Because Tools table has a column named Description, which
        // conflicts with DropDowns_Lang.Description when joining
        // from the Tool table, need to override this function to select
        // the same columns as Tool table in order to distinguish them.
        protected override string TableWithAlias => Table + " AS " + mWcfToolGetter.Alias;

        internal override string PrimaryKey => mWcfToolGetter.PrimaryKey;

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) => mWcfToolGetter.GetPrimaryKeyFilters(key);

        protected override int GetPrimaryKey(ToolWithRelationshipInfo item) => item.Tool.ID;

        public override int GetMaxId() => mWcfToolGetter.GetMaxId();

        public override int GetNextAvailableLocalId() => mWcfToolGetter.GetNextAvailableLocalId();

        /// <summary>
        /// Builds the getters joined to the main tool query, all keyed on the tool's ID, and keeps
        /// references so the extractors can read their columns from the same rows.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfToolGetter = new WcfToolGetter(mDbConnection, Alias);
            mWcfIssuedToolDisplayGetter = new WcfIssuedToolDisplayGetter(
                mDbConnection,
                Alias,
                "ToolID = " + mWcfToolGetter.Alias + ".ID"
            );
            mWcfToolsParentGetter = new WcfToolsParentChildGetter(
                mDbConnection,
                inheritedAlias: Alias + "_parent",
                leftJoinToParent: "ChildID = " + mWcfToolGetter.Alias + ".ID"
            );
            mWcfToolsChildGetter = new WcfToolsParentChildGetter(
                mDbConnection,
                inheritedAlias: Alias + "_child",
                leftJoinToParent: "ParentID = " + mWcfToolGetter.Alias + ".ID"
            );
            return new List<IQueryBuilder>
            {
                mWcfToolGetter,
                mWcfIssuedToolDisplayGetter,
                mWcfToolsParentGetter,
                mWcfToolsChildGetter,
            };
        }

        /// <summary>
        /// Depends on mWcfToolGetter already existing, because both join conditions use its alias.
        /// Each MultiQuery pairs the tool getter with one extra table, and its extractor sets a
        /// single flag on tools the main query has already built.
        /// </summary>
        protected override List<MultiQuery> GetMultiQueryJoinedGetter()
        {
            mWcfToolStatusGetter = new WcfToolStatusGetter(
                mDbConnection,
                Alias,
                "ToolID = " + mWcfToolGetter.Alias + ".ID"
            );
            mWcfToolMaintenanceGetter = new WcfToolMaintenanceGetter(
                mDbConnection,
                Alias,
                "ToolID = " + mWcfToolGetter.Alias + ".ID"
            );
            return new List<MultiQuery>
            {
                new MultiQuery
                {
                    JoinedGetters = new List<IQueryBuilder>
                    {
                        mWcfToolGetter,
                        mWcfToolMaintenanceGetter,
                    },
                    Extractor = x => ExtractFromDataReader_HasMaintenances(x.Item1, x.Item2, x.Item3),
                    OrderByOverride = null,
                },
                new MultiQuery
                {
                    JoinedGetters = new List<IQueryBuilder>{
                        mWcfToolGetter,
                        mWcfToolStatusGetter,
                    },
                    Extractor = x => ExtractFromDataReader_HasStatus(x.Item1, x.Item2, x.Item3),
                    OrderByOverride = null,
                },
            };
        }

        /// <summary>
        /// Sorting by tool ID keeps all rows of one tool adjacent, and the extractors rely on that
        /// to merge consecutive rows into one item.
        /// </summary>
        protected override string OrderBy => "ORDER BY " + mWcfToolGetter.Alias + "_ID";

        /// <summary>
        /// Attaches the master tool getter to the main joins and to every multi-query, then returns
        /// an action that detaches it. If the getter is already attached, it returns null, so only
        /// the first caller receives the cleanup.
        /// </summary>
        private Action IncludeMasterToolsFilteringGetter()
        {
            if (mWcfMasterToolGetter == null)
            {
                mWcfMasterToolGetter = new WcfMasterToolGetter(
                    mDbConnection,
                    udfCache: null,
                    inheritedAlias: Alias,
                    leftJoinToParent: "ID = " + mWcfToolGetter.Alias + ".MasterToolID"
                );
                JoinedGetters.Add(mWcfMasterToolGetter);
                MultiQueries.ForEach(q=> q.JoinedGetters.Add(mWcfMasterToolGetter));
                return () =>
                {
                    if (mWcfMasterToolGetter != null)
                    {
                        JoinedGetters.Remove(mWcfMasterToolGetter);
                        MultiQueries.ForEach(q => q.JoinedGetters.Remove(mWcfMasterToolGetter));
                        mWcfMasterToolGetter = null;
                    }
                };
            }
            return null;
        }

        /// <summary>
        /// Same pattern as the master-tool version, but the filtering builder is added only to the
        /// multi-queries' join lists, not to JoinedGetters. It returns null when already attached.
        /// </summary>
        private Action IncludeIssuedToolsFilteringGetter()
        {
            if (mIssuedToolFilterGetter == null)
            {
                mIssuedToolFilterGetter = mWcfIssuedToolDisplayGetter.GetIssuedToolQueryBuilderForFiltering(
                    mWcfToolGetter
                );
                MultiQueries.ForEach(q => q.JoinedGetters.Add(mIssuedToolFilterGetter));
                return () =>
                {
                    if (mIssuedToolFilterGetter != null)
                    {
                        MultiQueries.ForEach(q => q.JoinedGetters.Remove(mIssuedToolFilterGetter));
                        mIssuedToolFilterGetter = null;
                    }
                };
            }
            return null;
        }

        // Parameterized query does not allow an item to be parameterized for performing
        // the following query:
        // FROM A JOIN B ON ...JOIN C ON ...
        // WHERE A.SerialNumber IN @serialNumbers
        // For every join table, need to add INNER JOIN 
        // But we already have the joined tables in join getters created for GetAll.
        // Therefore can't create new items for INNER JOIN unless the underlying query 
        // is directly manipulable.
        // We will deal with it by creating the joined getters right before GetAll, and remove them from the
        // join getter list after the call. 
        // There is a bit more work we need to do for filtering by extended filtering: all entries in issuedtool and the issuedtool itself would 
        // have be optional so that when tools are all back, the filtering can still find the tool itself.
        private (List<ToolWithRelationshipInfo> items, int count) IncludeIssuedToolsFilteringGetterWrapper(Func<(List<ToolWithRelationshipInfo> items, int count)> getter)
        {
            // The try/finally detaches the issued-tool filter join even when the query throws, so
            // a later query does not inherit the extra join.
            Action removeIncludeIssuedToolsFilteringGetter = null;
            try
            {
                removeIncludeIssuedToolsFilteringGetter = IncludeIssuedToolsFilteringGetter();
                return getter();
            }
            finally
            {
                removeIncludeIssuedToolsFilteringGetter?.Invoke();
            }
        }


        /// <summary>
        /// Routes an extended filter by its first path segment. The matching getter is attached
        /// first, because the master-tool handler dereferences mWcfMasterToolGetter, which exists
        /// only after it is included. The rest of the path is then delegated to that getter.
        /// Unknown roots yield null.
        /// </summary>
        internal override Action GetExtendedFilteringHandler(string parameterRoot, List<string> parameterResidualPath, string filterValue, List<string> filters, List<DbParameter> parameters, List<string> additionalJoins, List<Action> cleanupTasks)
        {
            switch(parameterRoot)
            {
                case "issuedtool":
                    cleanupTasks.Add(IncludeIssuedToolsFilteringGetter());
                    return mWcfIssuedToolDisplayGetter.GetExtendedFilteringHandler(parameterResidualPath, filterValue, filters, parameters, additionalJoins, cleanupTasks);
                case "mastertool":
                    cleanupTasks.Add(IncludeMasterToolsFilteringGetter());
                    return mWcfMasterToolGetter.GetExtendedFilteringHandler(parameterResidualPath, filterValue, filters, parameters, additionalJoins, cleanupTasks);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Each non-null argument adds one clause and its parameter to the lists handed to GetAll,
        /// and arguments left null add nothing. The total match count comes back through count,
        /// alongside the page selected by offset and limit.
        /// </summary>
        public List<ToolWithRelationshipInfo> FilterBy(
            int offset,
            int limit,
            out int count,
            string customerId = null,
            string serialNumber = null,
            string user01 = null,
            string user02 = null,
            string tag = null,
            int? colorTag = null,
            int? locationId = null,
            bool? isIssued = null,
            List<KeyValuePair<string, string>> extendedFiltering = null
        )
        {
            var additionalJoins = new List<string>();
            var filters = new List<string>();
            var parameters = new List<DbParameter>();

            // If we're filtering based on location, we need to have the query include
            // all the descendants of that location, which we can have by inner-joining
            // LocationsClosure and filtering to where any any of the locations queried
            // are ancestors (which we can always test positively since they're descendants
            // of themselves).
            // Don't consider any filter if we're at the root node.
            if (locationId.HasValue && locationId != EventLog.ROOT_LOCATION_ID)
            {
                // Example: for locationId 12, a tool whose HomeLocationID is 15 matches when
                // LocationsClosure holds a row with Ancestor 12 and Descendant 15.
                additionalJoins.Add("INNER JOIN LocationsClosure as " + Alias + "_lc ON " + Alias +
                    "_lc.Descendant = " + mWcfToolGetter.Alias + ".HomeLocationID");
                filters.Add(Alias + "_lc.Ancestor = @locationId");
                parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
            }
            if (customerId != null)
            {
                filters.Add(mWcfToolGetter.Alias + ".CustomerID = @customerId");
                parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId));
            }
            if (serialNumber != null)
            {
                filters.Add(mWcfToolGetter.Alias + ".SerialNumber = @serialNumber");
                parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.NVarChar, serialNumber));
            }
            if (user01 != null)
            {
                filters.Add(mWcfToolGetter.Alias + ".User01 = @user01");
                parameters.Add(DalFactory.GetDbParameter("@user01", SqlDbType.NVarChar, user01));
            }
            if (user02 != null)
            {
                filters.Add(mWcfToolGetter.Alias + ".User02 = @user02");
                parameters.Add(DalFactory.GetDbParameter("@user02", SqlDbType.NVarChar, user02));
            }
            if (tag != null)
            {
                // The tag is matched through the tool getter's TagAlias rather than its main
                // alias, because tags are read from a joined table.
                filters.Add(mWcfToolGetter.TagAlias + ".Tag = @tag");
                parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, tag));
            }
            if (colorTag.HasValue)
            {
                filters.Add(mWcfToolGetter.Alias + ".ColorTag = @colorTag");
                parameters.Add(DalFactory.GetDbParameter("@colorTag", SqlDbType.Int, colorTag));
            }

            List<ToolWithRelationshipInfo> items;
            // An issued/not-issued filter needs the issued-tool filtering join attached for the
            // duration of the query, so the call is wrapped. Without it, only the extended-filter
            // wrapper runs.
            if (isIssued != null)
            {
                filters.Add(mWcfIssuedToolDisplayGetter.GetIsIssuedFilterString(isIssued.Value));
                (items, count) = IncludeIssuedToolsFilteringGetterWrapper(() => ExtendedFilteringWrapper(extendedFiltering, () => GetAll(offset, limit, additionalJoins: additionalJoins, filters: filters, parameters: parameters), filters, parameters, additionalJoins));
            }
            else
                (items, count) = ExtendedFilteringWrapper(extendedFiltering, () => GetAll(offset, limit, additionalJoins: additionalJoins, filters: filters, parameters: parameters), filters, parameters, additionalJoins);
            return items;
        }

        /// <summary>
        /// One tool spans several rows, because each child link adds a row.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads => true;

        public override ToolWithRelationshipInfo ExtractFromDataReader(DbDataReader dr)
        {
            // A tool cannot be assembled from a single row without the running list, so only the
            // three-argument overload is supported.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starts a new item when the row's tool ID differs from the previous item's ID, and
        /// otherwise keeps adding to the previous item. Example: tool 5 with children 7 and 8
        /// yields two rows; the first creates the item with child 7, and the second reuses it and
        /// appends child 8.
        /// </summary>
        public override ToolWithRelationshipInfo ExtractFromDataReader(
            DbDataReader dr,
            List<ToolWithRelationshipInfo> items,
            ToolWithRelationshipInfo lastItem
        )
        {
            ToolWithRelationshipInfo item;
            var curId = mWcfToolGetter.ExtractIdFromDataReader(dr);
            if (lastItem == null
                ? curId != null
                : lastItem.Tool.ID != curId
            )
            {
                item = new ToolWithRelationshipInfo(
                    tool: mWcfToolGetter.ExtractFromDataReader(dr),
                    isIssued: mWcfIssuedToolDisplayGetter.ExtractFromDataReader(dr) != null,
                    hasMaintenances: false,
                    hasStatus: false,
                    parent: mWcfToolsParentGetter.ExtractFromDataReader(dr),
                    children: new WcfToolsParentChild[0]
                );
                items.Add(item);
            }
            else
                item = lastItem;

            // The child array is rebuilt on each append. A child is skipped when an existing
            // entry's Id equals the row's ChildId, because joins with other tables can repeat the
            // same child row.
            var childTool = mWcfToolsChildGetter.ExtractFromDataReader(dr);
            // A tool can appear in a parent-child relationship only once.
            if (childTool != null && !item.Children.Any(c => c.Id == childTool.ChildId))
            {
                var children = item.Children.ToList();
                children.Add(childTool);
                item.Children = children.ToArray();
            }
            return item;
        }

        /// <summary>
        /// Runs over the maintenance query's rows, which are ordered by tool ID, and only the first
        /// row of each tool is examined. A non-null maintenance row means at least one record
        /// exists. The tool must already be in itemDictionary from the main query.
        /// </summary>
        private ToolWithRelationshipInfo ExtractFromDataReader_HasMaintenances(
               DbDataReader dr,
               IDictionary<int, ToolWithRelationshipInfo> itemDictionary,
               ToolWithRelationshipInfo lastItem)
        {
            ToolWithRelationshipInfo item;
            var curId = mWcfToolGetter.ExtractIdFromDataReader(dr);
            if (lastItem == null
                ? curId != null
                : lastItem.Tool.ID != curId
            )
            {
                item = itemDictionary[curId.Value];
                item.HasMaintenances = mWcfToolMaintenanceGetter.ExtractFromDataReader(dr) != null;
            }
            else
                item = lastItem;

            return item;
        }

        /// <summary>
        /// Same as the maintenance extractor, but sets HasStatus from the status join, again on the
        /// first row of each tool only.
        /// </summary>
        private ToolWithRelationshipInfo ExtractFromDataReader_HasStatus(
               DbDataReader dr,
               IDictionary<int, ToolWithRelationshipInfo> itemDictionary,
               ToolWithRelationshipInfo lastItem)
        {
            ToolWithRelationshipInfo item;
            var curId = mWcfToolGetter.ExtractIdFromDataReader(dr);
            if (lastItem == null
                ? curId != null
                : lastItem.Tool.ID != curId
            )
            {
                item = itemDictionary[curId.Value];
                item.HasStatus = mWcfToolStatusGetter.ExtractFromDataReader(dr) != null;
            }
            else
                item = lastItem;

            return item;
        }
    }
}
