/*
 * Reads rows of the LocationsFavorites table, each pairing a LocationID with a FavoriteID, keyed
 * on both columns as an (int, int) tuple. The filter methods build either a filter list or an
 * extra join, plus matching parameters. They pass these to GetDbQuery and run the query through
 * Get, which turns each row into a WcfIdRelation via ExtractFromDataReader.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    //WcfLocationsFavorites, LocationsFavorites
    public class WcfLocationsFavoritesGetter : AbstractGetter<WcfIdRelation, (int, int)>
    {
        public override string Table { get; } = "LocationsFavorites";
        protected override string LocalAlias { get; } = "lf";
        protected override List<string> ColumnNames { get; } = new List<string> {"LocationID", "FavoriteID" };

        public WcfLocationsFavoritesGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        /// <summary>
        /// The key is composite, so the two aliased column names are joined with a comma; with
        /// alias lf this reads "lf_LocationID, lf_FavoriteID".
        /// </summary>
        internal override string PrimaryKey =>  Alias+"_LocationID, "+ Alias +"_FavoriteID";


        /// <summary>
        /// Item1 of the key is matched against LocationID and Item2 against FavoriteID, and both
        /// conditions are returned so the caller can require the exact pair.
        /// </summary>
        internal override List<System.Tuple<string, DbParameter>> GetPrimaryKeyFilters((int, int) key) =>
            new List<System.Tuple<string, DbParameter>>
            {
                new System.Tuple<string, DbParameter> (
                    Alias +".LocationID = @locationID", 
                    DalFactory.GetDbParameter("@locationID", SqlDbType.Char, key.Item1)
                ),
                new System.Tuple<string, DbParameter> (
                    Alias +".FavoriteID = @favoriteID", 
                    DalFactory.GetDbParameter("@favoriteID",  SqlDbType.Char, key.Item2)
                )
            };

        /// <summary>Gets a group of favorites filtered by a location tree branch</summary>
        /// <param name="branchLocationId">The selected location tree's branch id</param>
        /// <returns>List of locations favorites records</returns>
        public List<WcfIdRelation> FilterByLocationTreeBranch(int branchLocationId)
        {
            // The inner join keeps only favorites whose LocationID is recorded as an Ancestor of
            // the branch location in LocationsClosure, so the result follows the tree upward from
            // the branch rather than down into it.
            string additionalJoin = $@"
                INNER JOIN LocationsClosure 
                ON LocationsClosure.Descendant = @branchLocationID AND LocationsClosure.Ancestor = {Alias}.LocationID";

            List<DbParameter> queryParams = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@branchLocationID", SqlDbType.Int, branchLocationId)
            };

            // No where-filters are given; the join alone narrows the rows, and its parameter
            // travels in queryParams.
            return Get(GetDbQuery(null, additionalJoin), queryParams);
        }



        /// <summary> Gets a group of favorites filtered by a location id </summary>
        /// <param name="locationId">The location identifier</param>
        /// <returns>List of locations favorites records</returns>
        public List<WcfIdRelation> FilterByLocationId(int locationId)
        {
            List<string> filters = new List<string>
            {
                Alias + ".LocationId = @locationId"
            };

            List<DbParameter> queryParams = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId)
            };

            // Returns only the favorites of this one location, with no expansion through the
            // location tree.
            return Get(GetDbQuery(filters), queryParams);
        }

        /// <summary>Extracts the object</summary>
        /// <param name="dr">The open datareader</param>
        /// <returns>The specific object filled with values</returns>
        public override WcfIdRelation ExtractFromDataReader(DbDataReader dr)
        {
            // A null LocationID, as an unmatched left join would give, yields null instead of a
            // relation.
            int? locationId = ReadNullableInt(dr, "LocationID");
            if (locationId == null) return null;

            return new WcfIdRelation
            {
                Id1 = locationId.Value,
                Id2 = ReadInt(dr, "FavoriteID"),
            };
        }
    }
}
