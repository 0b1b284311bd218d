/*
 * Persists per-location configuration records from WcfConfig objects into the Configs table, one
 * row per LocationID. Single inserts and updates build parameterized SQL whose placeholders are
 * filled by the shared AddParams helper. The bulk insert instead builds an in-memory DataTable and
 * hands it to DalFactory.BulkInsert. Every operation runs on the one connection passed to the
 * constructor, which this class uses but never opens or disposes, so the caller must have it ready
 * first. DualAuditForce, AuditDrawerConfirm and AuditToolConfirm are written as 0 or false by both
 * insert paths and by Update, whatever the WcfConfig holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    /// <summary>
    /// Implements both the row-by-row updater interface (Add, Update, Delete) and the bulk one (Add
    /// of a list), all keyed on LocationID.
    /// </summary>
    public class ConfigDb : IDbUpdaterFull<WcfConfig>, IDbUpdaterBulk<WcfConfig>
    {
        /// <summary>
        /// Caller-owned connection shared by every command this instance creates; its lifetime and
        /// open state are managed outside this class.
        /// </summary>
        private readonly DbConnection mDbConnection;

        /// <summary>
        /// Stores the connection without checking it, so a null or closed connection only surfaces
        /// when a command executes.
        /// </summary>
        public ConfigDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfConfig config)
        {
            // DualAuditForce, AuditDrawerConfirm, AuditToolConfirm and SuppressWorkLocationsPrompt
            // are literal 0 values here rather than parameters, so no @ placeholder or AddParams
            // entry exists for them.
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO Configs
            (
                LocationID,
                OptionsSerialized,
                LocalFileServerId,
                ArchiveImageOpenSaved,
                ArchiveImageCloseSaved,
                DualAuditForce,
                ReturnOthersToolPrompt,
                InactivityTimeoutSeconds,
                DrawerOpenTimeoutSeconds,
                CribSessionTimeoutSeconds,
                AdminSessionTimeoutSeconds,
                PortalSessionTimeoutSeconds,
                LockAtDrawerOpenTimeout,
                CompleteDrawerOpenForce,
                Language,
                WorkOrderEntryEnabled,
                VerifyRequires2ndBadge,
                AuditDrawerConfirm,
                AuditToolConfirm,
                ArchiveImageQuality,
                LogOutAlertWarning,
                AudioAlertLevel,
                RequireEmployeeSignature,
                IssuedToolLockOut,
                CompleteCribSessionOnBadgeScan,
                RequireKitLocationInspection,
                SuppressWorkLocationsPrompt,
                WorkLocationPromptOptions,
                ToolCribNoAttendantSessions,
                LockerHubAllowMultiSelectReturn,
                ToolScanActions,
                ToolConfirms,
                RebootDayTimeMinutes,
                WorkOrderUiOption,
                ZoomIdEnabled,
                TambourImage,
                KeylessEntryInactivityTimeoutSeconds
            )
            VALUES
            (
                @locationId,
                @optionsSerialized,
                @localFileServerId,
                @archiveImageOpenSaved,
                @archiveImageCloseSaved,
                0,
                @returnOthersToolPrompt,
                @inactivityTimeoutSeconds,
                @drawerOpenTimeoutSeconds,
                @cribSessionTimeoutSeconds,
                @adminSessionTimeoutSeconds,
                @portalSessionTimeoutSeconds,
                @lockAtDrawerOpenTimeout,
                @completeDrawerOpenForce,
                @language,
                @workOrderEntryEnabled,
                @verifyRequires2ndBadge,
                0,
                0,
                @archiveImageQuality,
                @logOutAlertWarning,
                @audioAlertLevel,
                @requireEmployeeSignature,
                @issuedToolLockOut,
                @completeCribSessionOnBadgeScan,
                @requireKitLocationInspection,
                0,
                @workLocationPromptOptions,
                @toolCribNoAttendantSessions,
                @lockerHubAllowMultiSelectReturn,
                @toolScanActions,
                @toolConfirms,
                @rebootDayTimeMinutes,
                @workOrderUiOption,
                @zoomIdEnabled,
                @tambourImage,
                @keylessEntryInactivityTimeoutSeconds
            );", mDbConnection))
            {
                // Fills every placeholder, including @locationId, which here supplies the new
                // row's key column.
                AddParams(command, config);
                // The affected-row count is discarded, and any database error, such as a key or
                // constraint violation, propagates from this call.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Bulk counterpart of Add: rows are staged in a DataTable and sent in one
        /// DalFactory.BulkInsert call instead of one INSERT per config. A null list throws at
        /// configs.Count before anything is written, and an empty list still passes an empty table
        /// to BulkInsert.
        /// </summary>
        public void Add(List<WcfConfig> configs)
        {
            // Column names mirror the INSERT column list, and the order of Columns.Add calls must
            // match the order of values in Rows.Add below, because Rows.Add assigns values by
            // position.
            using (var table = new DataTable())
            {
                table.Columns.Add("LocationID", typeof(int));
                table.Columns.Add("OptionsSerialized", typeof(string));
                table.Columns.Add("LocalFileServerId", typeof(int));
                table.Columns.Add("ArchiveImageOpenSaved", typeof(bool));
                table.Columns.Add("ArchiveImageCloseSaved", typeof(bool));
                // DualAuditForce is declared here so the table has the full column set, but every
                // row gets false for it, matching the literal 0 in the single-row INSERT.
                table.Columns.Add("DualAuditForce", typeof(bool));
                table.Columns.Add("ReturnOthersToolPrompt", typeof(bool));
                table.Columns.Add("InactivityTimeoutSeconds", typeof(int));
                table.Columns.Add("DrawerOpenTimeoutSeconds", typeof(int));
                table.Columns.Add("CribSessionTimeoutSeconds", typeof(int));
                table.Columns.Add("AdminSessionTimeoutSeconds", typeof(int));
                table.Columns.Add("PortalSessionTimeoutSeconds", typeof(int));
                table.Columns.Add("LockAtDrawerOpenTimeout", typeof(bool));
                table.Columns.Add("CompleteDrawerOpenForce", typeof(bool));
                table.Columns.Add("Language", typeof(int));
                table.Columns.Add("WorkOrderEntryEnabled", typeof(bool));
                table.Columns.Add("VerifyRequires2ndBadge", typeof(bool));
                // AuditDrawerConfirm and AuditToolConfirm, like DualAuditForce, receive a constant
                // false for every row.
                table.Columns.Add("AuditDrawerConfirm", typeof(bool));
                table.Columns.Add("AuditToolConfirm", typeof(bool));
                table.Columns.Add("ArchiveImageQuality", typeof(int));
                table.Columns.Add("LogOutAlertWarning", typeof(int));
                table.Columns.Add("AudioAlertLevel", typeof(int));
                table.Columns.Add("RequireEmployeeSignature", typeof(bool));
                table.Columns.Add("IssuedToolLockOut", typeof(int));
                table.Columns.Add("CompleteCribSessionOnBadgeScan", typeof(bool));
                table.Columns.Add("RequireKitLocationInspection", typeof(bool));
                // SuppressWorkLocationsPrompt is also always false in bulk rows, as in the
                // single-row INSERT.
                table.Columns.Add("SuppressWorkLocationsPrompt", typeof(bool));
                table.Columns.Add("WorkLocationPromptOptions", typeof(int));
                table.Columns.Add("ToolCribNoAttendantSessions", typeof(bool));
                table.Columns.Add("LockerHubAllowMultiSelectReturn", typeof(bool));
                table.Columns.Add("ToolScanActions", typeof(int));
                table.Columns.Add("ToolConfirms", typeof(int));
                table.Columns.Add("RebootDayTimeMinutes", typeof(int));
                table.Columns.Add("WorkOrderUiOption", typeof(int));
                table.Columns.Add("ZoomIdEnabled", typeof(bool));
                table.Columns.Add("TambourImage", typeof(int));
                table.Columns.Add("KeylessEntryInactivityTimeoutSeconds", typeof(int));

                // Indexes the list rather than using foreach, reading each config's properties
                // directly, so this path skips AddParams entirely.
                for (var i = 0; i < configs.Count; i++)
                {
                    // Values are positional: the 1st is LocationID, the 6th is the constant false
                    // for DualAuditForce, and the 18th and 19th are the constant false values for
                    // the two audit-confirm columns. Inserting or removing a value without
                    // changing the matching Columns.Add line shifts every later value into the
                    // wrong column.
                    table.Rows.Add(
                        configs[i].LocationId,
                        configs[i].OptionsSerialized,
                        configs[i].LocalFileServerId,
                        configs[i].ArchiveImageOpenSaved,
                        configs[i].ArchiveImageCloseSaved,
                        false,
                        configs[i].ReturnOthersToolPrompt,
                        configs[i].InactivityTimeoutSeconds,
                        configs[i].DrawerOpenTimeoutSeconds,
                        configs[i].CribSessionTimeoutSeconds,
                        configs[i].AdminSessionTimeoutSeconds,
                        configs[i].PortalSessionTimeoutSeconds,
                        configs[i].LockAtDrawerOpenTimeout,
                        configs[i].CompleteDrawerOpenForce,
                        (int)configs[i].Language,
                        configs[i].WorkOrderEntryEnabled,
                        configs[i].VerifyRequires2ndBadge,
                        false,
                        false,
                        configs[i].ArchiveImageQuality,
                        configs[i].LogOutAlertWarning,
                        (int)configs[i].AudioAlertLevel,
                        configs[i].RequireEmployeeSignature,
                        configs[i].IssuedToolLockOut,
                        configs[i].CompleteCribSessionOnBadgeScan,
                        configs[i].RequireKitLocationInspection,
                        false,
                        (int)configs[i].WorkLocationPromptOptions,
                        configs[i].ToolCribNoAttendantSessions,
                        configs[i].LockerHubAllowMultiSelectReturn,
                        configs[i].ToolScanActions,
                        configs[i].ToolConfirms,
                        configs[i].RebootDayTimeMinutes,
                        (int)configs[i].WorkOrderUiOption,
                        configs[i].ZoomIdEnabled,
                        (int)configs[i].TambourImage,
                        configs[i].KeylessEntryInactivityTimeoutSeconds
                    );
                }

                // Writes the whole staged table to Configs through the shared connection.
                // OptionsSerialized is passed as is here, without the blank-to-NULL rule that
                // AddParams applies in the single-row paths.
                DalFactory.BulkInsert(mDbConnection, "Configs", table);
            }
        }

        /// <summary>
        /// Overwrites every mapped column of the row whose LocationID matches config.LocationId. If
        /// no row matches, zero rows change and no error is raised, because the affected-row count
        /// is not inspected.
        /// </summary>
        public void Update(WcfConfig config)
        {
            // LocationID is used only in the WHERE clause, so this statement never changes a row's
            // key. SuppressWorkLocationsPrompt is not in the SET list, so Update leaves whatever
            // value the row already holds, while the three audit columns are reset to 0.
            using (var command = DalFactory.GetDbCommand(@"
            UPDATE Configs
            SET
                OptionsSerialized = @optionsSerialized,
                LocalFileServerId = @localFileServerId,
                ArchiveImageOpenSaved = @archiveImageOpenSaved,
                ArchiveImageCloseSaved = @archiveImageCloseSaved,
                DualAuditForce = 0,
                ReturnOthersToolPrompt = @returnOthersToolPrompt,
                InactivityTimeoutSeconds = @inactivityTimeoutSeconds,
                DrawerOpenTimeoutSeconds = @drawerOpenTimeoutSeconds,
                CribSessionTimeoutSeconds = @cribSessionTimeoutSeconds,
                AdminSessionTimeoutSeconds = @adminSessionTimeoutSeconds,
                PortalSessionTimeoutSeconds = @portalSessionTimeoutSeconds,
                LockAtDrawerOpenTimeout = @lockAtDrawerOpenTimeout,
                CompleteDrawerOpenForce = @completeDrawerOpenForce,
                Language = @language,
                WorkOrderEntryEnabled = @workOrderEntryEnabled,
                VerifyRequires2ndBadge = @verifyRequires2ndBadge,
                AuditDrawerConfirm = 0,
                AuditToolConfirm = 0,
                ArchiveImageQuality = @archiveImageQuality,
                LogOutAlertWarning = @logOutAlertWarning,
                AudioAlertLevel = @audioAlertLevel,
                RequireEmployeeSignature = @requireEmployeeSignature,
                IssuedToolLockOut = @issuedToolLockOut,
                CompleteCribSessionOnBadgeScan = @completeCribSessionOnBadgeScan,
                RequireKitLocationInspection = @requireKitLocationInspection,
                WorkLocationPromptOptions = @workLocationPromptOptions,
                ToolCribNoAttendantSessions = @toolCribNoAttendantSessions,
                LockerHubAllowMultiSelectReturn= @lockerHubAllowMultiSelectReturn,
                ToolScanActions = @toolScanActions,
                ToolConfirms = @toolConfirms,
                RebootDayTimeMinutes = @rebootDayTimeMinutes,
                WorkOrderUiOption = @workOrderUiOption,
                ZoomIdEnabled = @zoomIdEnabled,
                TambourImage = @tambourImage,
                KeylessEntryInactivityTimeoutSeconds = @keylessEntryInactivityTimeoutSeconds
            WHERE Configs.LocationID = @locationId", mDbConnection))
            {
                // Reuses the same parameter set as Add, so a placeholder renamed in one statement
                // must also be renamed in the other and in AddParams.
                AddParams(command, config);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds one typed parameter for every placeholder shared by the INSERT in Add and the
        /// UPDATE. Nullable or blank inputs become DBNull.Value, which SQL stores as NULL, and
        /// enum-typed properties are cast to int.
        /// </summary>
        private void AddParams(DbCommand command, WcfConfig config)
        {
            // @locationId serves as the inserted key in Add and as the row selector in Update.
            command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, config.LocationId));
            // Null, empty or whitespace-only OptionsSerialized is stored as NULL. For example, "
            // " becomes NULL, while any other text is stored unchanged. The cast to object lets
            // both branches of the conditional share one type.
            command.Parameters.Add(DalFactory.GetDbParameter("@optionsSerialized", SqlDbType.NVarChar,
                !string.IsNullOrWhiteSpace(config.OptionsSerialized) ? config.OptionsSerialized : (object)DBNull.Value));
            // LocalFileServerId is nullable, so a missing value falls through ?? to DBNull.Value,
            // which stores NULL rather than a default such as 0.
            command.Parameters.Add(DalFactory.GetDbParameter("@localFileServerId", SqlDbType.Int, config.LocalFileServerId ?? (object) DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@archiveImageOpenSaved", SqlDbType.Bit, config.ArchiveImageOpenSaved));
            command.Parameters.Add(DalFactory.GetDbParameter("@archiveImageCloseSaved", SqlDbType.Bit, config.ArchiveImageCloseSaved));
            command.Parameters.Add(DalFactory.GetDbParameter("@returnOthersToolPrompt", SqlDbType.Bit, config.ReturnOthersToolPrompt));
            command.Parameters.Add(DalFactory.GetDbParameter("@inactivityTimeoutSeconds", SqlDbType.Int, config.InactivityTimeoutSeconds));
            command.Parameters.Add(DalFactory.GetDbParameter("@drawerOpenTimeoutSeconds", SqlDbType.Int, config.DrawerOpenTimeoutSeconds));
            command.Parameters.Add(DalFactory.GetDbParameter("@cribSessionTimeoutSeconds", SqlDbType.Int, config.CribSessionTimeoutSeconds));
            command.Parameters.Add(DalFactory.GetDbParameter("@adminSessionTimeoutSeconds", SqlDbType.Int, config.AdminSessionTimeoutSeconds));
            command.Parameters.Add(DalFactory.GetDbParameter("@portalSessionTimeoutSeconds", SqlDbType.Int, config.PortalSessionTimeoutSeconds));
            command.Parameters.Add(DalFactory.GetDbParameter("@lockAtDrawerOpenTimeout", SqlDbType.Bit, config.LockAtDrawerOpenTimeout));
            command.Parameters.Add(DalFactory.GetDbParameter("@completeDrawerOpenForce", SqlDbType.Bit, config.CompleteDrawerOpenForce));
            // Stores the enum's numeric value, so the Language column depends on the enum's member
            // numbering staying stable.
            command.Parameters.Add(DalFactory.GetDbParameter("@language", SqlDbType.Int, (int)config.Language));
            command.Parameters.Add(DalFactory.GetDbParameter("@workOrderEntryEnabled", SqlDbType.Bit, config.WorkOrderEntryEnabled));
            command.Parameters.Add(DalFactory.GetDbParameter("@verifyRequires2ndBadge", SqlDbType.Bit, config.VerifyRequires2ndBadge));
            command.Parameters.Add(DalFactory.GetDbParameter("@archiveImageQuality", SqlDbType.Int, config.ArchiveImageQuality));
            command.Parameters.Add(DalFactory.GetDbParameter("@logOutAlertWarning", SqlDbType.Int, config.LogOutAlertWarning));
            command.Parameters.Add(DalFactory.GetDbParameter("@audioAlertLevel", SqlDbType.Int, (int)config.AudioAlertLevel));
            command.Parameters.Add(DalFactory.GetDbParameter("@requireEmployeeSignature", SqlDbType.Bit, config.RequireEmployeeSignature));
            // Unlike the bulk path, which passes IssuedToolLockOut, ToolScanActions and
            // ToolConfirms directly, the parameters here cast these values to int explicitly.
            command.Parameters.Add(DalFactory.GetDbParameter("@issuedToolLockOut", SqlDbType.Int, (int)config.IssuedToolLockOut));
            command.Parameters.Add(DalFactory.GetDbParameter("@completeCribSessionOnBadgeScan", SqlDbType.Bit, config.CompleteCribSessionOnBadgeScan));
            command.Parameters.Add(DalFactory.GetDbParameter("@requireKitLocationInspection", SqlDbType.Bit, config.RequireKitLocationInspection));
            command.Parameters.Add(DalFactory.GetDbParameter("@workLocationPromptOptions", SqlDbType.Int, config.WorkLocationPromptOptions));
            command.Parameters.Add(DalFactory.GetDbParameter("@toolCribNoAttendantSessions", SqlDbType.Bit, config.ToolCribNoAttendantSessions));
            command.Parameters.Add(DalFactory.GetDbParameter("@lockerHubAllowMultiSelectReturn", SqlDbType.Bit, config.LockerHubAllowMultiSelectReturn));
            command.Parameters.Add(DalFactory.GetDbParameter("@toolScanActions", SqlDbType.Int, (int)config.ToolScanActions));
            command.Parameters.Add(DalFactory.GetDbParameter("@toolConfirms", SqlDbType.Int, (int)config.ToolConfirms));
            // A null RebootDayTimeMinutes is stored as NULL via the same ?? pattern used for
            // LocalFileServerId.
            command.Parameters.Add(DalFactory.GetDbParameter("@rebootDayTimeMinutes", SqlDbType.Int, config.RebootDayTimeMinutes ?? (object) DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@workOrderUiOption", SqlDbType.Int, (int)config.WorkOrderUiOption));
            command.Parameters.Add(DalFactory.GetDbParameter("@zoomIdEnabled", SqlDbType.Bit, config.ZoomIdEnabled));
            command.Parameters.Add(DalFactory.GetDbParameter("@tambourImage", SqlDbType.Int, (int)config.TambourImage));
            command.Parameters.Add(DalFactory.GetDbParameter("@keylessEntryInactivityTimeoutSeconds", SqlDbType.Int, config.KeylessEntryInactivityTimeoutSeconds));
        }

        /// <summary>
        /// Removes the Configs row for one location. A LocationID with no row deletes nothing and
        /// raises no error.
        /// </summary>
        public void Delete(int locationId)
        {
            // The ID is passed as a typed parameter instead of being concatenated into the SQL
            // text.
            using (var command = DalFactory.GetDbCommand("DELETE FROM Configs WHERE Configs.LocationID = @locationId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                // The row count is ignored, so callers cannot tell from this method whether
                // anything was deleted.
                command.ExecuteNonQuery();
            }
        }
    }
}
