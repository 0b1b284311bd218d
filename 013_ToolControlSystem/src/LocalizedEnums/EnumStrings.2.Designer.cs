namespace ToolControlSystem.LocalizedEnums {
    public partial class EnumStrings {

        public static string FxDoorOperationCancelReasons_BagNotInCompartment {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_BagNotInCompartment", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_CancelProcess {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_CancelProcess", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_DoorsClosedNotReading {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_DoorsClosedNotReading", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_DoorWontClose {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_DoorWontClose", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_DoorWontOpen {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_DoorWontOpen", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_ItemSelectedAccidentally {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_ItemSelectedAccidentally", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_NoBagOrTagAvailable {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_NoBagOrTagAvailable", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_NoError {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_NoError", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_PickAnotherDoor {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_PickAnotherDoor", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_ReopenDoors {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_ReopenDoors", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_RescanBarCode {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_RescanBarCode", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_SkipThisItem {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_SkipThisItem", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_TagNotAttached {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_TagNotAttached", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_TagScannerUnresponsive {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_TagScannerUnresponsive", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_TagsUnreadable {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_TagsUnreadable", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_ToolNotAvailable {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_ToolNotAvailable", resourceCulture);
            }
        }
        
        public static string FxDoorOperationCancelReasons_WrongToolInCompartment {
            get {
                return ResourceManager.GetString("FxDoorOperationCancelReasons_WrongToolInCompartment", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_DashboardTab {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_DashboardTab", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_EmployeeSignature {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_EmployeeSignature", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_EmployeesTab {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_EmployeesTab", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_GroupsTab {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_GroupsTab", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_HistoryTabForensics {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_HistoryTabForensics", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_IssuedToolCustodyTransferFromEmployee {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_IssuedToolCustodyTransferFromEmployee", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_LocationsTab {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_LocationsTab", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_PersonalToolsOverlay {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_PersonalToolsOverlay", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_ToolQuantityUpdate {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_ToolQuantityUpdate", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_ToolsOverlay {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_ToolsOverlay", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_ToolsTab {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_ToolsTab", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_ToolsTabMaintenanceSubTab {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_ToolsTabMaintenanceSubTab", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_ToolStatesIssuedSubTabMgdOut {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_ToolStatesIssuedSubTabMgdOut", resourceCulture);
            }
        }
        
        public static string ImageStorageOptions_Both {
            get {
                return ResourceManager.GetString("ImageStorageOptions_Both", resourceCulture);
            }
        }
        
        public static string ImageStorageOptions_Close {
            get {
                return ResourceManager.GetString("ImageStorageOptions_Close", resourceCulture);
            }
        }
        
        public static string ImageStorageOptions_Neither {
            get {
                return ResourceManager.GetString("ImageStorageOptions_Neither", resourceCulture);
            }
        }
        
        public static string ImageStorageOptions_Open {
            get {
                return ResourceManager.GetString("ImageStorageOptions_Open", resourceCulture);
            }
        }
        
        public static string IssueBehavior_Consumable {
            get {
                return ResourceManager.GetString("IssueBehavior_Consumable", resourceCulture);
            }
        }
        
        public static string IssueBehavior_Device {
            get {
                return ResourceManager.GetString("IssueBehavior_Device", resourceCulture);
            }
        }
        
        public static string IssueBehavior_Durable {
            get {
                return ResourceManager.GetString("IssueBehavior_Durable", resourceCulture);
            }
        }
        
        public static string IssueBehavior_Kit {
            get {
                return ResourceManager.GetString("IssueBehavior_Kit", resourceCulture);
            }
        }
        
        public static string IssueBehavior_ReturnableConsumable {
            get {
                return ResourceManager.GetString("IssueBehavior_ReturnableConsumable", resourceCulture);
            }
        }
        
        public static string IssuedToolLockOutMode_High {
            get {
                return ResourceManager.GetString("IssuedToolLockOutMode_High", resourceCulture);
            }
        }
        
        public static string IssuedToolLockOutMode_Normal {
            get {
                return ResourceManager.GetString("IssuedToolLockOutMode_Normal", resourceCulture);
            }
        }
        
        public static string IssuedToolLockOutMode_Off {
            get {
                return ResourceManager.GetString("IssuedToolLockOutMode_Off", resourceCulture);
            }
        }
        
        public static string Languages_Chinese {
            get {
                return ResourceManager.GetString("Languages_Chinese", resourceCulture);
            }
        }
        
        public static string Languages_English {
            get {
                return ResourceManager.GetString("Languages_English", resourceCulture);
            }
        }
        
        public static string Languages_French {
            get {
                return ResourceManager.GetString("Languages_French", resourceCulture);
            }
        }
        
        public static string Languages_German {
            get {
                return ResourceManager.GetString("Languages_German", resourceCulture);
            }
        }
        
        public static string Languages_Italian {
            get {
                return ResourceManager.GetString("Languages_Italian", resourceCulture);
            }
        }
        
        public static string Languages_Japanese {
            get {
                return ResourceManager.GetString("Languages_Japanese", resourceCulture);
            }
        }
        
        public static string Languages_Korean {
            get {
                return ResourceManager.GetString("Languages_Korean", resourceCulture);
            }
        }
        
        public static string Languages_Portuguese {
            get {
                return ResourceManager.GetString("Languages_Portuguese", resourceCulture);
            }
        }
        
        public static string Languages_Spanish {
            get {
                return ResourceManager.GetString("Languages_Spanish", resourceCulture);
            }
        }
        
        public static string LocationTypes_KeylessEntry {
            get {
                return ResourceManager.GetString("LocationTypes_KeylessEntry", resourceCulture);
            }
        }
        
        public static string LocationTypes_LockerHub {
            get {
                return ResourceManager.GetString("LocationTypes_LockerHub", resourceCulture);
            }
        }
        
        public static string LocationTypes_OpticalToolBox {
            get {
                return ResourceManager.GetString("LocationTypes_OpticalToolBox", resourceCulture);
            }
        }
        
        public static string LocationTypes_OrgLocation {
            get {
                return ResourceManager.GetString("LocationTypes_OrgLocation", resourceCulture);
            }
        }
        
        public static string LocationTypes_Portal {
            get {
                return ResourceManager.GetString("LocationTypes_Portal", resourceCulture);
            }
        }
        
        public static string LocationTypes_RfidCabinet {
            get {
                return ResourceManager.GetString("LocationTypes_RfidCabinet", resourceCulture);
            }
        }
        
        public static string LocationTypes_RotaryTambour {
            get {
                return ResourceManager.GetString("LocationTypes_RotaryTambour", resourceCulture);
            }
        }
        
        public static string LocationTypes_ToolCrib {
            get {
                return ResourceManager.GetString("LocationTypes_ToolCrib", resourceCulture);
            }
        }
        
        public static string LocationTypes_ToolCribSub {
            get {
                return ResourceManager.GetString("LocationTypes_ToolCribSub", resourceCulture);
            }
        }
        
        public static string LocationTypes_WorkLocation {
            get {
                return ResourceManager.GetString("LocationTypes_WorkLocation", resourceCulture);
            }
        }
        
        public static string LogActions_AccessDeniedBiometrics {
            get {
                return ResourceManager.GetString("LogActions_AccessDeniedBiometrics", resourceCulture);
            }
        }
        
        public static string LogActions_AccessDeniedBiometricsError {
            get {
                return ResourceManager.GetString("LogActions_AccessDeniedBiometricsError", resourceCulture);
            }
        }
        
        public static string LogActions_AccessDeniedBiometricsNoFile {
            get {
                return ResourceManager.GetString("LogActions_AccessDeniedBiometricsNoFile", resourceCulture);
            }
        }
        
        public static string LogActions_AccessDeniedIssuedTools {
            get {
                return ResourceManager.GetString("LogActions_AccessDeniedIssuedTools", resourceCulture);
            }
        }
        
        public static string LogActions_AddedColorTag {
            get {
                return ResourceManager.GetString("LogActions_AddedColorTag", resourceCulture);
            }
        }
        
        public static string LogActions_AdminOverrideToolIssue {
            get {
                return ResourceManager.GetString("LogActions_AdminOverrideToolIssue", resourceCulture);
            }
        }
        
        public static string LogActions_AdminOverrideToolReturn {
            get {
                return ResourceManager.GetString("LogActions_AdminOverrideToolReturn", resourceCulture);
            }
        }
        
        public static string LogActions_AdminSessionTimeoutChanged {
            get {
                return ResourceManager.GetString("LogActions_AdminSessionTimeoutChanged", resourceCulture);
            }
        }
        
        public static string LogActions_AdminStatusChange {
            get {
                return ResourceManager.GetString("LogActions_AdminStatusChange", resourceCulture);
            }
        }
        
        public static string LogActions_AliasPhotoChange {
            get {
                return ResourceManager.GetString("LogActions_AliasPhotoChange", resourceCulture);
            }
        }
        
        public static string LogActions_ArchiveImage {
            get {
                return ResourceManager.GetString("LogActions_ArchiveImage", resourceCulture);
            }
        }
        
        public static string LogActions_AttachmentFileAdded {
            get {
                return ResourceManager.GetString("LogActions_AttachmentFileAdded", resourceCulture);
            }
        }
        
        public static string LogActions_AttachmentFileDeleted {
            get {
                return ResourceManager.GetString("LogActions_AttachmentFileDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_AuditCompleteWithException {
            get {
                return ResourceManager.GetString("LogActions_AuditCompleteWithException", resourceCulture);
            }
        }
        
        public static string LogActions_AuditImageChange {
            get {
                return ResourceManager.GetString("LogActions_AuditImageChange", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeAdded {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeAdded", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeAssumeConfirmChanged {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeAssumeConfirmChanged", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeConfirmationTypeChanged {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeConfirmationTypeChanged", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeCustomTextChanged {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeCustomTextChanged", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeDeleted {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeDualAuditChanged {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeDualAuditChanged", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeLocationAdded {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeLocationAdded", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeLocationDeleted {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeLocationDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeLockerHubConfirmationTypeChanged {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeLockerHubConfirmationTypeChanged", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeLockerHubConfirmationVerifyPromptDisabled {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeLockerHubConfirmationVerifyPromptDisabled", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeLockerHubConfirmationVerifyPromptEnabled {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeLockerHubConfirmationVerifyPromptEnabled", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeLockerHubTagConfirmWhenOpenedDisabled {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeLockerHubTagConfirmWhenOpenedDisabled", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeLockerHubTagConfirmWhenOpenedEnabled {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeLockerHubTagConfirmWhenOpenedEnabled", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeMaintenanceTypeAdded {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeMaintenanceTypeAdded", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeMaintenanceTypeDeleted {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeMaintenanceTypeDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeNameChanged {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeNameChanged", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeOnlyIfAccessedOptionDisabled {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeOnlyIfAccessedOptionDisabled", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeOnlyIfAccessedOptionEnabled {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeOnlyIfAccessedOptionEnabled", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeStatusTypeAdded {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeStatusTypeAdded", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeStatusTypeDeleted {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeStatusTypeDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_AuditTypeToolTypeChanged {
            get {
                return ResourceManager.GetString("LogActions_AuditTypeToolTypeChanged", resourceCulture);
            }
        }
        
        public static string LogActions_AuthenticationDomainAdded {
            get {
                return ResourceManager.GetString("LogActions_AuthenticationDomainAdded", resourceCulture);
            }
        }
        
        public static string LogActions_AuthenticationDomainDeleted {
            get {
                return ResourceManager.GetString("LogActions_AuthenticationDomainDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_AuthenticationModeChange {
            get {
                return ResourceManager.GetString("LogActions_AuthenticationModeChange", resourceCulture);
            }
        }
        
        public static string LogActions_AutoLogout {
            get {
                return ResourceManager.GetString("LogActions_AutoLogout", resourceCulture);
            }
        }
        
        public static string LogActions_AutoLogoutChange {
            get {
                return ResourceManager.GetString("LogActions_AutoLogoutChange", resourceCulture);
            }
        }
        
        public static string LogActions_AutomationActionChanged {
            get {
                return ResourceManager.GetString("LogActions_AutomationActionChanged", resourceCulture);
            }
        }
        
        public static string LogActions_AutomationAdded {
            get {
                return ResourceManager.GetString("LogActions_AutomationAdded", resourceCulture);
            }
        }
        
        public static string LogActions_AutomationConditionalChanged {
            get {
                return ResourceManager.GetString("LogActions_AutomationConditionalChanged", resourceCulture);
            }
        }
        
        public static string LogActions_AutomationDeleted {
            get {
                return ResourceManager.GetString("LogActions_AutomationDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_AutomationNameChanged {
            get {
                return ResourceManager.GetString("LogActions_AutomationNameChanged", resourceCulture);
            }
        }
        
        public static string LogActions_BadgeAdded {
            get {
                return ResourceManager.GetString("LogActions_BadgeAdded", resourceCulture);
            }
        }
        
        public static string LogActions_BadgeDeleted {
            get {
                return ResourceManager.GetString("LogActions_BadgeDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_BadgeTemporaryAccessTimeChanged {
            get {
                return ResourceManager.GetString("LogActions_BadgeTemporaryAccessTimeChanged", resourceCulture);
            }
        }
        
        public static string LogActions_BadgeTemporaryAdded {
            get {
                return ResourceManager.GetString("LogActions_BadgeTemporaryAdded", resourceCulture);
            }
        }
        
        public static string LogActions_BadgeTemporaryDeleted {
            get {
                return ResourceManager.GetString("LogActions_BadgeTemporaryDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_BadScan {
            get {
                return ResourceManager.GetString("LogActions_BadScan", resourceCulture);
            }
        }
        
        public static string LogActions_BatteryAdded {
            get {
                return ResourceManager.GetString("LogActions_BatteryAdded", resourceCulture);
            }
        }
        
        public static string LogActions_BatteryChargeError {
            get {
                return ResourceManager.GetString("LogActions_BatteryChargeError", resourceCulture);
            }
        }
        
        public static string LogActions_BatteryDataInvalid {
            get {
                return ResourceManager.GetString("LogActions_BatteryDataInvalid", resourceCulture);
            }
        }
        
        public static string LogActions_BatteryDeleted {
            get {
                return ResourceManager.GetString("LogActions_BatteryDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_BatteryEjected {
            get {
                return ResourceManager.GetString("LogActions_BatteryEjected", resourceCulture);
            }
        }
        
        public static string LogActions_BatteryFailedError {
            get {
                return ResourceManager.GetString("LogActions_BatteryFailedError", resourceCulture);
            }
        }
        
        public static string LogActions_BatteryInserted {
            get {
                return ResourceManager.GetString("LogActions_BatteryInserted", resourceCulture);
            }
        }
        
        public static string LogActions_BatteryPowerFaultError {
            get {
                return ResourceManager.GetString("LogActions_BatteryPowerFaultError", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAdded {
            get {
                return ResourceManager.GetString("LogActions_BoxAdded", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAddedChange {
            get {
                return ResourceManager.GetString("LogActions_BoxAddedChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAudioAlertLevelChange {
            get {
                return ResourceManager.GetString("LogActions_BoxAudioAlertLevelChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAuditComplete {
            get {
                return ResourceManager.GetString("LogActions_BoxAuditComplete", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAuditDrawerConfirmChange {
            get {
                return ResourceManager.GetString("LogActions_BoxAuditDrawerConfirmChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAuditDrawerConfirmed {
            get {
                return ResourceManager.GetString("LogActions_BoxAuditDrawerConfirmed", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAuditDrawerNotConfirmed {
            get {
                return ResourceManager.GetString("LogActions_BoxAuditDrawerNotConfirmed", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAuditFailed {
            get {
                return ResourceManager.GetString("LogActions_BoxAuditFailed", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAuditIssuedToolConfirmChange {
            get {
                return ResourceManager.GetString("LogActions_BoxAuditIssuedToolConfirmChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAuditStart {
            get {
                return ResourceManager.GetString("LogActions_BoxAuditStart", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAuditToolConfirmed {
            get {
                return ResourceManager.GetString("LogActions_BoxAuditToolConfirmed", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAuditToolNotConfirmed {
            get {
                return ResourceManager.GetString("LogActions_BoxAuditToolNotConfirmed", resourceCulture);
            }
        }
        
        public static string LogActions_BoxAuditUserTwo {
            get {
                return ResourceManager.GetString("LogActions_BoxAuditUserTwo", resourceCulture);
            }
        }
        
        public static string LogActions_BoxDeactivated {
            get {
                return ResourceManager.GetString("LogActions_BoxDeactivated", resourceCulture);
            }
        }
        
        public static string LogActions_BoxEmployeeChange {
            get {
                return ResourceManager.GetString("LogActions_BoxEmployeeChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxGroupChange {
            get {
                return ResourceManager.GetString("LogActions_BoxGroupChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxIdChange {
            get {
                return ResourceManager.GetString("LogActions_BoxIdChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxImageQualityChange {
            get {
                return ResourceManager.GetString("LogActions_BoxImageQualityChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxInheritOptionsChange {
            get {
                return ResourceManager.GetString("LogActions_BoxInheritOptionsChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxInspectionDateChange {
            get {
                return ResourceManager.GetString("LogActions_BoxInspectionDateChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxLanguageChange {
            get {
                return ResourceManager.GetString("LogActions_BoxLanguageChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxLocationChange {
            get {
                return ResourceManager.GetString("LogActions_BoxLocationChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxNameChange {
            get {
                return ResourceManager.GetString("LogActions_BoxNameChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxNotesChange {
            get {
                return ResourceManager.GetString("LogActions_BoxNotesChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxResponsibleEmployeeChange {
            get {
                return ResourceManager.GetString("LogActions_BoxResponsibleEmployeeChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxSecondLookKitVerifyChange {
            get {
                return ResourceManager.GetString("LogActions_BoxSecondLookKitVerifyChange", resourceCulture);
            }
        }
        
        public static string LogActions_BoxZoneChange {
            get {
                return ResourceManager.GetString("LogActions_BoxZoneChange", resourceCulture);
            }
        }
        
        public static string LogActions_CalibrationChange {
            get {
                return ResourceManager.GetString("LogActions_CalibrationChange", resourceCulture);
            }
        }
        
        public static string LogActions_CameraShutterWidthChanged {
            get {
                return ResourceManager.GetString("LogActions_CameraShutterWidthChanged", resourceCulture);
            }
        }
        
        public static string LogActions_CameraTargetIntensityChanged {
            get {
                return ResourceManager.GetString("LogActions_CameraTargetIntensityChanged", resourceCulture);
            }
        }
        
        public static string LogActions_CategoryAdded {
            get {
                return ResourceManager.GetString("LogActions_CategoryAdded", resourceCulture);
            }
        }
        
        public static string LogActions_CategoryDeleted {
            get {
                return ResourceManager.GetString("LogActions_CategoryDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_CategoryMasterToolAdded {
            get {
                return ResourceManager.GetString("LogActions_CategoryMasterToolAdded", resourceCulture);
            }
        }
        
        public static string LogActions_CategoryMasterToolDeleted {
            get {
                return ResourceManager.GetString("LogActions_CategoryMasterToolDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_CategoryNameChanged {
            get {
                return ResourceManager.GetString("LogActions_CategoryNameChanged", resourceCulture);
            }
        }
        
        public static string LogActions_CertificationAdded {
            get {
                return ResourceManager.GetString("LogActions_CertificationAdded", resourceCulture);
            }
        }
        
        public static string LogActions_CertificationDeleted {
            get {
                return ResourceManager.GetString("LogActions_CertificationDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_CertificationNameChanged {
            get {
                return ResourceManager.GetString("LogActions_CertificationNameChanged", resourceCulture);
            }
        }
        
        public static string LogActions_CertificationPinRequiredDisabled {
            get {
                return ResourceManager.GetString("LogActions_CertificationPinRequiredDisabled", resourceCulture);
            }
        }
        
        public static string LogActions_CertificationPinRequiredEnabled {
            get {
                return ResourceManager.GetString("LogActions_CertificationPinRequiredEnabled", resourceCulture);
            }
        }
        
        public static string LogActions_ChildAddedChange {
            get {
                return ResourceManager.GetString("LogActions_ChildAddedChange", resourceCulture);
            }
        }
        
        public static string LogActions_ChildDeactivated {
            get {
                return ResourceManager.GetString("LogActions_ChildDeactivated", resourceCulture);
            }
        }
        
        public static string LogActions_ChildLocationAdded {
            get {
                return ResourceManager.GetString("LogActions_ChildLocationAdded", resourceCulture);
            }
        }
        
        public static string LogActions_ChildLocationZoneChanged {
            get {
                return ResourceManager.GetString("LogActions_ChildLocationZoneChanged", resourceCulture);
            }
        }
        
        public static string LogActions_ChildNameChange {
            get {
                return ResourceManager.GetString("LogActions_ChildNameChange", resourceCulture);
            }
        }
        
        public static string LogActions_ChildParentChange {
            get {
                return ResourceManager.GetString("LogActions_ChildParentChange", resourceCulture);
            }
        }
        
        public static string LogActions_ChildReactivated {
            get {
                return ResourceManager.GetString("LogActions_ChildReactivated", resourceCulture);
            }
        }
        
        public static string LogActions_ChildWorkOrderDisabled {
            get {
                return ResourceManager.GetString("LogActions_ChildWorkOrderDisabled", resourceCulture);
            }
        }
        
        public static string LogActions_ChildWorkOrderEnabled {
            get {
                return ResourceManager.GetString("LogActions_ChildWorkOrderEnabled", resourceCulture);
            }
        }
        
        public static string LogActions_ColorTagBinsChanged {
            get {
                return ResourceManager.GetString("LogActions_ColorTagBinsChanged", resourceCulture);
            }
        }
        
        public static string LogActions_CompartmentAdded {
            get {
                return ResourceManager.GetString("LogActions_CompartmentAdded", resourceCulture);
            }
        }
        
        public static string LogActions_CompartmentAuditConfirmed {
            get {
                return ResourceManager.GetString("LogActions_CompartmentAuditConfirmed", resourceCulture);
            }
        }
        
        public static string LogActions_CompartmentAuditException {
            get {
                return ResourceManager.GetString("LogActions_CompartmentAuditException", resourceCulture);
            }
        }
        
        public static string LogActions_CompartmentDeleted {
            get {
                return ResourceManager.GetString("LogActions_CompartmentDeleted", resourceCulture);
            }
        }
        
        public static string LogActions_CompartmentToolAdded {
            get {
                return ResourceManager.GetString("LogActions_CompartmentToolAdded", resourceCulture);
            }
        }
        
        public static string LogActions_CompartmentToolRemoved {
            get {
                return ResourceManager.GetString("LogActions_CompartmentToolRemoved", resourceCulture);
            }
        }
        
        public static string LogActions_CompartmentTypeChanged {
            get {
                return ResourceManager.GetString("LogActions_CompartmentTypeChanged", resourceCulture);
            }
        }
        
        public static string LogActions_CompleteCribSessionOnBadgeScanDisabled {
            get {
                return ResourceManager.GetString("LogActions_CompleteCribSessionOnBadgeScanDisabled", resourceCulture);
            }
        }
        
        public static string LogActions_CompleteCribSessionOnBadgeScanEnabled {
            get {
                return ResourceManager.GetString("LogActions_CompleteCribSessionOnBadgeScanEnabled", resourceCulture);
            }
        }
        
        public static string LogActions_CompleteOpenChange {
            get {
                return ResourceManager.GetString("LogActions_CompleteOpenChange", resourceCulture);
            }
        }
        
        public static string LogActions_ConfigArchiveImageClosedSavedDisabled {
            get {
                return ResourceManager.GetString("LogActions_ConfigArchiveImageClosedSavedDisabled", resourceCulture);
            }
        }
        
        public static string LogActions_ConfigArchiveImageClosedSavedEnabled {
            get {
                return ResourceManager.GetString("LogActions_ConfigArchiveImageClosedSavedEnabled", resourceCulture);
            }
        }
    }
}
