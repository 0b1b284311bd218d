/*
 * Builds group update records from the Groups table in two passes. The main query joins each group
 * to its location/profile rows, and ExtractFromDataReader makes one update per group id, adding
 * one location profile per row. A second query from GetMultiQueryJoinedGetter joins the same group
 * to its employee rows, and ExtractFromDataReader_Employees adds those employee ids to the updates
 * the first pass made, finding them in a dictionary keyed by group id. mWcfGroupGetter is only
 * assigned in GetJoinedGetters, so that method must run before any member that delegates to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using Tuple = System.Tuple;

namespace Database.Getters
{
    public class WcfGroupUpdateGetter : AbstractMultiQueryGetter<WcfGroupUpdate>
    {
        /// <summary>
        /// Assigned in GetJoinedGetters and reused by the second query and both extractors, so both
        /// queries share one alias and one set of column names.
        /// </summary>
        private WcfGroupGetter mWcfGroupGetter;
        protected override string LocalAlias => "gu";
        /// <summary>
        /// Empty because the update has no columns of its own: every selected column comes from the
        /// group getter or the join builders.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>();

        public WcfGroupUpdateGetter(DbConnection dbConnection) : base(dbConnection) { }

        public override string Table => mWcfGroupGetter.Table;

        /// <summary>
        /// Uses the group getter's alias, not this getter's, so the group getter's column
        /// references resolve against this FROM clause.
        /// </summary>
        protected override string TableWithAlias => Table + " AS " + mWcfGroupGetter.Alias;

        internal override string PrimaryKey => mWcfGroupGetter.PrimaryKey;

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return mWcfGroupGetter.GetPrimaryKeyFilters(key);
        }

        /// <summary>
        /// The group id is the key, matching the filters and PrimaryKey taken from the group
        /// getter.
        /// </summary>
        protected override int GetPrimaryKey(WcfGroupUpdate item)
        {
            return item.Group.Id;
        }


        /// <summary>
        /// The LEFT JOIN yields one row per location/profile pair of a group, or a single row with
        /// null LocationId when the group has none. The joined columns get this getter's Alias as
        /// prefix, giving the names that ExtractFromDataReader reads as LocationId and ProfileId.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfGroupGetter = new WcfGroupGetter(mDbConnection, Alias);

            return new List<IQueryBuilder>
            {
                mWcfGroupGetter,
                new BasicQueryBuilder(
                    $@"LEFT JOIN Groups_Locations_Profiles ON Groups_Locations_Profiles.GroupId = {mWcfGroupGetter.Alias}.ID",
                    $@"
                        Groups_Locations_Profiles.LocationId AS {Alias}_LocationId,
                        Groups_Locations_Profiles.ProfileId AS {Alias}_ProfileId")
            };
        }

        /// <summary>
        /// Reuses the mWcfGroupGetter instance created in GetJoinedGetters and joins
        /// Employees_Groups, giving one row per employee of a group. The tuple items from the base
        /// class go straight to ExtractFromDataReader_Employees.
        /// </summary>
        protected override List<MultiQuery> GetMultiQueryJoinedGetter()
        {
            return new List<MultiQuery>
            {
                new MultiQuery
                {
                    JoinedGetters = new List<IQueryBuilder>{
                        mWcfGroupGetter,
                        new BasicQueryBuilder(
                            joinToParent: $"LEFT JOIN Employees_Groups ON Employees_Groups.GroupId = {mWcfGroupGetter.Alias}.ID",
                            selects: $"Employees_Groups.EmployeeId AS {Alias}_EmployeeId")
                    },
                    Extractor = x => ExtractFromDataReader_Employees(x.Item1, x.Item2, x.Item3)
                }
            };
        }

        /// <summary>
        /// Each non-null argument adds a filter and its parameter. A null argument adds nothing, so
        /// calling with both null returns every group, paged by offset and limit.
        /// </summary>
        public List<WcfGroupUpdate> FilterBy(
            int offset,
            int limit,
            out int count,
            bool? deactivated = null,
            int? homeLocationId = null)
        {
            var joinCriteria = string.Empty;
            var filters = new List<string>();
            var parameters = new List<DbParameter>();

            if (homeLocationId != null)
            {
                // A group matches when its HomeLocationId is listed as a descendant of
                // homeLocationId in LocationsClosure, so groups anywhere under that location are
                // included.
                joinCriteria = $@"{joinCriteria}INNER JOIN LocationsClosure lc ON lc.Descendant = {mWcfGroupGetter.Alias}.HomeLocationId ";
                filters.Add("lc.Ancestor = @homeLocationId");
                parameters.Add(DalFactory.GetDbParameter("@homeLocationId", SqlDbType.Int, homeLocationId ?? ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID));
            }

            if (deactivated != null)
            {
                filters.Add($"{mWcfGroupGetter.Alias}.Deactivated = @deactivated");
                parameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, deactivated));
            }

            // joinCriteria stays an empty string when no home location is given, so no extra join
            // is added.
            return GetAll(offset, limit, out count, orderByOverride: null, filters: filters, additionalJoins: joinCriteria, parameters: parameters);
        }

        /// <summary>
        /// True because one group update is built from several result rows.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads { get { return true; } }
        /// <summary>
        /// Single-row reading is not possible for this type; rows must go through the overload that
        /// merges them into the previous item.
        /// </summary>
        public override WcfGroupUpdate ExtractFromDataReader(DbDataReader dr) { throw new NotSupportedException(); }
        /// <summary>
        /// Rows for the same group must come one after another. For example, rows (group 5,
        /// location 1, profile 2), (5, 3, 4), (7, null, null) give an update for group 5 with two
        /// location profiles and an update for group 7 with none. Only a new group is added to
        /// items; later rows only add to it.
        /// </summary>
        public override WcfGroupUpdate ExtractFromDataReader(DbDataReader dr, List<WcfGroupUpdate> items, WcfGroupUpdate lastItem)
        {
            var groupId = mWcfGroupGetter.ExtractIdFromDataReader(dr);

            // A row with no group id adds nothing and returns null.
            if (groupId == null)
                return null;

            WcfGroupUpdate current;

            // This is a new item we've not seen yet -- create it and add to the items
            if (lastItem == null || lastItem.Group.Id != groupId)
            {
                current = new WcfGroupUpdate
                {
                    Group = mWcfGroupGetter.ExtractFromDataReader(dr, groupId.Value),
                    Employees = new List<int>(),
                    LocationProfiles = new List<WcfProfileRelation>(),
                };
                items.Add(current);
            }
            else
            {
                current = lastItem;
            }

            // A null LocationId means the left join found no profile rows for this group, so
            // nothing is added.
            var locationId = ReadNullableInt(dr, "LocationId");

            if (locationId != null)
            {
                current.LocationProfiles.Add(new WcfProfileRelation
                {
                    TargetID = locationId.Value,
                    ProfileID = ReadInt(dr, "ProfileId"),
                });
            }

            return current;
        }

        /// <summary>
        /// Second pass over the employee query. It does not create updates: every group id it reads
        /// must already be in itemDictionary from the main pass. Consecutive rows of the same group
        /// reuse lastItem and skip the lookup.
        /// </summary>
        public WcfGroupUpdate ExtractFromDataReader_Employees(DbDataReader dr, IDictionary<int, WcfGroupUpdate> itemDictionary, WcfGroupUpdate lastItem)
        {
            var groupId = mWcfGroupGetter.ExtractIdFromDataReader(dr);

            if (groupId == null)
                return null;

            WcfGroupUpdate current;

            // A different group than the last row -- look it up among the items already read
            if (lastItem == null || lastItem.Group.Id != groupId)
            {
                current = itemDictionary[groupId.Value];
            }
            else
            {
                current = lastItem;
            }

            // A null EmployeeId comes from a group with no Employees_Groups rows and leaves
            // Employees empty.
            var employeeId = ReadNullableInt(dr, "EmployeeId");

            if (employeeId != null)
            {
                current.Employees.Add(employeeId.Value);
            }

            return current;
        }
    }
}
