/*
 * Reads rows of the ROIs table into WcfRoi objects and selects them through the Pockets table,
 * where a pocket points at its ROI by ROIID. FilterByLocationId builds its query with the base
 * GetDbQuery and a temporary pocket getter. The other filters write their own SQL around the
 * Selects column list, Table and Alias. Every filter passes its values as Int parameters made by
 * DalFactory to the base Get, and ExtractFromDataReader maps each row to a WcfRoi.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfRoiGetter : AbstractGetter<WcfRoi>
    {
        public override string Table { get; } = "ROIs";

        protected override string LocalAlias { get; } = "r";

        /// <summary>
        /// ExtractFromDataReader reads these same five names, so a column added here needs a
        /// matching read there.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "X",
            "Y",
            "Width",
            "Height"
        };

        public WcfRoiGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        public List<WcfRoi> FilterByLocationId(int locationId)
        {
            // The pocket getter is given this getter's Alias as its inherited alias, so its join
            // text and alias are built next to the ROI table. It is never queried itself; only its
            // LeftJoin and Alias strings are borrowed.
            var tmpPocketGetter = new WcfPocketGetter(mDbConnection, Alias);
            // Links each pocket to the ROI it references. A ROI used by several pockets at the
            // location can come back once per pocket.
            var leftJoin = $"{tmpPocketGetter.LeftJoin}.ROIID = {Alias}.ID" ;
            var filters = $"{tmpPocketGetter.Alias}.LocationID = @locationID";
            var parameters = new List<DbParameter>(1)
            {
                DalFactory.GetDbParameter("@locationID", SqlDbType.Int, locationId)
            };
            var query = GetDbQuery(filters, leftJoin);
            return Get(query, parameters);
        }

        public List<WcfRoi> FilterByLocationIdAndDrawer(int locationId, int drawerNumber)
        {
            // Starting from Pockets with an inner join returns only ROIs that some pocket at this
            // location and drawer references, one row per such pocket.
            var query = $@"SELECT {Selects} 
                FROM Pockets p
                  INNER JOIN {Table} AS {Alias} ON {Alias}.ID = p.ROIID
                  WHERE p.LocationId = @locationID
                    AND p.Drawer = @drawerNumber";
            var parameters = new List<DbParameter>(2)
            {
                DalFactory.GetDbParameter("@locationID", SqlDbType.Int, locationId),
                DalFactory.GetDbParameter("@drawerNumber", SqlDbType.Int, drawerNumber)
            };
            return Get(query, parameters);
        }

        /// <summary>
        /// The drawer number comes first in the argument list, before the employee ID.
        /// </summary>
        public List<WcfRoi> FilterByIssuedEmployeeIdAndDrawer(int drawerNumber, int employeeId)
        {
            // Follows issued record to tool, to its pocket, to that pocket's ROI, so a ROI is
            // returned for each tool issued to the employee whose pocket lies in the drawer.
            var query = $@"SELECT {Selects} 
                FROM IssuedTools it
                  INNER JOIN Tools t ON t.ID = it.ToolID
                  INNER JOIN Pockets p ON p.ID = t.PocketID
                  INNER JOIN {Table} AS {Alias} ON {Alias}.ID = p.ROIID
                  WHERE it.EmployeeID = @employeeId
                    AND p.Drawer = @drawerNumber";
            var parameters = new List<DbParameter>(2)
            {
                DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId),
                DalFactory.GetDbParameter("@drawerNumber", SqlDbType.Int, drawerNumber)
            };
            return Get(query, parameters);
        }

        public List<WcfRoi> FilterBy_UndefinedStatusForEmployee_NotIssued_Drawer(int drawerNumber, int includedStatusEmployeeId)
        {
            // The LEFT JOIN to IssuedTools with it.ToolID IS NULL keeps only tools that have no
            // issued record. The rest keeps status rows set by this employee whose status type has
            // UndefinedState = 1 and whose pocket is in the drawer.
            var query = $@"SELECT {Selects}
                  FROM ToolStatus ts
                  INNER JOIN StatusTypes st ON st.ID = ts.StatusId
                  INNER JOIN Tools t ON t.ID = ts.ToolID
                  LEFT JOIN IssuedTools it ON it.ToolID = t.ID
                  INNER JOIN Pockets p ON p.ID = t.PocketID
                  INNER JOIN {Table} AS {Alias} ON {Alias}.ID = p.ROIID
                  WHERE ts.EmployeeId = @includedStatusEmployeeId 
                    AND st.UndefinedState = 1
                    AND p.Drawer = @drawerNumber
                    AND it.ToolID IS NULL";
            var parameters = new List<DbParameter>(2)
            {
                DalFactory.GetDbParameter("@includedStatusEmployeeId", SqlDbType.Int, includedStatusEmployeeId),
                DalFactory.GetDbParameter("@drawerNumber", SqlDbType.Int, drawerNumber),
            };
            return Get(query, parameters);
        }

        public List<WcfRoi> FilterBy_UndefinedStatusNotForEmployee_NotIssued_Drawer(int drawerNumber, int excludedStatusEmployeeId)
        {
            // Same query as the method above except ts.EmployeeId <> the given ID. Under SQL
            // comparison rules, a status row whose EmployeeId is NULL matches neither this method
            // nor the one above.
            var query = $@"SELECT {Selects}
                  FROM ToolStatus ts
                  INNER JOIN StatusTypes st ON st.ID = ts.StatusId
                  INNER JOIN Tools t ON t.ID = ts.ToolID
                  LEFT JOIN IssuedTools it ON it.ToolID = t.ID
                  INNER JOIN Pockets p ON p.ID = t.PocketID
                  INNER JOIN {Table} AS {Alias} ON {Alias}.ID = p.ROIID
                  WHERE ts.EmployeeId <> @excludedStatusEmployeeId 
                    AND st.UndefinedState = 1
                    AND p.Drawer = @drawerNumber
                    AND it.ToolID IS NULL";
            var parameters = new List<DbParameter>(2)
            {
                DalFactory.GetDbParameter("@excludedStatusEmployeeId", SqlDbType.Int, excludedStatusEmployeeId),
                DalFactory.GetDbParameter("@drawerNumber", SqlDbType.Int, drawerNumber),
            };
            return Get(query, parameters);
        }

        public WcfRoi GetByPocketId(int pocketId)
        {
            // Yields at most one row per pocket ID. FirstOrDefault returns null when the pocket
            // does not exist or has no matching ROI.
            var query = $@"SELECT {Selects} 
            FROM Pockets p
            INNER JOIN {Table} AS {Alias} ON p.RoiID = {Alias}.ID
            WHERE p.ID = @targetID";
            var parameters = new List<DbParameter>(1)
            {
                DalFactory.GetDbParameter("@targetID", SqlDbType.Int, pocketId)
            };
            return Get(query, parameters).FirstOrDefault();
        }

        public List<WcfRoi> FilterByNoPocketReference()
        {
            // The LEFT JOIN with p.ID IS NULL keeps only ROIs that no pocket references. This
            // query takes no parameters.
            var query = $@"SELECT {Selects}
                  FROM {Table} AS {Alias}
                  LEFT JOIN Pockets p ON p.ROIID = {Alias}.ID
                  WHERE p.ID IS NULL";
            return Get(query);
        }

        public override WcfRoi ExtractFromDataReader(DbDataReader dr)
        {
            // A row without an ROI ID yields null instead of a WcfRoi with zeroed fields.
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
            {
                return null;
            }

            var roi = new WcfRoi
            {
                ID = id.Value,
                X = ReadInt(dr, "X"),
                Y = ReadInt(dr, "Y"),
                Height = ReadInt(dr, "Height"),
                Width = ReadInt(dr, "Width"),
            };
            return roi;
        }
    }
}
