/*
 * Loads locations together with their parent id, direct child ids, and the employee and group
 * profile assignments of each. The main query joins the location getter with the closure table
 * twice at depth 1, giving one row per direct child. The three-argument extractor folds
 * consecutive rows of a location into one item. Two more result sets, for employee profiles and
 * group profiles, are matched back to those items by location id. mWcfLocationGetter is created in
 * GetJoinedGetters and must exist before GetMultiQueryJoinedGetter or any table, key or filter
 * member here is used.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Database.DataObjects;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;

namespace Database.Getters {
    public class LocationWithRelationshipInfoGetter : AbstractMultiQueryGetter<LocationWithRelationshipInfo> {
        protected override string LocalAlias { get; } = "lwr";

        /// <summary>
        /// Empty: this getter selects no columns of its own; every column comes from the query
        /// builders in GetJoinedGetters.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>(0);

        private WcfLocationGetter mWcfLocationGetter;

        public LocationWithRelationshipInfoGetter(DbConnection dbConnection) : base(dbConnection) { }

        public override string Table { get { return mWcfLocationGetter.Table; } }
        /// <summary>
        /// Uses the location getter's alias rather than Alias, because the joined SQL refers to
        /// location columns through that alias.
        /// </summary>
        protected override string TableWithAlias {
            get { return Table + " AS " + mWcfLocationGetter.Alias; }
        }
        internal override string PrimaryKey { get { return mWcfLocationGetter.PrimaryKey; } }
        /// <summary>
        /// Child id is the last sort key, so the rows of one location stay adjacent; the profile
        /// queries lack that column and sort by base.OrderBy instead.
        /// </summary>
        protected override string OrderBy { get { return base.OrderBy + ", " + Alias + "_ChildId"; } }

        internal override List<System.Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) {
            return mWcfLocationGetter.GetPrimaryKeyFilters(key);
        }

        protected override int GetPrimaryKey(LocationWithRelationshipInfo item) { return item.Location.Id; }

        public override int GetMaxId() { return mWcfLocationGetter.GetMaxId(); }

        public override int GetNextAvailableLocalId() { return mWcfLocationGetter.GetNextAvailableLocalId(); }

        protected override List<IQueryBuilder> GetJoinedGetters() {
            mWcfLocationGetter = new WcfLocationGetter(mDbConnection, Alias);

            // Depth = 1 limits both closure joins to direct relations: tree_prnt supplies the
            // parent, and tree_chld adds one row per direct child.
            return new List<IQueryBuilder>
            {
                mWcfLocationGetter,
                new BasicQueryBuilder(
                    @"LEFT JOIN LocationsClosure tree_prnt ON tree_prnt.Descendant = " + mWcfLocationGetter.Alias + @".Id AND tree_prnt.Depth = 1",
                    "tree_prnt.Ancestor AS " + Alias + @"_ParentId"),
                new BasicQueryBuilder(
                    @"LEFT JOIN LocationsClosure tree_chld ON tree_chld.Ancestor = " + mWcfLocationGetter.Alias + @".Id AND tree_chld.Depth = 1",
                    "tree_chld.Descendant AS " + Alias + @"_ChildId")
            };
        }

        protected override List<MultiQuery> GetMultiQueryJoinedGetter() {
            // Both entries reuse the location getter so their rows carry the location id the
            // extractors read; base.OrderBy is the base version, without this class's ChildId
            // suffix.
            return new List<MultiQuery>() {
                new MultiQuery() {
                    JoinedGetters = new List<IQueryBuilder>() {
                        mWcfLocationGetter,
                        new BasicQueryBuilder(@"LEFT JOIN Employees_Locations_Profiles elp ON elp.LocationId = " + mWcfLocationGetter.Alias + @".Id",
                            @"
                                elp.EmployeeId as " + Alias + @"_EmployeeId,
                                elp.ProfileId as " + Alias + "_ProfileId")
                    },
                    Extractor = (x) => ExtractFromDataReader_EmployeeProfiles(x.dr, x.itemDictionary, x.lastItem),
                    OrderByOverride = base.OrderBy
                },
                new MultiQuery() {
                    JoinedGetters = new List<IQueryBuilder>() {
                        mWcfLocationGetter,
                        new BasicQueryBuilder(@"LEFT JOIN Groups_Locations_Profiles glp ON glp.LocationId = " + mWcfLocationGetter.Alias + @".Id",
                            @"
                                glp.GroupId as " + Alias + @"_GroupId,
                                glp.ProfileId as " + Alias + "_ProfileId")
                    },
                    Extractor = (x) => ExtractFromDataReader_GroupProfiles(x.dr, x.itemDictionary, x.lastItem),
                    OrderByOverride = base.OrderBy
                }
            };
        }

        public List<LocationWithRelationshipInfo> FilterBy(
                 int offset, int limit, out int count
                 , bool? deactivated = null
                 , string customerId = null
                 , int? templateId = null
                 , int? locationType = null
                 , int? locationId = null) {
            // additionalJoins stays empty unless a location filter is given; filters and joins
            // apply to the main query and to both profile queries alike.
            string additionalJoins = string.Empty;
            List<string> filters = new List<string>();
            List<DbParameter> parameters = new List<DbParameter>();

            if (deactivated != null) {
                filters.Add(mWcfLocationGetter.Alias + ".Deactivated = @deactivated");
                parameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, deactivated));
            }
            if (customerId != null) {
                filters.Add(mWcfLocationGetter.Alias + ".CustomerID = @customerId");
                parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId));
            }
            if (templateId != null) {
                filters.Add(mWcfLocationGetter.Alias + ".TemplateID = @templateId");
                parameters.Add(DalFactory.GetDbParameter("@templateId", SqlDbType.Int, templateId));
            }
            if (locationType != null) {
                filters.Add(mWcfLocationGetter.Alias + ".LocationType = @locationType");
                parameters.Add(DalFactory.GetDbParameter("@locationType", SqlDbType.Int, locationType));
            }
            // The root location skips the subtree filter, so asking for the root does not restrict
            // by ancestry.
            if (locationId != null && locationId != EventLog.ROOT_LOCATION_ID) {
                // Keeps locations whose closure rows name locationId as an ancestor.
                additionalJoins += @"LEFT JOIN LocationsClosure AS tree ON tree.Descendant = " + mWcfLocationGetter.Alias + ".ID";
                filters.Add("tree.Ancestor = @locationId");
                parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
            }

            return GetAll(offset, limit, out count, null, filters, additionalJoins, parameters);
        }

        /// <summary>
        /// True because one location spans several rows of the main result set, one per direct
        /// child.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads { get { return true; } }

        public override LocationWithRelationshipInfo ExtractFromDataReader(DbDataReader dr) {
            // Single-row extraction is not supported for this type; rows are read through the
            // overload that takes the item list.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Rows of one location must be adjacent: a new item is added whenever the id differs from
        /// lastItem, so split rows would add a location twice and later break ToDictionary.
        /// Example: rows (5, child 7), (5, child 8), (6, no child) yield location 5 with ChildIds
        /// [7, 8] and location 6 with none.
        /// </summary>
        public override LocationWithRelationshipInfo ExtractFromDataReader(DbDataReader dr, List<LocationWithRelationshipInfo> items, LocationWithRelationshipInfo lastItem) {
            int? locationId = mWcfLocationGetter.ExtractIdFromDataReader(dr);
            // Returning null here also makes the next row start a new item.
            if (locationId == null) {
                return null;
            }
            LocationWithRelationshipInfo location;
            if (lastItem == null || lastItem.Location.Id != locationId) {
                // Parent id is taken from the location's first row; both profile lists start empty
                // and are filled from the later result sets.
                location = new LocationWithRelationshipInfo(mWcfLocationGetter.ExtractFromDataReader(dr, locationId), ReadNullableInt(dr, @"ParentId"), new List<int>(), new List<WcfProfileRelation>(), new List<WcfProfileRelation>());
                items.Add(location);
            } else {
                location = lastItem;
            }
            
            int? childId = ReadNullableInt(dr, @"ChildId");
            // Contains keeps ChildIds distinct if a child appears on more than one row.
            if (childId != null && !location.ChildIds.Contains(childId.Value)) {
                location.ChildIds.Add(childId.Value);
            }

            return location;
        }

        public LocationWithRelationshipInfo ExtractFromDataReader_EmployeeProfiles(DbDataReader dr, IDictionary<int, LocationWithRelationshipInfo> itemDictionary, LocationWithRelationshipInfo lastItem) {
            int? locationId = mWcfLocationGetter.ExtractIdFromDataReader(dr);
            if (locationId == null) {
                return null;
            }
            LocationWithRelationshipInfo location;
            if (lastItem == null || lastItem.Location.Id != locationId) {
                // The indexer throws KeyNotFoundException when a profile row names a location
                // absent from the main result set.
                location = itemDictionary[locationId.Value];
            } else {
                location = lastItem;
            }


            int? employeeId = ReadNullableInt(dr, @"EmployeeId");
            // Only the first profile seen for an employee at a location is kept; later rows for
            // that employee are ignored.
            if(employeeId != null && !location.EmployeeProfiles.Exists(p => p.TargetID == employeeId.Value)) {
                location.EmployeeProfiles.Add(new WcfProfileRelation() { TargetID = employeeId.Value, ProfileID = ReadInt(dr, "ProfileId") });
            }

            return location;
        }

        public LocationWithRelationshipInfo ExtractFromDataReader_GroupProfiles(DbDataReader dr, IDictionary<int, LocationWithRelationshipInfo> itemDictionary, LocationWithRelationshipInfo lastItem) {
            int? locationId = mWcfLocationGetter.ExtractIdFromDataReader(dr);
            if (locationId == null) {
                return null;
            }
            LocationWithRelationshipInfo location;
            // Uses the same lookup as the employee profile extractor, including the exception for
            // an unknown location.
            if (lastItem == null || lastItem.Location.Id != locationId) {
                location = itemDictionary[locationId.Value];
            } else {
                location = lastItem;
            }


            int? groupId = ReadNullableInt(dr, @"GroupId");
            // Same first-wins rule as for employee profiles, keyed by group id.
            if (groupId != null && !location.GroupProfiles.Exists(p => p.TargetID == groupId.Value)) {
                location.GroupProfiles.Add(new WcfProfileRelation() { TargetID = groupId.Value, ProfileID = ReadInt(dr, "ProfileId") });
            }

            return location;
        }
    }
}
