/*
 * Reads rows from the Employees table and turns each into a WcfEmployee, bringing along the
 * employee's permanent and temporary badge through two extra left joins to Badges. Most queries
 * build SQL filter or join text with named parameters and run it through GetDbQuery and Get.
 * Generic filtering can also reach this getter through GetExtendedFilteringHandler, which hands
 * back a deferred action that calls AddFiltering. The public ExtractFromDataReader passes the
 * row's ID to an internal overload, and that overload builds the object, including the optional
 * temporary badge.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Database.Update;

namespace Database.Getters
{
    public class WcfEmployeeGetter : AbstractGetter<WcfEmployee>
    {
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "Deactivated",
            "LastName",
            "FirstName",
            "MiddleInitial",
            "Title",
            "DisplayName",
            "CustomerID",
            "UserName",
            "HomeLocationID",
            "ShiftID",
            "ImageUpdated",
            "Email",
            "CellPhone",
            "Carrier",
            "Language",
        };

        //Constructor
        public WcfEmployeeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias,
            leftJoinToParent) { }

        public override string Table => "Employees";
        protected override string LocalAlias => "e";

        /// <summary>
        /// Each builder adds one left join and the columns it selects. The columns are named
        /// Alias_badge, Alias_tempBadge and Alias_tempEndTime, and ExtractFromDataReader reads them
        /// by their unprefixed names badge, tempBadge and tempEndTime. Because the joins are LEFT
        /// JOINs, an employee with no badge is still returned, with null badge columns.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            IQueryBuilder getBadgeJoinedGetter()
            {
                string aliasB = Alias + "_b";
                return new BasicQueryBuilder(
                    $@"LEFT JOIN Badges AS {aliasB} ON {aliasB}.EmployeeId = {Alias}.Id AND {aliasB}.Temporary = 0",
                    $"{aliasB}.badge AS {Alias}_badge");
            }

            IQueryBuilder getTempBadgeJoinedGetter()
            {
                string aliasTb = Alias + "_tb";
                return new BasicQueryBuilder(
                    $@"LEFT JOIN Badges AS {aliasTb} ON {aliasTb}.EmployeeId = {Alias}.Id AND {aliasTb}.Temporary = 1",
                    $@"
                        {aliasTb}.badge AS {Alias}_tempBadge,
                        {aliasTb}.EndTime AS {Alias}_tempEndTime");
            }

            return new List<IQueryBuilder> { getBadgeJoinedGetter(), getTempBadgeJoinedGetter() };
        }

        internal override Action GetExtendedFilteringHandler(string parameterRoot, List<string> parameterResidualPath, string filterValue, List<string> filters, 
            List<DbParameter> parameters, List<string> additionalJoins, List<Action> cleanupTasks)
        {
            // Only a plain parameter name is handled here. Any residual path means the parameter
            // is not one this getter understands, so null is returned.
            if (parameterResidualPath.Count > 0)
            {
                return null;
            }

            string customerId = null; //empty string is a valid value
            string email = null;
            // The root is compared with lowercase literals. Any other value returns null, meaning
            // there is no handler for it.
            switch (parameterRoot)
            {
                case "customerid":
                    {
                        customerId = filterValue;
                        break;
                    }
                case "email":
                    {
                        email = filterValue;
                        break;
                    }
                default:
                    {
                        return null;
                    }
            }

            // The filter is not applied yet. The returned action adds it when invoked, writing
            // into the lists that were passed in.
            return () => { AddFiltering(filters, parameters, additionalJoins, customerId, email: email); };
        }

        internal void AddFiltering(List<string> filters, List<DbParameter> parameters, List<string> additionalJoins,
            string customerId = null, int? homeLocationId = null, string email = null)
        {
            // A home location filter keeps employees whose home location appears as a descendant
            // of the given location in LocationsClosure.
            if (homeLocationId != null)
            {
                additionalJoins.Add($"INNER JOIN LocationsClosure lc ON lc.Descendant = {Alias}.HomeLocationId ");

                filters.Add("lc.Ancestor = @homeLocationId");
                parameters.Add(DalFactory.GetDbParameter("@homeLocationId", SqlDbType.Int, homeLocationId));
            }

            // Customer ID is checked only against null, so an empty string still adds a filter for
            // an empty CustomerID.
            if (customerId != null)
            {
                filters.Add($"{Alias}.CustomerID = @customerId");
                parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId));
            }

            // Email is checked with IsNullOrEmpty, so an empty email adds no filter. For example,
            // the root "email" with the value "" gives an action that changes nothing.
            if (!String.IsNullOrEmpty(email))
            {
                filters.Add($"{Alias}.Email = @email");
                parameters.Add(DalFactory.GetDbParameter("@email", SqlDbType.NVarChar, email));
            }
            
        }

        public List<WcfEmployee> FilterByIssuedToolAndToolHomeLocationId(int locationId)
        {
            // Keeps employees who have at least one issued tool where either the tool's home
            // location or the location it was issued at is a descendant of @locationId in
            // LocationsClosure.
            var filters = $@"
EXISTS (SELECT 1 FROM IssuedTools
INNER JOIN Tools ON Tools.ID = IssuedTools.ToolID
INNER JOIN LocationsClosure AS {Alias}_LocationsClosure ON {Alias}_LocationsClosure.Ancestor = @locationId
    AND ({Alias}_LocationsClosure.Descendant = Tools.HomeLocationID OR {Alias}_LocationsClosure.Descendant = IssuedTools.LocationID)
WHERE EmployeeID = {Alias}.ID)";

            var parameters = new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId) };

            return Get(GetDbQuery(filters), parameters);
        }

        /// <summary>
        /// Runs one query per location and keeps an employee only if every query returned them. For
        /// example, with three location IDs, an employee who has the permission at just two of them
        /// appears in two results, so the group count is 2 and not 3, and the employee is dropped.
        /// An empty list runs no query and returns an empty list.
        /// </summary>
        public List<WcfEmployee> FilterByPermissionAtAllLocations(Permissions permission, List<int> locationIds)
        {
            string subQuery = LocationTreeDb.CreatePermissionCheckQuery(Alias + ".ID", "@locationId", permission);

            var result = new List<WcfEmployee>();
            foreach (int currentLocationId in locationIds)
            {
                var parameters = new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, currentLocationId) };
                // The permission subquery is evaluated for each employee row, and a result other
                // than zero counts as having the permission at the current location.
                result.AddRange(Get(GetDbQuery("0 <> (" + subQuery + ")"), parameters));
            }

            return result.GroupBy(e => e.Id).Where(grp => grp.Count() == locationIds.Count).Select(grp => grp.First()).ToList();
        }

        public List<WcfEmployee> FilterByCertificationId(int certificationId)
        {
            // The certification condition sits in the ON clause of an INNER JOIN, so only
            // employees holding that certification are returned.
            var joins =
                $"INNER JOIN EmployeeCertifications ec ON {Alias}.ID = ec.EmployeeId AND ec.CertificationId = @certificationId";

            var parameters = new List<DbParameter> { DalFactory.GetDbParameter("@certificationId", SqlDbType.Int, certificationId) };

            return Get(GetDbQuery(null, joins), parameters);
        }

        public List<WcfEmployee> FilterByHasAssignedTool()
        {
            // DISTINCT makes the subquery give one row per employee, so an employee with several
            // assigned tools still appears once.
            var joins = $"INNER JOIN (SELECT DISTINCT EmployeeId FROM AssignedTools) q ON q.EmployeeId = {Alias}.ID";

            return Get(GetDbQuery(null, joins));
        }

        /// <summary>
        /// Creates a WCFEmployee From a DataReader
        /// </summary>  
        /// <returns></returns>
        public override WcfEmployee ExtractFromDataReader(DbDataReader dr)
        {
            return ExtractFromDataReader(dr, ReadNullableInt(dr, "ID"));
        }

        /// <summary>
        /// A null ID means there is no employee row, and the method returns null before reading any
        /// other column.
        /// </summary>
        internal WcfEmployee ExtractFromDataReader(DbDataReader dr, int? empId)
        {
            if (!empId.HasValue)
            {
                return null;
            }

            string tempBadge = ReadString(dr, "tempBadge");
            WcfTemporaryBadge tempBadgeObj = null;
            
            // A temporary badge object is built only when the temp badge text has more than
            // whitespace. In that case its end time is read as a non-nullable DateTime.
            if (!String.IsNullOrWhiteSpace(tempBadge))
            {
                tempBadgeObj = new WcfTemporaryBadge
                {
                    Badge = tempBadge,
                    EmployeeId = empId.Value,
                    EndTime = ReadDateTime(dr, "tempEndTime")
                };
            }

            var employee = new WcfEmployee
            {
                Id = empId.Value,
                Deactivated = ReadBoolean(dr, "Deactivated"),
                LastName = ReadString(dr, "LastName"),
                FirstName = ReadString(dr, "FirstName"),
                MiddleInitial = ReadString(dr, "MiddleInitial"),
                Title = ReadString(dr, "Title"),
                DisplayName = ReadString(dr, "DisplayName"),
                CustomerId = ReadString(dr, "CustomerID"),
                UserName = ReadString(dr, "UserName"),
                HomeLocationId = ReadInt(dr, "HomeLocationID"),
                ShiftId = ReadNullableInt(dr, "ShiftID"),
                ImageUpdated = ReadNullableDateTime(dr, "ImageUpdated"),
                Email = ReadString(dr, "Email"),
                CellPhone = ReadString(dr, "CellPhone"),
                Carrier = ReadNullableInt(dr, "Carrier"),
                Badge = ReadString(dr, "badge"),
                TemporaryBadge = tempBadgeObj
            };

            int? languageId = ReadNullableInt(dr, "Language");
            // The nullable integer column is cast to the Languages enum, and a null column leaves
            // Language null.
            employee.Language = languageId != null ? (Languages)languageId : (Languages?)null;

            return employee;
        }
    }
}
