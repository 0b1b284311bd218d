/*
 * Stores links between a location and its favorites in LocationsFavorites, with Id1 as LocationID
 * and Id2 as FavoriteID. Single and bulk Add insert rows without checking for duplicates. Delete
 * removes the rows matching whichever of the two ids is set.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class LocationsFavoritesDb : IDbUpdater<WcfIdRelation>,
                                        IDbUpdaterBulk<WcfIdRelation>,
                                        IDbDelete<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public LocationsFavoritesDb(DbConnection dbConnection) => mDbConnection = dbConnection;

        public void Add(WcfIdRelation locationFavorite)
        {
            using (var command = DalFactory.GetDbCommand(
            @"INSERT INTO LocationsFavorites (LocationID, FavoriteID)
            VALUES (@locationId, @favoriteId)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationFavorite.Id1));
                command.Parameters.Add(DalFactory.GetDbParameter("@favoriteId", SqlDbType.Int, locationFavorite.Id2));
                command.ExecuteNonQuery();
            }
        }

        public void Add(List<WcfIdRelation> locationsFavorites)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("LocationID", typeof(int));
                dataTable.Columns.Add("FavoriteID", typeof(int));

                for (int i = 0; i < locationsFavorites.Count; i++)
                    dataTable.Rows.Add(locationsFavorites[i].Id1, locationsFavorites[i].Id2);

                DalFactory.BulkInsert(mDbConnection, "LocationsFavorites", dataTable);
            }
        }

        public void Delete(WcfIdRelation locationFavorite)
        {
            // Without this return, both ids at -1 would leave the condition list empty and the SQL
            // would end in a bare "where".
            if (locationFavorite.Id1 == -1 && locationFavorite.Id2 == -1)
                return;

            var parameters = new List<string>();
            if (locationFavorite.Id1 != -1)
                parameters.Add("LocationID = @locationId");
            if (locationFavorite.Id2 != -1)
                parameters.Add("FavoriteID = @favoriteId");

            using (var command = DalFactory.GetDbCommand(
            @"DELETE FROM LocationsFavorites where " + string.Join(" AND ", parameters), mDbConnection))
            {
                // Both parameters are bound even when the text refers to only one; the
                // unreferenced one simply goes unused.
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationFavorite.Id1));
                command.Parameters.Add(DalFactory.GetDbParameter("@favoriteId", SqlDbType.Int, locationFavorite.Id2));
                command.ExecuteNonQuery();
            }
        }
    }
}
