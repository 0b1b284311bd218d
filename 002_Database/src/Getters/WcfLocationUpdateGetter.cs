using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Getters
{  
    /// <summary>
    /// Builds one update per location from the location row, its configuration, its direct parent
    /// and its audit types. Employee and group profiles are filled by separate follow-up queries.
    /// </summary>
    public class WcfLocationUpdateGetter : AbstractMultiQueryGetter<WcfLocationUpdate>
    {

        private WcfLocationGetter mWcfLocationGetter;
        private WcfConfigGetter mWcfConfigurationGetter; 
        protected override string LocalAlias { get; } = "lu";
        /// <summary>
        /// All selected columns come from the joined getters, so this getter adds none of its own.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>(0); //No columns are used for WcfLocationUpdateGetter

        public WcfLocationUpdateGetter(DbConnection dbConnection) : base(dbConnection, null) { }

        /// <summary>
        /// This delegates to the location getter, which exists only after GetJoinedGetters has run.
        /// Reading it earlier throws a NullReferenceException.
        /// </summary>
        public override string Table => mWcfLocationGetter.Table;

        /// <summary>
        /// Gets the string to use for the sql table name in queries
        /// </summary>
        protected override string TableWithAlias => Table + " AS " + mWcfLocationGetter.Alias;

        internal override string PrimaryKey => mWcfLocationGetter.PrimaryKey;

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) => mWcfLocationGetter.GetPrimaryKeyFilters(key);

        /// <summary>
        /// Gets the primary key for an object given the object
        /// </summary>
        /// <param name="item">The object for which to retrieve the primary key</param>
        /// <returns></returns>
        protected override int GetPrimaryKey(WcfLocationUpdate item)
        {
            return item.Location.Id;
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // Both getters are kept in fields so the profile queries and the extractors reuse the
            // same instances and aliases. The location getter must be created first because the
            // configuration join refers to its alias.
            mWcfLocationGetter = new WcfLocationGetter(mDbConnection, Alias);    //Configured with the LocationGetter
            mWcfConfigurationGetter = new WcfConfigGetter(mDbConnection, Alias, $"LocationID = {mWcfLocationGetter.Alias}.Id");    //formed as left join on locationID


            // Depth 1 in the closure table picks only the direct parent. The audit type join
            // yields one row per audit type, which is why rows are aggregated per location.
            var joinedGetters = new List<IQueryBuilder>
            {
                mWcfLocationGetter, mWcfConfigurationGetter,
                new BasicQueryBuilder("LEFT JOIN LocationsClosure tree ON tree.Descendant = " + mWcfLocationGetter.Alias + ".Id AND tree.Depth = 1", $"tree.Ancestor AS {Alias}_ParentId"),
                new BasicQueryBuilder($"LEFT JOIN AuditTypes_Locations ON AuditTypes_Locations.LocationID = {mWcfLocationGetter.Alias}.Id", $"AuditTypes_Locations.AuditTypeID AS {Alias}_AuditTypeId")

            };

            return joinedGetters;
        }

        //Multi-query joined user-group relations (for location profiles)
        protected override List<MultiQuery> GetMultiQueryJoinedGetter()
        {
            // Employee and group profiles are read in separate queries. Joining both in one query
            // would multiply their rows against each other. For example, 3 employees and 2 groups
            // would give 6 rows per location.
            return new List<MultiQuery>
            {
                //Employee-profiles
                new MultiQuery
                {
                    JoinedGetters = new List<IQueryBuilder>
                    {
                        mWcfLocationGetter,
                        new BasicQueryBuilder("LEFT JOIN Employees_Locations_Profiles elp ON elp.LocationId = " + mWcfLocationGetter.Alias + ".Id", @"
                                elp.EmployeeId as " + Alias + @"_EmployeeId,
                                elp.ProfileId as " + Alias + @"_ProfileId")
                    },
                    Extractor = x =>
                        ExtractFromDataReader_EmployeeProfiles(x.dr, x.itemDictionary, x.lastItem)
                },

                //Group-profiles
                new MultiQuery
                {
                    JoinedGetters = new List<IQueryBuilder>
                    {
                        mWcfLocationGetter,
                        new BasicQueryBuilder("LEFT JOIN Groups_Locations_Profiles glp ON glp.LocationId = " + mWcfLocationGetter.Alias + ".Id", @"
                                glp.GroupId as " + Alias + @"_GroupId,
                                glp.ProfileId as " + Alias + @"_ProfileId")
                    },
                    Extractor = x =>
                        ExtractFromDataReader_GroupProfiles(x.dr, x.itemDictionary, x.lastItem)
                }
            };
        }

        /// <summary>
        /// One location spans several rows, one for each joined audit type or profile.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads => true;

        /// <summary>
        /// Iterates over values of a data reader extracting records and performing left join aggregations
        /// </summary>
        /// <param name="dr">The data reader with values pointing to a record</param>
        /// <returns></returns>
        public override WcfLocationUpdate ExtractFromDataReader(DbDataReader dr)
        {
            // A single row cannot hold a whole location update, so only the aggregating overload
            // is usable.
            throw new NotSupportedException();
        }

        //Extractor used to process joined WcfLocationUpdate query and auditType
        public override WcfLocationUpdate ExtractFromDataReader(DbDataReader dr, List<WcfLocationUpdate> items, WcfLocationUpdate lastItem)
        {
            //Get location id and add a new location to the items list if it is not the last one
            int? locationId = mWcfLocationGetter.ExtractIdFromDataReader(dr);
            if (locationId == null) return null;

            WcfLocationUpdate item;

            //Construct new location first time record is encountered
            if (lastItem == null || lastItem.Location.Id != locationId)
            {
                item = new WcfLocationUpdate
                {
                    Location = mWcfLocationGetter.ExtractFromDataReader(dr, locationId),
                    Configuration = mWcfConfigurationGetter.ExtractFromDataReader(dr) ?? new WcfConfig {Delete = true},
                    ParentId = ReadNullableInt(dr, "ParentId"),
                    AuditTypeIds = new List<int>(),
                    EmployeeProfiles = new List<WcfProfileRelation>(),
                    GroupProfiles = new List<WcfProfileRelation>()
                };

                items.Add(item);
            }
            else //else use the last previously used instance
            {
                item = lastItem;
            }

            //Retrieve fields that pertain to the left join audit definition and add it to audit definitions identifier list
            int? auditTypeId = ReadNullableInt(dr, "AuditTypeId");
            // The value is null when the location has no audit types, because of the left join.
            if (auditTypeId != null && !item.AuditTypeIds.Contains(auditTypeId.Value))
                item.AuditTypeIds.Add(auditTypeId.Value);
            
            return item;
        }
  
        //Extractor used to process joined WcfLocationUpdate query and employee profiles
        public WcfLocationUpdate ExtractFromDataReader_EmployeeProfiles(DbDataReader dr, IDictionary<int, WcfLocationUpdate> itemDictionary, WcfLocationUpdate lastItem)
        {
            //Get location id from data reader
            int? locationId = mWcfLocationGetter.ExtractIdFromDataReader(dr);
            if (locationId == null) return null;

            WcfLocationUpdate item;

            //Look up location in dictionary first time record is encountered
            if (lastItem == null || lastItem.Location.Id != locationId)
            {
                // The location must already have come from the main query. Otherwise the
                // dictionary indexer throws KeyNotFoundException.
                item = itemDictionary[locationId.Value];
            }
            else //else use the last previously used instance
            {
                item = lastItem;
            }

            //Retrieve fields that pertain to the left join employee profile definition and add it to employee profiles list
            int? employeeId = ReadNullableInt(dr, "EmployeeId");
            // A null EmployeeId means the location has no employee profiles, so the list is left
            // empty.
            int employeeProfileId = employeeId != null ? ReadInt(dr, "ProfileId") : 0;
            if (employeeId != null && !item.EmployeeProfiles.Any(p => p.TargetID == employeeId.Value && p.ProfileID == employeeProfileId))
            {
                item.EmployeeProfiles.Add(new WcfProfileRelation
                {
                    TargetID = employeeId.Value,
                    ProfileID = ReadInt(dr, "ProfileId"),
                });
            }
            
            return item;
        }

        //Extractor used to process joined WcfLocationUpdate query and group profiles
        public WcfLocationUpdate ExtractFromDataReader_GroupProfiles(DbDataReader dr, IDictionary<int, WcfLocationUpdate> itemDictionary, WcfLocationUpdate lastItem)
        {
            //Get location id from data reader
            int? locationId = mWcfLocationGetter.ExtractIdFromDataReader(dr);
            if (locationId == null) return null;

            WcfLocationUpdate item;

            //Look up location in dictionary first time record is encountered
            if (lastItem == null || lastItem.Location.Id != locationId)
            {
                // The location must already exist from the main query, or a KeyNotFoundException
                // is thrown.
                item = itemDictionary[locationId.Value];
            }
            else //else use the last previously used instance
            {
                item = lastItem;
            }

            //Retrieve fields that pertain to the left join group profile definition and add it to group profiles list
            int? groupId = ReadNullableInt(dr, "GroupId");
            // A null GroupId means the location has no group profiles.
            if (groupId != null && !item.GroupProfiles.Any(p => p.TargetID == groupId.Value))
            {
                item.GroupProfiles.Add(new WcfProfileRelation
                {
                    TargetID = groupId.Value,
                    ProfileID = ReadInt(dr, "ProfileId"),
                });
            }

            return item;
        }
    }
}
