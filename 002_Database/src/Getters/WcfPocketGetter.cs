/*
 * Reads tool-drawer pockets from the Pockets table into WcfPocket objects. Most queries go through
 * AbstractGetter: GetDbQuery builds the SQL from predicates and an optional extra join, then Get
 * runs it. GetByKitChildToolId instead writes its own SQL around the base Selects. The list
 * filters return every match, while the Get methods take only the first row and return null when
 * none match.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;

namespace Database.Getters
{
    public class WcfPocketGetter : AbstractGetter<ToolControlSystem.Wcf.WcfPocket>
    {
        public override string Table { get; } = "Pockets";

        /// <summary>
        /// The alias comes from a static property so other code can refer to this table's alias
        /// without constructing a getter.
        /// </summary>
        protected override string LocalAlias => StaticLocalAlias;

        public static string StaticLocalAlias => "p";

        protected override List<string> ColumnNames { get; } = new List<string>
            {
                "ID",
                "LocationID",
                "Drawer",
                "Tolerance",
                "ROIID",
                "MasterToolID",
                "FoamFilePartNumber",
                "FoamFileSNumber"
            };

        public WcfPocketGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
                                    : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        /// <summary>
        /// Searches by <paramref name="drawer"/> and <paramref name="deviceLocationId"/> and
        /// returns a list of pockets matching the filter.
        /// </summary>
        /// <param name="drawer">The drawer to be included in the search</param>
        /// <param name="deviceLocationId">The location of the device to be included
        /// in the search</param>
        /// <returns>List of pockets matching the filter</returns>
        public List<ToolControlSystem.Wcf.WcfPocket> FilterByDrawerAndDeviceLocation(int drawer, int deviceLocationId)
        {
            // Both conditions are passed as separate predicates, each qualified by Alias and bound
            // to its own parameter.
            List<string> predicate = new List<string>
                {
                    $"{Alias}.Drawer = @drawer",
                    $"{Alias}.LocationID = @locationId",
                };

            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@drawer", SqlDbType.Int, drawer),
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, deviceLocationId),
            };

            var dbQuery = GetDbQuery(predicate, null, null);
            return Get(dbQuery, parameters);
        }

        public List<ToolControlSystem.Wcf.WcfPocket> FilterByDeviceLocation(int deviceLocationId)
        {
            List<string> predicate = new List<string>
                {
                    $"{Alias}.LocationID = @locationId",
                };

            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, deviceLocationId),
            };

            var dbQuery = GetDbQuery(predicate, null, null);
            return Get(dbQuery, parameters);
        }

        /// <summary>
        /// Searches by <paramref name="drawer"/> and <paramref name="sNumber"/> (ToolPocketNumber, e.g.
        /// ToolTray-Seq/Coordinates) and returns a pocket matching the filter.
        /// </summary>
        /// <param name="drawer">The drawer to be included in the search</param>
        /// <param name="sNumber">The compartment number to be included in the search</param>
        /// <returns>Pocket matching the filter</returns>
        public ToolControlSystem.Wcf.WcfPocket GetByDrawerAndSNumber(int drawer, int sNumber)
        {
            // FoamFileSNumber is nullable in the row, so pockets without an s-number never match
            // this equality test.
            List<string> predicate = new List<string>
                {
                    $"{Alias}.Drawer = @drawer",
                    $"{Alias}.FoamFileSNumber = @sNumber",
                };

            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@drawer", SqlDbType.Int, drawer),
                DalFactory.GetDbParameter("@sNumber", SqlDbType.Int, sNumber),
            };

            var dbQuery = GetDbQuery(predicate, null, null);
            // If several pockets share the drawer and s-number, the first row the query returns
            // wins. If none match, the result is null.
            return Get(dbQuery, parameters).FirstOrDefault();
        }

        /// <summary>
        /// Finds the pocket holding a tool by inner joining Tools on PocketID and filtering on the
        /// tool ID. A tool whose PocketID matches no pocket gives null.
        /// </summary>
        public ToolControlSystem.Wcf.WcfPocket GetByToolId(int toolId)
        {
            string otherJoin = $"INNER JOIN Tools ON Tools.PocketID = {Alias}.ID";
            List<string> predicate = new List<string>
                {
                    $"Tools.ID = @toolId",
                };

            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId),
            };

            var dbQuery = GetDbQuery(predicate, otherJoin);
            return Get(dbQuery, parameters).FirstOrDefault();
        }

        /// <summary>
        /// Searches by <paramref name="roiId" /> and returns the first pocket matching the filter.
        /// </summary>
        /// <param name="roiId">The pocket's ROIID to be included in the search</param>
        /// <returns>Pocket matching the filter</returns>
        public ToolControlSystem.Wcf.WcfPocket GetByRoiId(int roiId)
        {
            // Returns the first pocket with this ROIID, or null when no pocket has it.
            List<string> predicate = new List<string>
                {
                    $"ROIID = @roiId"
                };

            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@roiId", SqlDbType.Int, roiId)
            };

            var dbQuery = GetDbQuery(predicate, null, null);
            return Get(dbQuery, parameters).FirstOrDefault();
        }

        /// <summary>
        /// Finds the pocket of the kit that contains a child tool. ToolsParentChild maps the child
        /// to its TopParentID, that top-level tool is looked up in Tools, and its PocketID selects
        /// the pocket. For child 42 with top parent 7 stored in pocket 15, the result is pocket 15.
        /// </summary>
        public ToolControlSystem.Wcf.WcfPocket GetByKitChildToolId(int childToolId)
        {
            // The SQL is written by hand because the pocket is reached through two joins before
            // this table. The base Selects still supply the column list, and the table is joined
            // under Alias, so ExtractFromDataReader can read the row as usual.
            string sql = $"SELECT {Selects} " + @"
                FROM ToolsParentChild tpc
                INNER JOIN Tools t ON t.ID = tpc.TopParentID
                INNER JOIN " + Table + " AS " + Alias + " ON " + Alias + @".ID = t.PocketID
                  WHERE tpc.ChildID = @childToolId";

            List<DbParameter> parameters = new List<DbParameter>(2)
            {
                DalFactory.GetDbParameter("@childToolId", SqlDbType.Int, childToolId),
            };

            return Get(sql, parameters).FirstOrDefault();
        }

        public override ToolControlSystem.Wcf.WcfPocket ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID yields null. Tolerance and FoamFileSNumber may be null, while LocationID,
            // Drawer, ROIID and MasterToolID are read as required ints.
            var id = ReadNullableInt(dr, "ID");
            if (id is null)
            {
                return null;
            }

            return new ToolControlSystem.Wcf.WcfPocket
            {
                ID = id.Value,
                LocationID = ReadInt(dr, "LocationID"),
                Drawer = ReadInt(dr, "Drawer"),
                Tolerance = ReadNullableInt(dr, "Tolerance"),
                ROIID = ReadInt(dr, "ROIID"),
                MasterToolID = ReadInt(dr, "MasterToolID"),
                FoamFilePartNumber = ReadString(dr, "FoamFilePartNumber"),
                FoamFileSNumber = ReadNullableInt(dr, "FoamFileSNumber")
            };
        }
    }
}
