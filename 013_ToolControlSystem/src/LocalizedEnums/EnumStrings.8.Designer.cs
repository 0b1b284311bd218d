namespace ToolControlSystem.LocalizedEnums {
    public partial class EnumStrings {
        
        public static string ReportHeadersEnum_TipOriginatorEmployeeObject {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipOriginatorEmployeeObject", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipOriginatorFirstName {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipOriginatorFirstName", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipOriginatorLastName {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipOriginatorLastName", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipOriginatorMiddleName {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipOriginatorMiddleName", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipOriginatorTitle {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipOriginatorTitle", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipResponsibleCustomerID {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipResponsibleCustomerID", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipResponsibleDisplayName {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipResponsibleDisplayName", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipResponsibleEmployeeID {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipResponsibleEmployeeID", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipResponsibleEmployeeObject {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipResponsibleEmployeeObject", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipResponsibleFirstName {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipResponsibleFirstName", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipResponsibleLastName {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipResponsibleLastName", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipResponsibleMiddleName {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipResponsibleMiddleName", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipResponsibleTitle {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipResponsibleTitle", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipStartTime {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipStartTime", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipStatusName {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipStatusName", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TipTrackingTag {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TipTrackingTag", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_Title {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_Title", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolCustomerID {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolCustomerID", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolDeactivated {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolDeactivated", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolDeviceID {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolDeviceID", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolHomeLocationID {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolHomeLocationID", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolID {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolID", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolLocationObject {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolLocationObject", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolObject {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolObject", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolParentObject {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolParentObject", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolQtyMonitorMaximum {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolQtyMonitorMaximum", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolQtyMonitorMinimum {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolQtyMonitorMinimum", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolQtyMonitorQty {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolQtyMonitorQty", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolQtyMonitorReorderPoint {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolQtyMonitorReorderPoint", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolQtyMonitorReorderQty {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolQtyMonitorReorderQty", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolQuantityObject {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolQuantityObject", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolStatuses {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolStatuses", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolStatusesStacked {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolStatusesStacked", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolStatusId {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolStatusId", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolStatusNotes {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolStatusNotes", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolStorageCustomerID {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolStorageCustomerID", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolStorageLocationName {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolStorageLocationName", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolStorageLocationNotes {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolStorageLocationNotes", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TotalIssuedQuantity {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TotalIssuedQuantity", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_TotalQuantity {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_TotalQuantity", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_Units {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_Units", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_UnsupportedColumn {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_UnsupportedColumn", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_UsageQuantity {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_UsageQuantity", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_User01 {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_User01", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_User01New {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_User01New", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_User02 {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_User02", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_User02New {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_User02New", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_UserName {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_UserName", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_Uses {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_Uses", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_WarningDays {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_WarningDays", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_WarningIssues {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_WarningIssues", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_WarningMaintCycles {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_WarningMaintCycles", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_WarningUses {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_WarningUses", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_WorkLocationName {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_WorkLocationName", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_WorkOrder {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_WorkOrder", resourceCulture);
            }
        }
        
        public static string ReportTypes_AccessSummary {
            get {
                return ResourceManager.GetString("ReportTypes_AccessSummary", resourceCulture);
            }
        }
        
        public static string ReportTypes_AutomationsDiagnostics {
            get {
                return ResourceManager.GetString("ReportTypes_AutomationsDiagnostics", resourceCulture);
            }
        }
        
        public static string ReportTypes_Battery {
            get {
                return ResourceManager.GetString("ReportTypes_Battery", resourceCulture);
            }
        }
        
        public static string ReportTypes_CategoriesDiagnostics {
            get {
                return ResourceManager.GetString("ReportTypes_CategoriesDiagnostics", resourceCulture);
            }
        }
        
        public static string ReportTypes_DefaultToolsDiagnostics {
            get {
                return ResourceManager.GetString("ReportTypes_DefaultToolsDiagnostics", resourceCulture);
            }
        }
        
        public static string ReportTypes_Device {
            get {
                return ResourceManager.GetString("ReportTypes_Device", resourceCulture);
            }
        }
        
        public static string ReportTypes_DeviceAccess {
            get {
                return ResourceManager.GetString("ReportTypes_DeviceAccess", resourceCulture);
            }
        }
        
        public static string ReportTypes_DeviceMaintenance {
            get {
                return ResourceManager.GetString("ReportTypes_DeviceMaintenance", resourceCulture);
            }
        }
        
        public static string ReportTypes_Employees {
            get {
                return ResourceManager.GetString("ReportTypes_Employees", resourceCulture);
            }
        }
        
        public static string ReportTypes_EventHistory {
            get {
                return ResourceManager.GetString("ReportTypes_EventHistory", resourceCulture);
            }
        }
        
        public static string ReportTypes_GroupMembershipDiagnostics {
            get {
                return ResourceManager.GetString("ReportTypes_GroupMembershipDiagnostics", resourceCulture);
            }
        }
        
        public static string ReportTypes_IssueRulesDiagnostics {
            get {
                return ResourceManager.GetString("ReportTypes_IssueRulesDiagnostics", resourceCulture);
            }
        }
        
        public static string ReportTypes_LocationsDiagnostics {
            get {
                return ResourceManager.GetString("ReportTypes_LocationsDiagnostics", resourceCulture);
            }
        }
        
        public static string ReportTypes_MasterToolInventory {
            get {
                return ResourceManager.GetString("ReportTypes_MasterToolInventory", resourceCulture);
            }
        }
        
        public static string ReportTypes_NotificationDiagnostics {
            get {
                return ResourceManager.GetString("ReportTypes_NotificationDiagnostics", resourceCulture);
            }
        }
        
        public static string ReportTypes_PendingUpdate {
            get {
                return ResourceManager.GetString("ReportTypes_PendingUpdate", resourceCulture);
            }
        }
        
        public static string ReportTypes_Pocket {
            get {
                return ResourceManager.GetString("ReportTypes_Pocket", resourceCulture);
            }
        }
        
        public static string ReportTypes_ReportsDiagnostics {
            get {
                return ResourceManager.GetString("ReportTypes_ReportsDiagnostics", resourceCulture);
            }
        }
        
        public static string ReportTypes_ToolInventory {
            get {
                return ResourceManager.GetString("ReportTypes_ToolInventory", resourceCulture);
            }
        }
        
        public static string ReportTypes_ToolMaintenance {
            get {
                return ResourceManager.GetString("ReportTypes_ToolMaintenance", resourceCulture);
            }
        }
        
        public static string ReportTypes_ToolQuantityMonitorReOrder {
            get {
                return ResourceManager.GetString("ReportTypes_ToolQuantityMonitorReOrder", resourceCulture);
            }
        }
        
        public static string ReportTypes_ToolQuantityMonitorRestock {
            get {
                return ResourceManager.GetString("ReportTypes_ToolQuantityMonitorRestock", resourceCulture);
            }
        }
        
        public static string ReportTypes_ToolsInProcess {
            get {
                return ResourceManager.GetString("ReportTypes_ToolsInProcess", resourceCulture);
            }
        }
        
        public static string ReportTypes_ToolsIssued {
            get {
                return ResourceManager.GetString("ReportTypes_ToolsIssued", resourceCulture);
            }
        }
        
        public static string ReportTypes_ToolStatus {
            get {
                return ResourceManager.GetString("ReportTypes_ToolStatus", resourceCulture);
            }
        }
        
        public static string ReportTypes_ToolUsage {
            get {
                return ResourceManager.GetString("ReportTypes_ToolUsage", resourceCulture);
            }
        }
        
        public static string ScheduledReportDateTypes_DayOfMonth {
            get {
                return ResourceManager.GetString("ScheduledReportDateTypes_DayOfMonth", resourceCulture);
            }
        }
        
        public static string ScheduledReportDateTypes_LastDayOfMonth {
            get {
                return ResourceManager.GetString("ScheduledReportDateTypes_LastDayOfMonth", resourceCulture);
            }
        }
        
        public static string ScheduledReportDateTypes_WeekDays {
            get {
                return ResourceManager.GetString("ScheduledReportDateTypes_WeekDays", resourceCulture);
            }
        }
        
        public static string SoundFiles_AccessDenied {
            get {
                return ResourceManager.GetString("SoundFiles_AccessDenied", resourceCulture);
            }
        }
        
        public static string SoundFiles_AccessDeniedToolsOut {
            get {
                return ResourceManager.GetString("SoundFiles_AccessDeniedToolsOut", resourceCulture);
            }
        }
        
        public static string SoundFiles_AccessGranted {
            get {
                return ResourceManager.GetString("SoundFiles_AccessGranted", resourceCulture);
            }
        }
        
        public static string SoundFiles_ACPowerHasBeenRemoved {
            get {
                return ResourceManager.GetString("SoundFiles_ACPowerHasBeenRemoved", resourceCulture);
            }
        }
        
        public static string SoundFiles_ACPowerHasBeenRestored {
            get {
                return ResourceManager.GetString("SoundFiles_ACPowerHasBeenRestored", resourceCulture);
            }
        }
        
        public static string SoundFiles_Alert {
            get {
                return ResourceManager.GetString("SoundFiles_Alert", resourceCulture);
            }
        }
        
        public static string SoundFiles_AllToolsReturned {
            get {
                return ResourceManager.GetString("SoundFiles_AllToolsReturned", resourceCulture);
            }
        }
        
        public static string SoundFiles_AttendantAccessGranted {
            get {
                return ResourceManager.GetString("SoundFiles_AttendantAccessGranted", resourceCulture);
            }
        }
        
        public static string SoundFiles_AttendantLogout {
            get {
                return ResourceManager.GetString("SoundFiles_AttendantLogout", resourceCulture);
            }
        }
        
        public static string SoundFiles_Attention {
            get {
                return ResourceManager.GetString("SoundFiles_Attention", resourceCulture);
            }
        }
        
        public static string SoundFiles_AuditCanceled {
            get {
                return ResourceManager.GetString("SoundFiles_AuditCanceled", resourceCulture);
            }
        }
        
        public static string SoundFiles_AuditComplete {
            get {
                return ResourceManager.GetString("SoundFiles_AuditComplete", resourceCulture);
            }
        }
        
        public static string SoundFiles_BatteryChargeErrorRemoveACPower {
            get {
                return ResourceManager.GetString("SoundFiles_BatteryChargeErrorRemoveACPower", resourceCulture);
            }
        }
        
        public static string SoundFiles_BatteryLow {
            get {
                return ResourceManager.GetString("SoundFiles_BatteryLow", resourceCulture);
            }
        }
        
        public static string SoundFiles_BatteryLowSystemShutdown {
            get {
                return ResourceManager.GetString("SoundFiles_BatteryLowSystemShutdown", resourceCulture);
            }
        }
        
        public static string SoundFiles_BatteryShutdownAborted {
            get {
                return ResourceManager.GetString("SoundFiles_BatteryShutdownAborted", resourceCulture);
            }
        }
        
        public static string SoundFiles_CageIsNotEmpty {
            get {
                return ResourceManager.GetString("SoundFiles_CageIsNotEmpty", resourceCulture);
            }
        }
        
        public static string SoundFiles_CalibrationStripPlaceInDrawer {
            get {
                return ResourceManager.GetString("SoundFiles_CalibrationStripPlaceInDrawer", resourceCulture);
            }
        }
        
        public static string SoundFiles_CalibrationStripPlaceInDrawer_Left {
            get {
                return ResourceManager.GetString("SoundFiles_CalibrationStripPlaceInDrawer_Left", resourceCulture);
            }
        }
        
        public static string SoundFiles_CalibrationStripPlaceInDrawer_Right {
            get {
                return ResourceManager.GetString("SoundFiles_CalibrationStripPlaceInDrawer_Right", resourceCulture);
            }
        }
        
        public static string SoundFiles_CameraSnap {
            get {
                return ResourceManager.GetString("SoundFiles_CameraSnap", resourceCulture);
            }
        }
        
        public static string SoundFiles_Cancelled {
            get {
                return ResourceManager.GetString("SoundFiles_Cancelled", resourceCulture);
            }
        }
        
        public static string SoundFiles_CloseDrawer {
            get {
                return ResourceManager.GetString("SoundFiles_CloseDrawer", resourceCulture);
            }
        }
        
        public static string SoundFiles_CompleteRemainingTasks {
            get {
                return ResourceManager.GetString("SoundFiles_CompleteRemainingTasks", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm1 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm1", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm10 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm10", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm11 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm11", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm12 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm12", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm13 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm13", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm14 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm14", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm15 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm15", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm16 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm16", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm17 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm17", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm18 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm18", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm19 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm19", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm2 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm2", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm20 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm20", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm21 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm21", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm22 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm22", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm23 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm23", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm24 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm24", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm25 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm25", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm26 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm26", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm27 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm27", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm28 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm28", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm29 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm29", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm3 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm3", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm30 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm30", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm31 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm31", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm32 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm32", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm33 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm33", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm34 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm34", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm35 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm35", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm36 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm36", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm37 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm37", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm38 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm38", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm39 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm39", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm4 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm4", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm40 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm40", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm41 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm41", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm42 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm42", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm43 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm43", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm44 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm44", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm45 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm45", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm46 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm46", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm47 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm47", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm48 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm48", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm49 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm49", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm5 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm5", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm50 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm50", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm6 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm6", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm7 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm7", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm8 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm8", resourceCulture);
            }
        }
        
        public static string SoundFiles_Confirm9 {
            get {
                return ResourceManager.GetString("SoundFiles_Confirm9", resourceCulture);
            }
        }
        
        public static string SoundFiles_ConfirmDeclined {
            get {
                return ResourceManager.GetString("SoundFiles_ConfirmDeclined", resourceCulture);
            }
        }
        
        public static string SoundFiles_ConfirmMore {
            get {
                return ResourceManager.GetString("SoundFiles_ConfirmMore", resourceCulture);
            }
        }
        
        public static string SoundFiles_ConfirmTool {
            get {
                return ResourceManager.GetString("SoundFiles_ConfirmTool", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains1 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains1", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains10 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains10", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains11 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains11", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains12 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains12", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains13 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains13", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains14 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains14", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains15 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains15", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains16 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains16", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains17 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains17", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains18 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains18", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains19 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains19", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains2 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains2", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains20 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains20", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains21 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains21", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains22 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains22", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains23 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains23", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains24 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains24", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains25 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains25", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains26 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains26", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains27 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains27", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains28 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains28", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains29 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains29", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains3 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains3", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains30 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains30", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains31 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains31", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains32 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains32", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains33 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains33", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains34 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains34", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains35 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains35", resourceCulture);
            }
        }
        
        public static string SoundFiles_Contains36 {
            get {
                return ResourceManager.GetString("SoundFiles_Contains36", resourceCulture);
            }
        }
    }
}
