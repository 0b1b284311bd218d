/*
 * Reads and writes region rows (X, Y, Width, Height) in the ROIs table on a single shared
 * connection. Depending on the flag given to the constructor, single inserts either pass the
 * caller's ID or read back one the database assigns. Each drawer query hands a SQL string to
 * GetListOfFilteredToolRoisForDrawer, which binds the drawer number, turns rows into (tool id,
 * region) pairs and keeps one pair per tool.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class RoiDb : IDbDeleteById,  IDbUpdaterFull<WcfRoi>, IDbUpdaterBulk<WcfRoi>
    {
        /// <summary>
        /// isService is stored as mUseIdentityPk and decides how Add produces the new ID.
        /// </summary>
        public RoiDb(DbConnection dbConnection, bool isService)
        {
            mDbConnection = dbConnection;
            mUseIdentityPk = isService;
        }

        /// <summary>
        /// In identity mode the statement ends with DalFactory's output and last-row clauses, and
        /// the result of ExecuteScalar becomes roi.ID. Otherwise the caller's ID is inserted and
        /// nothing is read back.
        /// </summary>
        public void Add(WcfRoi roi)
        {
            using (var dbc = DalFactory.GetDbCommand(
                @"INSERT INTO ROIs
            (
                " + (mUseIdentityPk ? string.Empty : @"ID, ") + @"
                X,
                Y,
                Width,
                Height
            )
            " + (mUseIdentityPk ? DalFactory.OutputInsertedValue("ID") : string.Empty) + @"
            VALUES
            (
                " + (mUseIdentityPk ? string.Empty : @"@id, ") + @"
                @X,
                @Y,
                @Width,
                @Height
            );
            " + (mUseIdentityPk ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty) + @"",
                mDbConnection))
            {
                AddParams(dbc, roi);
                if (!mUseIdentityPk)
                {
                    dbc.ExecuteNonQuery();
                }
                else
                {
                    roi.ID = (int)dbc.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Bulk rows include each item's own ID in either mode.
        /// </summary>
        public void Add(List<WcfRoi> items)
        {
            using (var dt = new DataTable())
            {
                dt.Columns.Add("ID", typeof(int));
                dt.Columns.Add("X", typeof(int));
                dt.Columns.Add("Y", typeof(int));
                dt.Columns.Add("Width", typeof(int));
                dt.Columns.Add("Height", typeof(int));

                for (var x = 0; x < items.Count; x++)
                    dt.Rows.Add(
                        items[x].ID,
                        items[x].X,
                        items[x].Y,
                        items[x].Width,
                        items[x].Height
                        );

                DalFactory.BulkInsert(mDbConnection, "Rois", dt);
            }
        }

        public void Update(WcfRoi item)
        {
            using (var dbc = DalFactory.GetDbCommand(
            @"UPDATE ROIs
            SET
                X = @X,
                Y = @Y,
                Width = @Width,
                Height = @Height
            WHERE ROIs.ID = @id", mDbConnection))
            {
                AddParams(dbc, item);
                dbc.ExecuteNonQuery();
            }
        }

        public void Delete(int id)
        {
            using (var dbc = DalFactory.GetDbCommand(@"DELETE FROM ROIs WHERE ID = @targetId", mDbConnection))
            {
                dbc.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, id));
                dbc.ExecuteNonQuery();
            }
        }

        void AddParams(DbCommand command, WcfRoi roi)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, roi.ID));
            command.Parameters.Add(DalFactory.GetDbParameter("@X", SqlDbType.Int, roi.X));
            command.Parameters.Add(DalFactory.GetDbParameter("@Y", SqlDbType.Int, roi.Y));
            command.Parameters.Add(DalFactory.GetDbParameter("@Width", SqlDbType.Int, roi.Width));
            command.Parameters.Add(DalFactory.GetDbParameter("@Height", SqlDbType.Int, roi.Height));
        }

        /// <summary>
        /// Returns the regions of the pockets in the drawer that hold currently issued tools.
        /// </summary>
        public List<(int ToolID, WcfRoi Roi)> GetListIssuedForDrawer(int drawerNumber)
        {
            return GetListOfFilteredToolRoisForDrawer(
                drawerNumber,
                @"SELECT t.ID as ToolId, Rois.*
                  FROM IssuedTools it
                  INNER JOIN Tools t ON t.ID = it.ToolID
                  INNER JOIN Pockets p ON p.ID = t.PocketID
                  INNER JOIN Rois ON Rois.ID = p.ROIID
                  WHERE p.Drawer = @drawerNumber");
        }

        /// <summary>
        /// Returns tools in the drawer with any of the given status ids; null or empty means any
        /// status. Example: {2, 5} appends AND (ts.StatusID = 2 OR ts.StatusID = 5).
        /// </summary>
        public List<(int ToolID, WcfRoi Roi)> GetListStatusedForDrawer(int drawerNumber, int[] statusTypeIds)
        {
            string subString = string.Empty;
            if (statusTypeIds != null && statusTypeIds.Length > 0)
            {
                subString = $@"AND ({string.Join(" OR ", statusTypeIds.Select((id) => $@"ts.StatusID = {id}"))})";
            }
            return GetListOfFilteredToolRoisForDrawer(
                drawerNumber,
                $@"SELECT t.ID as ToolId, Rois.*
                  FROM ToolStatus ts
                  INNER JOIN Tools t ON t.ID = ts.ToolID
                  INNER JOIN Pockets p ON p.ID = t.PocketID
                  INNER JOIN Rois ON Rois.ID = p.ROIID
                  WHERE p.Drawer = @drawerNumber {subString}");
        }

        /// <summary>
        /// Returns tools in the drawer whose status type has GenerateAlert = 1.
        /// </summary>
        public List<(int ToolID, WcfRoi Roi)> GetListAlertedForDrawer(int drawerNumber)
        {
            return GetListOfFilteredToolRoisForDrawer(
                drawerNumber,
                @"SELECT t.ID as ToolId, Rois.*
                  FROM Toolstatus ts
                  INNER JOIN StatusTypes st ON st.ID = ts.StatusID 
                  INNER JOIN Tools t ON t.ID = ts.ToolID
                  INNER JOIN Pockets p ON p.ID = t.PocketID
                  INNER JOIN Rois ON Rois.ID = p.ROIID
                  WHERE p.Drawer = @drawerNumber AND st.GenerateAlert = 1");
        }

        /// <summary>
        /// Returns tools in the drawer with maintenance of any given type, matched through
        /// MasterMaintenance; null or empty means any maintenance.
        /// </summary>
        public List<(int ToolID, WcfRoi Roi)> GetListMaintenancedForDrawer(int drawerNumber, int[] maintenanceTypeIds)
        {
            string subString = string.Empty;
            if (maintenanceTypeIds != null && maintenanceTypeIds.Length > 0)
            {
                subString = $@"AND ({string.Join(" OR ", maintenanceTypeIds.Select((id) => $@"mm.MaintenanceTypeID = {id}"))})";
            }
            return GetListOfFilteredToolRoisForDrawer(
                drawerNumber,
                $@"SELECT t.ID as ToolId, Rois.*
                  FROM ToolMaintenance tm
                  INNER JOIN MasterMaintenance mm on mm.ID = tm.MasterMaintenanceID
                  INNER JOIN Tools t ON t.ID = tm.ToolID
                  INNER JOIN Pockets p ON p.ID = t.PocketID
                  INNER JOIN Rois ON Rois.ID = p.ROIID
                  WHERE p.Drawer = @drawerNumber {subString}");
        }

        public List<(int ToolID, WcfRoi Roi)> GetListOfFilteredToolRoisForDrawer(int drawerNumber, string commandString)
        {
            using (var dbc = DalFactory.GetDbCommand(commandString, mDbConnection))
            {
                dbc.Parameters.Add(DalFactory.GetDbParameter("@drawerNumber", SqlDbType.Int, drawerNumber));

                using (DbDataReader dr = dbc.ExecuteReader())
                {
                    var retVal = new List<(int ToolID, WcfRoi Roi)>();
                    while (dr.Read())
                    {
                        var newItem = (ToolID: System.Convert.ToInt32(dr["ToolId"]), Roi: ExtractFromDataReader(dr));

                        // A tool can come back in several rows, for example once per status it
                        // has. Only the first row for each tool id is kept, found by scanning the
                        // pairs collected so far.
                        if (!retVal.Any(i => i.ToolID == newItem.ToolID))
                        {
                            retVal.Add(newItem);
                        }
                    }
                    return retVal;
                }
            }
        }

        readonly DbConnection mDbConnection;
        readonly bool mUseIdentityPk;

        /// <summary>
        /// Reads the region columns by name, so the extra ToolId column in the drawer queries does
        /// not affect it.
        /// </summary>
        WcfRoi ExtractFromDataReader(DbDataReader dr)
        {
            return new WcfRoi
            {
                ID = System.Convert.ToInt32(dr["ID"]),
                X = System.Convert.ToInt32(dr["X"]),
                Y = System.Convert.ToInt32(dr["Y"]),
                Height = System.Convert.ToInt32(dr["Height"]),
                Width = System.Convert.ToInt32(dr["Width"]),
            };
        }
    }
}
