/*
 * Reads per-location configuration rows from Configs, where LocationID also serves as the primary
 * key. Besides the base key lookups, GetAppliedConfigForLocationId resolves inherited settings. It
 * walks the LocationsClosure ancestor rows of a location and returns the config attached to the
 * ancestor with the smallest Depth. ExtractFromDataReader copies each column into a WcfConfig,
 * casting the integer columns to their enums.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;
using Enums = ToolControlSystem.Enums;

namespace Database.Getters
{
    public class WcfConfigGetter : AbstractGetter<WcfConfig>
    {
        public override string Table { get; } = "Configs";
        protected override string LocalAlias { get; } = "cfg";
        /// <summary>
        /// These are the columns selected for every query. ExtractFromDataReader reads its values
        /// by these same names, so a renamed column must be changed in both places.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>
        {   "LocationID", "OptionsSerialized", "LocalFileServerId", "ArchiveImageOpenSaved", "ArchiveImageCloseSaved",
            "DualAuditForce", "ReturnOthersToolPrompt", "InactivityTimeoutSeconds", "DrawerOpenTimeoutSeconds",
            "CribSessionTimeoutSeconds", "AdminSessionTimeoutSeconds", "PortalSessionTimeoutSeconds",
            "LockAtDrawerOpenTimeout", "CompleteDrawerOpenForce",  "Language", "WorkOrderEntryEnabled",
            "VerifyRequires2ndBadge", "AuditDrawerConfirm", "AuditToolConfirm", "ArchiveImageQuality", "LogOutAlertWarning",
            "AudioAlertLevel", "RequireEmployeeSignature", "IssuedToolLockOut", "CompleteCribSessionOnBadgeScan",
            "RequireKitLocationInspection", "WorkLocationPromptOptions", "ToolCribNoAttendantSessions",
            "LockerHubAllowMultiSelectReturn", "ToolScanActions", "ToolConfirms", "RebootDayTimeMinutes",
            "WorkOrderUiOption", "ZoomIdEnabled", "TambourImage", "KeylessEntryInactivityTimeoutSeconds"
        };

        public WcfConfigGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) :
                base(dbConnection, inheritedAlias, leftJoinToParent) { }

        /// <summary>
        /// The key column is LocationID, so there is at most one config row per location under this
        /// key.
        /// </summary>
        internal override string PrimaryKey => Alias + "_LocationID";
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) => new List<Tuple<string, DbParameter>>()
        {
            new Tuple<string, DbParameter>(Alias + ".LocationID = @targetId", DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key))
        };

        public override int GetMaxId() => GetMaxId("LocationID");
        /// <summary>
        /// IDs come from Locations, so this getter does not allocate them and throws
        /// NotSupportedException instead.
        /// </summary>
        public override int GetNextAvailableLocalId() => throw new System.NotSupportedException();

        /// <summary>
        /// Only ancestors that both exist in Locations and have a Configs row survive the inner
        /// joins, and ORDER BY Depth ASC with SelectTop "1" keeps the nearest one. For example,
        /// suppose location 7 has ancestor 3 at depth 1 and ancestor 1 at depth 2, and both have
        /// configs. Then 3 sorts first and its config is returned. If no ancestor has a config,
        /// FirstOrDefault returns null.
        /// </summary>
        public WcfConfig GetAppliedConfigForLocationId(int locationId)
        {
            string query = DalFactory.SelectTop($@"
                {Selects} FROM LocationsClosure AS lc
                INNER JOIN Locations ON Locations.Id = lc.Ancestor
                INNER JOIN {Table} AS {Alias} ON {Alias}.LocationId = Locations.Id
                WHERE lc.Descendant = @targetLocationId
                ORDER BY lc.Depth ASC", "1");
            // The list has capacity for its single parameter.
            List <DbParameter> parameters = new List<DbParameter>(1)
            {
                DalFactory.GetDbParameter("@targetLocationId", SqlDbType.Int, locationId),
            };
            return Get(query, parameters).FirstOrDefault();
        }

        public override WcfConfig ExtractFromDataReader(DbDataReader dr)
        {
            // A null LocationID yields null instead of a config object.
            int? id = ReadNullableInt(dr, "LocationID");
            if (id == null)
                return null;

            // LocalFileServerId and RebootDayTimeMinutes are the only values kept nullable. Each
            // enum field is a plain cast of the stored integer, so an unknown value passes through
            // unchecked.
            WcfConfig item = new WcfConfig()
            {
                LocationId = id.Value,
                OptionsSerialized = ReadString(dr, "OptionsSerialized"),
                LocalFileServerId = ReadNullableInt(dr, "LocalFileServerId"),
                ArchiveImageOpenSaved = ReadBoolean(dr, "ArchiveImageOpenSaved"),
                ArchiveImageCloseSaved = ReadBoolean(dr, "ArchiveImageCloseSaved"),
                ReturnOthersToolPrompt = ReadBoolean(dr, "ReturnOthersToolPrompt"),
                InactivityTimeoutSeconds = ReadInt(dr, "InactivityTimeoutSeconds"),
                DrawerOpenTimeoutSeconds = ReadInt(dr, "DrawerOpenTimeoutSeconds"),
                CribSessionTimeoutSeconds = ReadInt(dr, "CribSessionTimeoutSeconds"),
                AdminSessionTimeoutSeconds = ReadInt(dr, "AdminSessionTimeoutSeconds"),
                PortalSessionTimeoutSeconds = ReadInt(dr, "PortalSessionTimeoutSeconds"),
                LockAtDrawerOpenTimeout = ReadBoolean(dr, "LockAtDrawerOpenTimeout"),
                CompleteDrawerOpenForce = ReadBoolean(dr, "CompleteDrawerOpenForce"),
                Language = (Enums.Languages)ReadInt(dr, "Language"),
                WorkOrderEntryEnabled = ReadBoolean(dr, "WorkOrderEntryEnabled"),
                VerifyRequires2ndBadge = ReadBoolean(dr, "VerifyRequires2ndBadge"),
                ArchiveImageQuality = ReadInt(dr, "ArchiveImageQuality"),
                LogOutAlertWarning = ReadInt(dr, "LogOutAlertWarning"),
                AudioAlertLevel = (Enums.AudioAlertLevel)ReadInt(dr, "AudioAlertLevel"),
                RequireEmployeeSignature = ReadBoolean(dr, "RequireEmployeeSignature"),
                IssuedToolLockOut = (Enums.IssuedToolLockOutMode)ReadInt(dr, "IssuedToolLockOut"),
                CompleteCribSessionOnBadgeScan = ReadBoolean(dr, "CompleteCribSessionOnBadgeScan"),
                RequireKitLocationInspection = ReadBoolean(dr, "RequireKitLocationInspection"),
                WorkLocationPromptOptions = (Enums.WorkLocationPromptOptions)ReadInt(dr, "WorkLocationPromptOptions"),
                ToolCribNoAttendantSessions = ReadBoolean(dr, "ToolCribNoAttendantSessions"),
                LockerHubAllowMultiSelectReturn = ReadBoolean(dr, "LockerHubAllowMultiSelectReturn"),
                ToolScanActions = (Enums.ToolScanActionOptions)ReadInt(dr, "ToolScanActions"),
                ToolConfirms = (Enums.ToolConfirmOptions)ReadInt(dr, "ToolConfirms"),
                RebootDayTimeMinutes = ReadNullableInt(dr, "RebootDayTimeMinutes"),
                WorkOrderUiOption = (Enums.WorkOrderUiOptions)ReadInt(dr, "WorkOrderUiOption"),
                ZoomIdEnabled = ReadBoolean(dr, "ZoomIdEnabled"),
                TambourImage = (Enums.TambourImageModes)ReadInt(dr, "TambourImage"),
                KeylessEntryInactivityTimeoutSeconds = ReadInt(dr, "KeylessEntryInactivityTimeoutSeconds"),
            };
            return item;
        }
    }
}
