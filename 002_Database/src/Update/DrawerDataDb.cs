/*
 * Reads and writes the per-drawer training and bad-scan record in the DrawerData table, with every
 * command using the one DbConnection given at construction. Single records are written by a
 * parameterized insert or update, and many records at once through a DataTable bulk load.
 * UpdateTrainingDates reads the current row, marks the requested trainings completed and then
 * inserts or updates it. Writes that devices must see are followed by a PendingUpdate entry keyed
 * by drawer number. RefreshDrawerStates changes nothing in the database; it fills caller-supplied
 * display objects from an aggregate query over tools, pockets, statuses and issues.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database.DisplayClasses;

namespace Database.Update
{
    public class DrawerDataDb : IDbUpdaterBulk<WcfDrawerData>
    {
        /// <summary>
        /// Shared by every command and by the PendingUpdateDb built in CreatePendingUpdate; this
        /// class neither opens nor disposes it, so the caller owns its lifetime.
        /// </summary>
        private readonly DbConnection mDbConnection;

        public DrawerDataDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Inserts one row including DrawerNumber, with values bound by AddParameters, so the
        /// placeholder names here must stay in step with that method.
        /// </summary>
        public void Add(WcfDrawerData drawerData)
        {
            using (var command = DalFactory.GetDbCommand(
                @"INSERT INTO DrawerData
            (
                DrawerNumber,
                ValidCameraTraining,
                CameraTrainingDateTime,
                ValidSignatureTraining,
                FullSignatureTrainingDateTime,
                HasIndividualSignatureTraining,
                IndividualSignatureTrainingDateTime,
                BadScan,
                BadScanDateTime
            )
            VALUES
            (
                @drawerNumber,
                @validCameraTraining,
                @cameraTrainingDateTime,
                @validSignatureTraining,
                @fullSignatureTrainingDateTime,
                @hasIndividualSignatureTraining,
                @individualSignatureTrainingDateTime,
                @badScan,
                @badScanDateTime
            )", mDbConnection))
            {
                AddParameters(command, drawerData);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads many records in one call: it builds an in-memory table whose column names and
        /// types mirror DrawerData and hands it to DalFactory.BulkInsert, instead of running one
        /// INSERT per item.
        /// </summary>
        public void Add(List<WcfDrawerData> items)
        {
            using (var drawerDataTable = new DataTable())
            {
                drawerDataTable.Columns.Add("DrawerNumber", typeof(int));
                drawerDataTable.Columns.Add("ValidCameraTraining", typeof(bool));
                drawerDataTable.Columns.Add("CameraTrainingDateTime", typeof(DateTime));
                drawerDataTable.Columns.Add("ValidSignatureTraining", typeof(bool));
                drawerDataTable.Columns.Add("FullSignatureTrainingDateTime", typeof(DateTime));
                drawerDataTable.Columns.Add("HasIndividualSignatureTraining", typeof(bool));
                drawerDataTable.Columns.Add("IndividualSignatureTrainingDateTime", typeof(DateTime));
                drawerDataTable.Columns.Add("BadScan", typeof(bool));
                drawerDataTable.Columns.Add("BadScanDateTime", typeof(DateTime));

                for (int i = 0; i < items.Count; i++)
                {
                    // Values are given by position, so their order must match the Columns.Add
                    // order above; a new DrawerData column has to be added in both places.
                    drawerDataTable.Rows.Add(items[i].DrawerNumber, items[i].ValidCameraTraining,
                        items[i].CameraTrainingDateTime, items[i].ValidSignatureTraining,
                        items[i].FullSignatureTrainingDateTime, items[i].HasIndividualSignatureTraining,
                        items[i].IndividualSignatureTrainingDateTime, items[i].BadScan,
                        items[i].BadScanDateTime);
                }

                DalFactory.BulkInsert(mDbConnection, "DrawerData", drawerDataTable);
            }
        }

        /// <summary>
        /// Writes the record first and then queues a DrawerData pending update tagged with the
        /// given location id, so the pending entry refers to data already stored.
        /// </summary>
        public void UpdateWithPendingUpdate(WcfDrawerData drawerData, int deviceLocationId)
        {
            Update(drawerData);
            CreatePendingUpdate(drawerData, deviceLocationId);
        }

        /// <summary>
        /// The change is identified by type DrawerData with the drawer number as UpdateId and is
        /// stamped with the current UTC time; storing or merging it is left to
        /// PendingUpdateDb.UpdateForDevice.
        /// </summary>
        private void CreatePendingUpdate(WcfDrawerData drawerData, int deviceLocationId)
        {
            var pendingUpdateDb = new PendingUpdateDb(mDbConnection);
            pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate()
            {
                UpdateType = PendingUpdateTypes.DrawerData,
                UpdateId = drawerData.DrawerNumber,
                TimeUpdated = DateTime.UtcNow,
                LocationId = deviceLocationId
            });
        }

        /// <summary>
        /// Overwrites every data column of the row whose DrawerNumber matches; if no row matches,
        /// nothing changes and no error is raised here, which is why UpdateTrainingDates checks for
        /// a row and calls Add instead.
        /// </summary>
        public void Update(WcfDrawerData drawerData)
        {
            using (var command = DalFactory.GetDbCommand(
                @"UPDATE DrawerData
            SET
                ValidCameraTraining = @validCameraTraining,
                CameraTrainingDateTime = @cameraTrainingDateTime,
                ValidSignatureTraining = @validSignatureTraining,
                FullSignatureTrainingDateTime = @fullSignatureTrainingDateTime,
                HasIndividualSignatureTraining = @hasIndividualSignatureTraining,
                IndividualSignatureTrainingDateTime = @individualSignatureTrainingDateTime,
                BadScan = @badScan,
                BadScanDateTime = @badScanDateTime
            WHERE DrawerNumber = @drawerNumber", mDbConnection))
            {
                AddParameters(command, drawerData);
                command.ExecuteNonQuery();
            }
        }

        private void AddParameters(DbCommand command, WcfDrawerData drawerData)
        {
            command.Parameters.Add(DalFactory.GetDbParameter(
                "@drawerNumber", SqlDbType.Int, drawerData.DrawerNumber));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@validCameraTraining", SqlDbType.Bit, drawerData.ValidCameraTraining));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@cameraTrainingDateTime", SqlDbType.DateTime, drawerData.CameraTrainingDateTime));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@validSignatureTraining", SqlDbType.Bit, drawerData.ValidSignatureTraining));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@fullSignatureTrainingDateTime", SqlDbType.DateTime, drawerData.FullSignatureTrainingDateTime));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@hasIndividualSignatureTraining", SqlDbType.Bit, drawerData.HasIndividualSignatureTraining));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@individualSignatureTrainingDateTime", SqlDbType.DateTime, drawerData.IndividualSignatureTrainingDateTime));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@badScan", SqlDbType.Bit, drawerData.BadScan));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@badScanDateTime", SqlDbType.DateTime, drawerData.BadScanDateTime));
        }

        /// <summary>
        /// Returns the first matching row, or null when the drawer has no DrawerData row yet;
        /// UpdateTrainingDates uses that null to choose insert over update.
        /// </summary>
        public WcfDrawerData GetByDrawerNumber(int drawerNumber)
        {
            using (var command = DalFactory.GetDbCommand(
                @"SELECT * FROM DrawerData WHERE DrawerNumber = @drawerNumber", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter(
                    "@drawerNumber", SqlDbType.Int, drawerNumber));

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return ExtractFromDataReader(reader);
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Marks the chosen trainings complete for one drawer and creates the record if it does not
        /// exist. Example: drawer 4 with no row and only updateCameraTraining true builds new
        /// WcfDrawerData(4), applies CameraTrainingCompleted and inserts it; with an existing row
        /// the same step updates it instead. A pending update is queued only when a device id is
        /// given, and that id is passed on as the location id.
        /// </summary>
        public void UpdateTrainingDates(int drawerNumber, bool updateCameraTraining, bool updateFullSignatureTraining,
            bool updateIndividualSignatureTraining, int? pendingUpdateDeviceId)
        {
            var existingTraining = GetByDrawerNumber(drawerNumber);

            // Local function that captures the variable existingTraining itself, so it sees the
            // object assigned in the null branch; it must only run once that variable is non-null.
            void UpdateExisting()
            {
                if (updateCameraTraining)
                {
                    existingTraining.CameraTrainingCompleted();
                }

                if (updateFullSignatureTraining)
                {
                    existingTraining.FullSignatureTrainingCompleted();
                }

                if (updateIndividualSignatureTraining)
                {
                    existingTraining.IndividualSignatureTrainingCompleted();
                }
            }

            if (existingTraining == null)
            {
                existingTraining = new WcfDrawerData(drawerNumber);
                UpdateExisting();
                Add(existingTraining);
            }
            else
            {
                UpdateExisting();
                Update(existingTraining);
            }

            if (pendingUpdateDeviceId.HasValue)
            {
                CreatePendingUpdate(existingTraining, pendingUpdateDeviceId.Value);
            }
        }

        /// <summary>
        /// Sets flags on the caller's DrawerStateDisplay objects in place, using one query for all
        /// drawers. The inner query yields one row per active tool with 0/1 flags, both overall and
        /// for the given employee. The outer query groups those rows by drawer and makes each flag
        /// 1 if any tool in the drawer has it. Example: three tools with issued flags 0, 1, 0 sum
        /// to 1, so HasIssuedTools becomes true. A drawer without tools joins only NULLs, whose SUM
        /// is NULL, so all its flags are 0.
        /// </summary>
        public void RefreshDrawerStates(IEnumerable<DrawerStateDisplay> drawerStates, int employeeId)
        {
            using (var command = DalFactory.GetDbCommand(@"
SELECT 
    dd.DrawerNumber,
    dd.ValidSignatureTraining,
    case when SUM(toolState.issuedMgdOut) > 0 then 1 else 0 end as issuedMgdOut,
    case when SUM(toolState.alerted) > 0 then 1 else 0 end as alerted,
    case when SUM(toolState.issued) > 0 then 1 else 0 end as issued,
    case when SUM(toolState.issuedToEmpMgdOut) > 0 then 1 else 0 end as issuedToEmpMgdOut,
    case when SUM(toolState.issuedToEmpAlerted) > 0 then 1 else 0 end as issuedToEmpAlerted,
    case when SUM(toolState.issuedToEmp) > 0  then 1 else 0 end as issuedToEmp,
    case when SUM(toolState.undefined) > 0 then 1 else 0 end as undefined,
    case when SUM(toolState.undefinedToEmp) > 0  then 1 else 0 end as undefinedToEmp
FROM DrawerData dd
LEFT JOIN (
    SELECT
        p.Drawer as dwr,
        case when SUM(st.HideIssuedTool) > 0 AND SUM(it.ToolID) > 0 then 1 else 0 end as issuedMgdOut, 
        case when COALESCE(SUM(st.HideIssuedTool), 0) == 0 AND SUM(st.GenerateAlert) > 0 then 1 else 0 end as alerted,
	    case when COALESCE(SUM(st.HideIssuedTool), 0) == 0 AND SUM(it.ToolID) > 0 then 1 else 0 end as issued,
        case when COALESCE(SUM(it2.ToolID), 0)  > 0 AND SUM(st.HideIssuedTool) > 0 then 1 else 0 end as issuedToEmpMgdOut, 
        case when COALESCE(SUM(it2.ToolID), 0)  > 0 AND COALESCE(SUM(st.HideIssuedTool), 0) == 0 AND SUM(st.GenerateAlert) > 0 then 1 else 0 end as issuedToEmpAlerted,
	    case when COALESCE(SUM(it2.ToolID), 0)  > 0 AND COALESCE(SUM(st.HideIssuedTool), 0) == 0 then 1 else 0 end as issuedToEmp,
        case when COALESCE(SUM(st.HideIssuedTool), 0) == 0 AND SUM(st.UndefinedState) > 0 then 1 else 0 end as undefined,
        case when COALESCE(SUM(st2.HideIssuedTool), 0) == 0 AND SUM(st2.UndefinedState) > 0 then 1 else 0 end as undefinedToEmp
   FROM Tools t
   INNER JOIN Pockets p ON p.Id = t.PocketId
   LEFT JOIN ToolStatus ts ON ts.ToolID = t.ID
   LEFT JOIN StatusTypes st ON st.ID = ts.StatusID
   LEFT JOIN IssuedTools it ON it.ToolID = t.ID
   LEFT JOIN IssuedTools it2 ON it2.ToolID = t.ID AND it2.EmployeeId = @employeeId
   LEFT JOIN ToolStatus ts2 ON ts2.ToolID = t.ID AND ts2.EmployeeId = @employeeId
   LEFT JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
   WHERE t.Deactivated = 0
   GROUP BY t.ID
   ) as toolState ON dd.DrawerNumber = toolState.dwr 
GROUP BY dd.DrawerNumber
", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by position, so indexes 0 to 9 must follow the SELECT
                        // list: drawer number, training flag, then the eight aggregate flags in
                        // order.
                        var drawerNum = Convert.ToInt32(reader[0]);
                        // Rows for drawers the caller did not pass are skipped, and objects with
                        // no DrawerData row keep their previous values; if two objects share an
                        // Id, only the first is updated.
                        var matchingDrawer = drawerStates.FirstOrDefault(s => s.Id == drawerNum);

                        if (matchingDrawer != null)
                        {
                            matchingDrawer.IsTrained = Convert.ToBoolean(reader[1]);
                            matchingDrawer.HasIssuedToolsManagedOutOfBox = Convert.ToBoolean(reader[2]);
                            matchingDrawer.HasAlertedTool = Convert.ToBoolean(reader[3]);
                            matchingDrawer.HasIssuedTools = Convert.ToBoolean(reader[4]);
                            matchingDrawer.EmployeeHasIssuedToolsManagedOutOfBox = Convert.ToBoolean(reader[5]);
                            matchingDrawer.EmployeeHasAlertedTool = Convert.ToBoolean(reader[6]);
                            matchingDrawer.EmployeeHasIssuedTools = Convert.ToBoolean(reader[7]);
                            matchingDrawer.HasNeedsVerifyOrConfirmTools = Convert.ToBoolean(reader[8]);
                            matchingDrawer.EmployeeHasNeedsVerifyOrConfirmTools = Convert.ToBoolean(reader[9]);
                            // Taken from the argument, not the query: a negative employeeId such
                            // as -1 marks the employee as not valid, while the per-employee flags
                            // above still come from joins on that id.
                            matchingDrawer.EmployeeIsValid = employeeId >= 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns every row ordered by drawer number, or an empty list, not null, when the table
        /// is empty.
        /// </summary>
        public List<WcfDrawerData> GetListOfAll()
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT * FROM DrawerData ORDER BY DrawerNumber", mDbConnection))
            {
                using (var reader = command.ExecuteReader())
                {
                    var values = new List<WcfDrawerData>();

                    while (reader.Read())
                    {
                        values.Add(ExtractFromDataReader(reader));
                    }

                    return values;
                }
            }
        }

        /// <summary>
        /// Reads columns by name, so it does not depend on the column order of SELECT *;
        /// GetByDrawerNumber and GetListOfAll both map their rows through it.
        /// </summary>
        private static WcfDrawerData ExtractFromDataReader(DbDataReader dr)
        {
            return new WcfDrawerData
            {
                DrawerNumber = Convert.ToInt32(dr["DrawerNumber"]),
                ValidCameraTraining = Convert.ToBoolean(dr["ValidCameraTraining"]),
                CameraTrainingDateTime = Convert.ToDateTime(dr["CameraTrainingDateTime"]),
                ValidSignatureTraining = Convert.ToBoolean(dr["ValidSignatureTraining"]),
                FullSignatureTrainingDateTime = Convert.ToDateTime(dr["FullSignatureTrainingDateTime"]),
                HasIndividualSignatureTraining = Convert.ToBoolean(dr["HasIndividualSignatureTraining"]),
                IndividualSignatureTrainingDateTime = Convert.ToDateTime(dr["IndividualSignatureTrainingDateTime"]),
                BadScan = Convert.ToBoolean(dr["BadScan"]),
                BadScanDateTime = Convert.ToDateTime(dr["BadScanDateTime"])
            };
        }
    }
}
