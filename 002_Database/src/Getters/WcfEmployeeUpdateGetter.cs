/*
 * Builds employee update records from several queries whose rows are merged per employee. The main
 * query joins the employee row, its PIN row and its location/profile pairs, and yields one item
 * per employee id. Two further queries each join the employee row to one more table and add group
 * or certification ids to items that already exist, looked up by id in a dictionary.
 * GetJoinedGetters creates the employee and PIN getters, and the table, key and extractor members
 * all read them, so those members fail with a null reference until it has run. Only consecutive
 * rows with the same employee id are folded into one item.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfEmployeeUpdateGetter : AbstractMultiQueryGetter<WcfEmployeeUpdate>
    {
        /// <summary>
        /// Both getters are null until GetJoinedGetters assigns them. The employee getter is shared
        /// by the main query and both secondary queries.
        /// </summary>
        private WcfEmployeeGetter mWcfEmployeeGetter;
        private WcfEmployeePinGetter mWcfEmployeePinGetter;

        public WcfEmployeeUpdateGetter(DbConnection dbConnection) : base(dbConnection)
        {
        }

        protected override string LocalAlias => "eu";

        /// <summary>
        /// The list is empty because every selected column comes from the joined getters and the
        /// BasicQueryBuilder column lists.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>();

        /// <summary>
        /// The table is borrowed from the employee getter, so the query selects from the employee
        /// table rather than a table of its own.
        /// </summary>
        public override string Table => mWcfEmployeeGetter.Table;

        protected override string TableWithAlias
        {
            get
            {
                // The table is aliased with the employee getter's alias, not this getter's,
                // because every join clause below is written against mWcfEmployeeGetter.Alias.
                return Table + " AS " + mWcfEmployeeGetter.Alias;
            }
        }

        /// <summary>
        /// Key lookups are delegated to the employee getter, so fetching an item by key filters on
        /// the employee id.
        /// </summary>
        internal override string PrimaryKey => mWcfEmployeeGetter.PrimaryKey;

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return mWcfEmployeeGetter.GetPrimaryKeyFilters(key);
        }

        /// <summary>
        /// The key is the employee id, the same value that ExtractIdFromDataReader returns in each
        /// extractor.
        /// </summary>
        protected override int GetPrimaryKey(WcfEmployeeUpdate item)
        {
            return item.Employee.Id;
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // Both getters inherit this getter's Alias. The PIN getter is joined on EmployeeId
            // matching the employee alias's ID, so an employee without a PIN row still appears
            // with null PIN columns.
            mWcfEmployeeGetter = new WcfEmployeeGetter(mDbConnection, Alias);
            mWcfEmployeePinGetter = new WcfEmployeePinGetter(mDbConnection, Alias, $"EmployeeId = {mWcfEmployeeGetter.Alias}.ID");

            // The LEFT JOIN on Employees_Locations_Profiles repeats the employee row once per
            // location/profile pair. An employee with no pairs still yields one row, with a null
            // LocationId.
            return new List<IQueryBuilder>()
            {
                mWcfEmployeeGetter,
                mWcfEmployeePinGetter,
                new BasicQueryBuilder(
                    $@"LEFT JOIN Employees_Locations_Profiles ON Employees_Locations_Profiles.EmployeeId = {mWcfEmployeeGetter.Alias}.ID",
                    $@"
                        Employees_Locations_Profiles.LocationId AS {Alias}_LocationId,
                        Employees_Locations_Profiles.ProfileId AS {Alias}_ProfileId"
                )
            };
        }

        /// <summary>
        /// Groups and certifications are read in separate queries so their joins do not multiply
        /// each other. An employee with 2 profiles, 2 groups and 3 certifications would give 2×2×3
        /// = 12 rows in one query, but gives 2, 2 and 3 rows across the three queries.
        /// </summary>
        protected override List<MultiQuery> GetMultiQueryJoinedGetter()
        {
            return new List<MultiQuery>()
            {
                new MultiQuery()
                {
                    // Each secondary query rejoins the employee getter so that the extractor can
                    // read the employee id from every row.
                    JoinedGetters = new List<IQueryBuilder>()
                    {
                        mWcfEmployeeGetter,
                        new BasicQueryBuilder(
                            $@"LEFT JOIN Employees_Groups ON Employees_Groups.EmployeeId = {mWcfEmployeeGetter.Alias}.ID",
                            $"Employees_Groups.GroupId AS {Alias}_GroupId"
                        )
                    },
                    Extractor = x => ExtractFromDataReader_Groups(x.Item1, x.Item2, x.Item3),
                    OrderByOverride = null
                },
                new MultiQuery()
                {
                    JoinedGetters = new List<IQueryBuilder>()
                    {
                        mWcfEmployeeGetter,
                        new BasicQueryBuilder(
                            $@"LEFT JOIN EmployeeCertifications ON EmployeeCertifications.EmployeeId = {mWcfEmployeeGetter.Alias}.ID",
                            $"EmployeeCertifications.CertificationId AS {Alias}_CertificationId"
                        )
                    },
                    Extractor = x => ExtractFromDataReader_Certifications(x.Item1, x.Item2, x.Item3),
                    OrderByOverride = null
                }
            };
        }

        #region FilterBys
        public List<WcfEmployeeUpdate> FilterBy(
            int offset,
            int limit,
            out int count,
            string customerId = null,
            int? homeLocationId = null,
            string email = null
        )
        {
            List<string> filters = new List<string>();
            List<DbParameter> parameters = new List<DbParameter>();
            List<string> orderBy = new List<string>();

            mWcfEmployeeGetter.AddFiltering(filters, parameters, orderBy, customerId, homeLocationId, email);

            // These are the same list instances under new names, not copies.
            List<string> filters_final = filters;
            List<string> orderBy_final = orderBy;
            List<DbParameter> parameters_final = parameters;

            // GetAll fills count, and FilterBy passes it back through its own out parameter.
            return GetAll(offset, limit, out count, orderBy_final, null, filters_final, parameters_final);
        }
        #endregion

        /// <summary>
        /// This tells the base class that one item may span several rows, so the three-argument
        /// extractors are used.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads => true;

        /// <summary>
        /// A single row cannot hold a whole item, so the one-row overload is not supported.
        /// </summary>
        public override WcfEmployeeUpdate ExtractFromDataReader(DbDataReader dr)
        {
            throw new NotSupportedException();
        }

        public override WcfEmployeeUpdate ExtractFromDataReader(
            DbDataReader dr,
            List<WcfEmployeeUpdate> items,
            WcfEmployeeUpdate lastItem
        )
        {
            // A row with no employee id produces no item and returns null.
            int? thisId = mWcfEmployeeGetter.ExtractIdFromDataReader(dr);
            if(thisId is null)
            {
                return null;
            }

            WcfEmployeeUpdate thisItem;
            // A new item starts whenever the id differs from the previous row's. If no PIN row
            // joined, CreateDeleteDefault supplies a default PIN for that id. Example: rows (7,
            // L1, P2), (7, L3, P4), (8, null) give an item for employee 7 with two relations and
            // an item for employee 8 with none.
            if (lastItem == null || lastItem.Employee.Id != thisId)
            {
                thisItem = new WcfEmployeeUpdate()
                {
                    Employee = mWcfEmployeeGetter.ExtractFromDataReader(dr, thisId.Value),
                    EmployeePin = mWcfEmployeePinGetter.ExtractFromDataReader(dr) ?? WcfEmployeePin.CreateDeleteDefault(thisId.Value),

                    Groups = new List<int>(),
                    LocationProfiles = new List<WcfProfileRelation>(),
                    Certifications = new List<int>()
                };

                // The item is added to items only when it is created, so rows of the same employee
                // that follow do not duplicate it.
                items.Add(thisItem);
            }
            else
            {
                thisItem = lastItem;
            }

            // A null LocationId comes from the LEFT JOIN finding no pair, and then no relation is
            // added. ProfileId is read as a non-null int only when a location is present.
            int? thisLocationId = ReadNullableInt(dr, "LocationId");
            if(thisLocationId != null)
            {
                thisItem.LocationProfiles.Add(new WcfProfileRelation()
                {
                    TargetID = thisLocationId.Value,
                    ProfileID = ReadInt(dr, "ProfileId")
                });
            }

            return thisItem;
        }

        /// <summary>
        /// This runs on the groups query after the main query. The item must already be in
        /// itemDictionary, because the indexer throws KeyNotFoundException for an id the main query
        /// did not produce. A null GroupId, meaning the employee has no groups, adds nothing.
        /// </summary>
        public WcfEmployeeUpdate ExtractFromDataReader_Groups(DbDataReader dr, IDictionary<int, WcfEmployeeUpdate> itemDictionary, WcfEmployeeUpdate lastItem)
        {
            int? thisId = mWcfEmployeeGetter.ExtractIdFromDataReader(dr);
            if (thisId is null)
            {
                return null;
            }

            WcfEmployeeUpdate thisItem;
            if (lastItem == null || lastItem.Employee.Id != thisId)
            {
                thisItem = itemDictionary[thisId.Value];
            }
            else
            {
                thisItem = lastItem;
            }

            int? thisGroupId = ReadNullableInt(dr, "GroupId");
            if (thisGroupId != null)
            {
                thisItem.Groups.Add(thisGroupId.Value);
            }

            return thisItem;
        }

        /// <summary>
        /// This mirrors the groups extractor for the certifications query. It looks the item up by
        /// employee id, reuses lastItem while the id repeats, and skips rows whose CertificationId
        /// is null because the LEFT JOIN found no match.
        /// </summary>
        public WcfEmployeeUpdate ExtractFromDataReader_Certifications(DbDataReader dr, IDictionary<int, WcfEmployeeUpdate> itemDictionary, WcfEmployeeUpdate lastItem)
        {
            int? thisId = mWcfEmployeeGetter.ExtractIdFromDataReader(dr);
            if (thisId is null)
            {
                return null;
            }

            WcfEmployeeUpdate thisItem;
            if (lastItem == null || lastItem.Employee.Id != thisId)
            {
                thisItem = itemDictionary[thisId.Value];
            }
            else
            {
                thisItem = lastItem;
            }

            int? thisCertificationId = ReadNullableInt(dr, "CertificationId");
            if (thisCertificationId != null)
            {
                thisItem.Certifications.Add(thisCertificationId.Value);
            }

            return thisItem;
        }
    }
}
