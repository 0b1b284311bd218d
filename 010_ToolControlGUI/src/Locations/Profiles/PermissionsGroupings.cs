using System.Collections.Generic;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Locations.Profiles
{
    /// <summary>
    /// The permissions shown under each group header of the profile permissions grid, following
    /// the macro groups of the Permissions enum. The per-status set and clear permissions are
    /// added to the status group separately.
    /// </summary>
    public static class PermissionsGroupings
    {
        public static readonly List<Permissions> EmployeeGroupPermissions = new List<Permissions>
        {
            Permissions.EmployeeInfoView, Permissions.EmployeeInfoEdit, Permissions.EmployeeAddRemove, Permissions.EmployeePhotoEdit,
            Permissions.ContactInfoView, Permissions.ContactInfoEdit, Permissions.AdminAccessEdit, Permissions.BadgeEdit,
            Permissions.TempBadgeEdit, Permissions.EmployeeSignatureView
        };

        public static readonly List<Permissions> LocationGroupPermissions = new List<Permissions>
        {
            Permissions.LocationInfoView, Permissions.LocationWorkMove, Permissions.LocationWorkEdit, Permissions.LocationWorkIssueTo,
            Permissions.LocationDeviceMove, Permissions.LocationDeviceEdit, Permissions.LocationDeviceIssueFrom,
            Permissions.LocationDeviceAttendant, Permissions.LocationOrgEdit, Permissions.LocationEventView, Permissions.NotificationsEdit
        };

        public static readonly List<Permissions> GroupGroupPermissions = new List<Permissions>
        {
            Permissions.GroupInfoView, Permissions.GroupInfoEdit, Permissions.GroupAddRemove, Permissions.GroupMemberChange
        };

        public static readonly List<Permissions> DeviceAccessGroupPermissions = new List<Permissions>
        {
            Permissions.ToolTrainingDrawer, Permissions.ToolTrainingSingle, Permissions.DeviceAudit, Permissions.DeviceAccess,
            Permissions.DeviceVolume, Permissions.DeviceDateTime, Permissions.DeviceNetworkSettings, Permissions.DeviceScreenCalibration,
            Permissions.DeviceServiceDiagnostics, Permissions.DeviceServiceAddRemove, Permissions.DeviceITFunctionAccess,
            Permissions.DeviceAccessWithMultipleDeviceIssuedTools, Permissions.DeviceBypassBiometricScan,
            Permissions.DeviceBypassSecondBadgeVerify, Permissions.ToolReturnDeviceOtherUserToolDrop, Permissions.ToolCourier,
            Permissions.DeviceSetup
        };

        public static readonly List<Permissions> ToolStatusGroupPermissions = new List<Permissions>
        {
            Permissions.BypassToolStatusIssueLockOut, Permissions.AdminOverrideToolIssuedState,
            Permissions.ToolStatusCanChangeForOtherUserIssuedTool
        };

        public static readonly List<Permissions> SystemGroupPermissions = new List<Permissions>
        {
            Permissions.MasterToolsEdit, Permissions.TemplateEdit, Permissions.VerificationsEdit, Permissions.MaintenanceTypeEdit,
            Permissions.UnitsEdit, Permissions.ProfilesEdit, Permissions.CertificationsEdit, Permissions.AuditTypesEdit,
            Permissions.TrackingBagsEdit, Permissions.NetworkSettings, Permissions.SystemConfigEdit, Permissions.Diagnostics,
            Permissions.MultiObjectEdit
        };

        public static readonly List<Permissions> ToolGroupPermissions = new List<Permissions>
        {
            Permissions.ToolInfoView, Permissions.ToolTolerance, Permissions.ToolCanEditInfo, Permissions.ToolCanChangeHomeLocation
        };

        public static readonly List<Permissions> ReportsGroupPermissions = new List<Permissions>
        {
            Permissions.ReportsShare, Permissions.ScheduleReport
        };
    }
}
