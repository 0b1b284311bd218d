/*
 * Stores stock-level limits per location and master tool in the ToolQuantityMonitors table, keyed
 * by the pair of LocationID and MasterToolID. Single-row writes share AddCommandParameters, while
 * the list overload sends a DataTable through DalFactory.BulkInsert. Every read builds its objects
 * through ExtractFromDataReader. GetListOfAllForLocation reaches monitors at locations under a
 * given one by joining the LocationsClosure table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class ToolQuantityMonitorsDb : IDbUpdater<WcfToolQuantityMonitor>, IDbUpdaterBulk<WcfToolQuantityMonitor>
    {
        private readonly DbConnection mDbConnection;

        public ToolQuantityMonitorsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfToolQuantityMonitor item)
        {
            const string xaml = @"INSERT INTO ToolQuantityMonitors
            (LocationID, MasterToolID, Minimum, Maximum, ReorderPoint, ReorderQuantity)
            VALUES
            (@locationID, @masterToolID, @minimum, @maximum, @reorderPoint, @reorderQuantity)";

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                AddCommandParameters(command, item);
                command.ExecuteNonQuery();
            }
        }

        public void Add(List<WcfToolQuantityMonitor> items)
        {
            using (var dataTable = new DataTable())
            {
                // Rows are filled by position in Rows.Add below, so this column order must match
                // that argument order; the names are the ToolQuantityMonitors columns handed to
                // BulkInsert.
                dataTable.Columns.Add("LocationID", typeof(int));
                dataTable.Columns.Add("MasterToolID", typeof(int));
                dataTable.Columns.Add("Minimum", typeof(decimal));
                dataTable.Columns.Add("Maximum", typeof(decimal));
                dataTable.Columns.Add("ReorderPoint", typeof(decimal));
                dataTable.Columns.Add("ReorderQuantity", typeof(decimal));

                for (var i = 0; i < items.Count; i++)
                {
                    dataTable.Rows.Add(
                        items[i].LocationID,
                        items[i].MasterToolID,
                        items[i].Minimum,
                        items[i].Maximum,
                        items[i].ReorderPoint,
                        items[i].ReorderQuantity);
                }

                // All items go in one BulkInsert call rather than one INSERT per item.
                DalFactory.BulkInsert(mDbConnection, "ToolQuantityMonitors", dataTable);
            }
        }

        public void Update(WcfToolQuantityMonitor item)
        {
            // Only the four limit columns change. LocationID and MasterToolID select the row, so a
            // monitor cannot be moved by this method, and nothing is added when no row matches.
            const string xaml = @"UPDATE ToolQuantityMonitors
            SET
                Minimum = @minimum,
                Maximum = @maximum,
                ReorderPoint = @reorderPoint,
                ReorderQuantity = @reorderQuantity
            WHERE LocationID = @locationID AND MasterToolID = @masterToolID";

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                AddCommandParameters(command, item);
                command.ExecuteNonQuery();
            }
        }

        public void Delete(WcfToolQuantityMonitor item)
        {
            const string xaml = @"DELETE FROM ToolQuantityMonitors WHERE LocationID = @locationID AND MasterToolID = @masterToolID";

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                AddCommandParameters(command, item);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads every row with no filter and maps each one through ExtractFromDataReader; an empty
        /// table yields an empty list, not null.
        /// </summary>
        public List<WcfToolQuantityMonitor> GetListOfAll()
        {
            const string xaml = @"SELECT * FROM ToolQuantityMonitors";

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            using (var dr = command.ExecuteReader())
            {
                var result = new List<WcfToolQuantityMonitor>();

                while (dr.Read())
                {
                    result.Add(ExtractFromDataReader(dr));
                }

                return result;
            }
        }

        public List<WcfToolQuantityMonitor> GetListOfAllForLocation(int locationID, int? masterToolId = null)
        {
            // The MasterToolID filter text and its parameter are added under the same null check,
            // so the statement never names a parameter the command lacks.
            var optionalMasterIdFilter = string.Empty;
            if (masterToolId != null)
            {
                optionalMasterIdFilter = " AND MasterToolID = @masterToolID";
            }

            // The join keeps monitors whose LocationID is a Descendant of @locationID in
            // LocationsClosure, so one call covers a whole subtree of locations. Whether the
            // location's own monitors appear depends on the closure holding a row that pairs the
            // location with itself. ExtractFromDataReader reads columns by name, so the closure
            // columns that SELECT * adds are ignored.
            var xaml = @"
SELECT * FROM ToolQuantityMonitors 
INNER JOIN LocationsClosure as lc ON lc.Descendant = LocationID 
WHERE lc.Ancestor = @locationID " + optionalMasterIdFilter;

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, locationID));

                if (masterToolId != null)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@masterToolID", SqlDbType.Int, masterToolId));
                }

                using (var dr = command.ExecuteReader())
                {
                    var result = new List<WcfToolQuantityMonitor>();

                    while (dr.Read())
                    {
                        result.Add(ExtractFromDataReader(dr));
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Returns the first matching row, or null when the pair has no monitor.
        /// </summary>
        public WcfToolQuantityMonitor GetByIds(int locationId, int masterToolId)
        {
            const string xaml = "SELECT * FROM ToolQuantityMonitors WHERE LocationID = @locationId AND MasterToolID = @masterToolId";

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId",     SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@masterToolId",   SqlDbType.Int, masterToolId));

                using (var dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return ExtractFromDataReader(dr);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Both key IDs are always bound, and each empty limit is bound as DBNull so it is stored
        /// as NULL.
        /// </summary>
        private void AddCommandParameters(DbCommand command, WcfToolQuantityMonitor item)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@locationID",         SqlDbType.Int,      item.LocationID));
            command.Parameters.Add(DalFactory.GetDbParameter("@masterToolID",       SqlDbType.Int,      item.MasterToolID));
            command.Parameters.Add(DalFactory.GetDbParameter("@minimum",            SqlDbType.Decimal,  item.Minimum ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@maximum",            SqlDbType.Decimal,  item.Maximum ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@reorderPoint",       SqlDbType.Decimal,  item.ReorderPoint ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@reorderQuantity",    SqlDbType.Decimal,  item.ReorderQuantity ?? (object)DBNull.Value));
        }

        /// <summary>
        /// LocationID and MasterToolID are read as non-null ints, so a NULL in either makes
        /// Convert.ToInt32 throw. Each limit column maps NULL to a null decimal and passes any
        /// other value through Convert.ToDecimal.
        /// </summary>
        private static WcfToolQuantityMonitor ExtractFromDataReader(DbDataReader dr)
        {
            var item = new WcfToolQuantityMonitor
            {
                LocationID      = Convert.ToInt32(dr["LocationID"]),
                MasterToolID    = Convert.ToInt32(dr["MasterToolID"])
            };

            item.Minimum          = !Convert.IsDBNull(dr["Minimum"])          ? Convert.ToDecimal(dr["Minimum"])          : (decimal?)null;
            item.Maximum          = !Convert.IsDBNull(dr["Maximum"])          ? Convert.ToDecimal(dr["Maximum"])          : (decimal?)null;
            item.ReorderPoint     = !Convert.IsDBNull(dr["ReorderPoint"])     ? Convert.ToDecimal(dr["ReorderPoint"])     : (decimal?)null;
            item.ReorderQuantity  = !Convert.IsDBNull(dr["ReorderQuantity"])  ? Convert.ToDecimal(dr["ReorderQuantity"])  : (decimal?)null;

            return item;
        }
    }
}
