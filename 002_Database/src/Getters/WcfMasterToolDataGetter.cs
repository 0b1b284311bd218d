using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfMasterToolDataGetter : AbstractGetter<WcfMasterToolData>
    {
        public override string Table { get; } = "MasterToolsData";
        protected override string LocalAlias { get; } = "mtd";
        protected override List<string> ColumnNames { get; } = new List<string> {"MasterToolID", "SignatureConstants"};

        public WcfMasterToolDataGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        /// <summary>
        /// The key is MasterToolID. This table has no separate ID column.
        /// </summary>
        internal override string PrimaryKey => Alias + "_MasterToolID";

        internal override List<System.Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) => 
            new List<System.Tuple<string, DbParameter>>
            {
                new System.Tuple<string, DbParameter>(
                    Alias + ".MasterToolID = @targetId",
                    DalFactory.GetDbParameter( "@targetId", SqlDbType.Int, key)
                )
            };

        /// <summary>Not supported because this table keys off of the Id of the master tool table</summary>
        public override int GetNextAvailableLocalId() { throw new System.NotSupportedException(); }

        /// <summary>
        /// Gets the maximum value of the MasterToolId column in the database.
        /// This should not be used for id translation.
        /// Used for incremental database updating functionality.
        /// </summary>
        public override int GetMaxId() => GetMaxId("MasterToolID");

        /// <summary>Gets the wcf object records whose master tool id, is in the pockets of a certain drawer</summary>
        /// <param name="drawer">The drawer for which to retrieve pockets. If null, no drawer filter is used</param>
        /// <returns>A list of wcf master tool data objects</returns>
        public List<WcfMasterToolData> FilterByDrawer(int? drawer)
        {
            // With no drawer, the Pockets subquery is unfiltered, so tools in any pocket qualify.
            // The @drawer parameter is still supplied, with -1, either way.
            var drawerFilter = drawer == null
                ? string.Empty
                : "WHERE Drawer = @drawer";

            var queryParams = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@drawer", SqlDbType.Int, drawer ?? -1)
            };

            // IN collapses tools held in several pockets to one result each.
            var filters = Alias + ".MasterToolID IN (SELECT MasterToolID FROM Pockets " + drawerFilter + ")";

            return Get(GetDbQuery(filters), queryParams);
        }


        /// <summary>Extracts the object</summary>
        /// <param name="dr">The open datareader</param>
        /// <returns>The specific object filled with values</returns>
        public override WcfMasterToolData ExtractFromDataReader(DbDataReader dr)
        {
            // A null MasterToolID means there is no row, so null is returned.
            var matsterToolId = ReadNullableInt(dr, "MasterToolID");
            if (matsterToolId == null) return null;

            return new WcfMasterToolData
            {
                MasterToolId = matsterToolId.Value,
                SignatureConstants = ReadString(dr, "SignatureConstants")
            };
        }
    }
}
