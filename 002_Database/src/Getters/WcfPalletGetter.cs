/*
 * Reads pallet rows from the Pallets table into WcfPallet objects, each linking a location to a
 * pallet pocket and a tool pocket. The composite key is the pair of pocket ids. Each filter method
 * builds a predicate over the table alias plus its parameters and hands them to GetDbQuery and Get
 * from AbstractGetter. ExtractFromDataReader maps each returned row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Database.Getters
{
    public class WcfPalletGetter : AbstractGetter<ToolControlSystem.Wcf.WcfPallet, (int PalletPocketId, int ToolPocketId)>
    {
        public override string Table { get; } = "Pallets";

        protected override string LocalAlias { get; } = "pal";

        protected override List<string> ColumnNames { get; } = new List<string>
            {
                "LocationID",
                "PalletPocketID",
                "ToolPocketID",
            };

        public WcfPalletGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
                                : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// Key columns are given by select alias, in the same order as the key tuple: pallet
        /// pocket, then tool pocket.
        /// </summary>
        internal override string PrimaryKey { get { return $"{Alias}_PalletPocketID, {Alias}_ToolPocketID"; } }

        /// <summary>
        /// Both key parts are required ints, so both filters are always equality tests with a
        /// parameter.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters((int PalletPocketId, int ToolPocketId) key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>($"{Alias}.PalletPocketID = @palletPocketId", DalFactory.GetDbParameter("@palletPocketId", SqlDbType.Int, key.PalletPocketId )),
                new Tuple<string, DbParameter>($"{Alias}.ToolPocketID = @toolPocketId", DalFactory.GetDbParameter("@toolPocketId", SqlDbType.Int, key.ToolPocketId ))
            };
        }

        public List<ToolControlSystem.Wcf.WcfPallet> FilterByLocationId(int locationId)
        {
            string predicateText = $"{Alias}.LocationID = @locationId";
            List<DbParameter> predicateParameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId)
            };
            return Get(GetDbQuery(predicateText), predicateParameters);
        }

        public List<ToolControlSystem.Wcf.WcfPallet> FilterByPalletPocketId(int palletPocketId)
        {
            string predicateText = $"{Alias}.PalletPocketID = @palletPocketId";
            List<DbParameter> predicateParameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@palletPocketId", SqlDbType.Int, palletPocketId)
            };
            return Get(GetDbQuery(predicateText), predicateParameters);
        }

        public List<ToolControlSystem.Wcf.WcfPallet> FilterByEitherPocketId(int pocketId)
        {
            // One parameter serves both sides of the OR. The parentheses keep the OR grouped if
            // other conditions are joined to this text. A pocket id of 12 matches rows where
            // either column is 12.
            string predicateText = $"({Alias}.PalletPocketID = @pocketId OR {Alias}.ToolPocketID = @pocketId)";
            List<DbParameter> predicateParameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@pocketId", SqlDbType.Int, pocketId)
            };
            return Get(GetDbQuery(predicateText), predicateParameters);
        }

        public List<ToolControlSystem.Wcf.WcfPallet> FilterByDrawerNumber(int drawerNumber)
        {
            // The inner join matches Pockets on ToolPocketID only, so the drawer is that of the
            // tool pocket. A pallet whose ToolPocketID has no Pockets row is left out. Pockets is
            // joined under its own name, which the predicate uses.
            string otherJoin = "INNER JOIN Pockets ON Pockets.ID = " + Alias + ".ToolPocketID";
            string predicateText = "Pockets.Drawer = @drawerNumber";
            List<DbParameter> predicateParameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@drawerNumber", SqlDbType.Int, drawerNumber)
            };
            return Get(GetDbQuery(predicateText, otherJoin), predicateParameters);
        }

        public override ToolControlSystem.Wcf.WcfPallet ExtractFromDataReader(DbDataReader dr)
        {
            // A null LocationID, as for a row where this table was not joined, yields null rather
            // than a pallet. Otherwise both pocket ids are read as required ints.
            var locationId = ReadNullableInt(dr, "LocationID");
            if (locationId is null)
            {
                return null;
            }

            return new ToolControlSystem.Wcf.WcfPallet
            {
                LocationID = locationId.Value,
                PalletPocketID = ReadInt(dr, "PalletPocketID"),
                ToolPocketID = ReadInt(dr, "ToolPocketID"),
            };
        }
    }
}
