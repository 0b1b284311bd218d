namespace ToolControlSystem.LocalizedEnums {
    public partial class EnumStrings {
        
        /// <summary>
        ///   Looks up a localized string similar to Not Issued.
        /// </summary>
        public static string ToolStatuses_NotIssued {
            get {
                return ResourceManager.GetString("ToolStatuses_NotIssued", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Received.
        /// </summary>
        public static string ToolStatuses_NotReceived {
            get {
                return ResourceManager.GetString("ToolStatuses_NotReceived", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Returned.
        /// </summary>
        public static string ToolStatuses_NotReturned {
            get {
                return ResourceManager.GetString("ToolStatuses_NotReturned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Out For Maintenance.
        /// </summary>
        public static string ToolStatuses_OutForMaintenance {
            get {
                return ResourceManager.GetString("ToolStatuses_OutForMaintenance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Out for replace/repair.
        /// </summary>
        public static string ToolStatuses_OutForReplaceOrRepair {
            get {
                return ResourceManager.GetString("ToolStatuses_OutForReplaceOrRepair", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repair Requested.
        /// </summary>
        public static string ToolStatuses_RepairRequested {
            get {
                return ResourceManager.GetString("ToolStatuses_RepairRequested", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replacement Requested.
        /// </summary>
        public static string ToolStatuses_ReplacementRequested {
            get {
                return ResourceManager.GetString("ToolStatuses_ReplacementRequested", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restock Tag or Bag/Drawer.
        /// </summary>
        public static string ToolStatuses_RestockBagTagDrawer {
            get {
                return ResourceManager.GetString("ToolStatuses_RestockBagTagDrawer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tool Quantity Low.
        /// </summary>
        public static string ToolStatuses_ToolQuantityLow {
            get {
                return ResourceManager.GetString("ToolStatuses_ToolQuantityLow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlocked with Key.
        /// </summary>
        public static string ToolStatuses_UnlockedWithKey {
            get {
                return ResourceManager.GetString("ToolStatuses_UnlockedWithKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for Courier.
        /// </summary>
        public static string ToolStatuses_WaitingForCourier {
            get {
                return ResourceManager.GetString("ToolStatuses_WaitingForCourier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for Employee.
        /// </summary>
        public static string ToolStatuses_WaitingForEmployee {
            get {
                return ResourceManager.GetString("ToolStatuses_WaitingForEmployee", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong Tool.
        /// </summary>
        public static string ToolStatuses_WrongTool {
            get {
                return ResourceManager.GetString("ToolStatuses_WrongTool", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Boolean.
        /// </summary>
        public static string UserDefinedFieldDataTypes_Boolean {
            get {
                return ResourceManager.GetString("UserDefinedFieldDataTypes_Boolean", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Date.
        /// </summary>
        public static string UserDefinedFieldDataTypes_Date {
            get {
                return ResourceManager.GetString("UserDefinedFieldDataTypes_Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Decimal.
        /// </summary>
        public static string UserDefinedFieldDataTypes_Decimal {
            get {
                return ResourceManager.GetString("UserDefinedFieldDataTypes_Decimal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Integer.
        /// </summary>
        public static string UserDefinedFieldDataTypes_Integer {
            get {
                return ResourceManager.GetString("UserDefinedFieldDataTypes_Integer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text.
        /// </summary>
        public static string UserDefinedFieldDataTypes_Text {
            get {
                return ResourceManager.GetString("UserDefinedFieldDataTypes_Text", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Auxiliary Badge Reader.
        /// </summary>
        public static string UserScanSources_BadgeReaderSecondary {
            get {
                return ResourceManager.GetString("UserScanSources_BadgeReaderSecondary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keyboard.
        /// </summary>
        public static string UserScanSources_Keyboard {
            get {
                return ResourceManager.GetString("UserScanSources_Keyboard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RF IDeas Badge Reader.
        /// </summary>
        public static string UserScanSources_RfIdeasBadgeReader {
            get {
                return ResourceManager.GetString("UserScanSources_RfIdeasBadgeReader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zebra Barcode Scanner.
        /// </summary>
        public static string UserScanSources_Zebra {
            get {
                return ResourceManager.GetString("UserScanSources_Zebra", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Badges cannot match.
        /// </summary>
        public static string ValidationErrorTypes_BadgesCannotMatch {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_BadgesCannotMatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot be negative.
        /// </summary>
        public static string ValidationErrorTypes_CannotBeNegative {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_CannotBeNegative", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change prohibited.
        /// </summary>
        public static string ValidationErrorTypes_ChangeProhibited {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_ChangeProhibited", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text fields must be identical.
        /// </summary>
        public static string ValidationErrorTypes_CustomTextNotIdentical {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_CustomTextNotIdentical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email domain not on approved list.
        /// </summary>
        public static string ValidationErrorTypes_DomainNotApproved {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_DomainNotApproved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exceeds Max Length.
        /// </summary>
        public static string ValidationErrorTypes_ExceedsMaxLength {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_ExceedsMaxLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Field cannot be blank.
        /// </summary>
        public static string ValidationErrorTypes_FieldCannotBeBlank {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_FieldCannotBeBlank", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In Use.
        /// </summary>
        public static string ValidationErrorTypes_InUse {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_InUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid.
        /// </summary>
        public static string ValidationErrorTypes_Invalid {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_Invalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to delete: item has references in other tables.
        /// </summary>
        public static string ValidationErrorTypes_ItemHasActiveAssociations {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_ItemHasActiveAssociations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of items not returned exceeds limit.
        /// </summary>
        public static string ValidationErrorTypes_ItemLimitExceeded {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_ItemLimitExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Less Than Min Length.
        /// </summary>
        public static string ValidationErrorTypes_LessThanMinLength {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_LessThanMinLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Must be integer value.
        /// </summary>
        public static string ValidationErrorTypes_MustBeIntegerValue {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_MustBeIntegerValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Found.
        /// </summary>
        public static string ValidationErrorTypes_NotFound {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_NotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of Users exceeds licensed limit.
        /// </summary>
        public static string ValidationErrorTypes_NotLicensed {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_NotLicensed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not On Allowed List.
        /// </summary>
        public static string ValidationErrorTypes_NotOnAllowedList {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_NotOnAllowedList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Field Must Be Unique.
        /// </summary>
        public static string ValidationErrorTypes_NotUnique {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_NotUnique", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Out of Sync.
        /// </summary>
        public static string ValidationErrorTypes_OutOfSync {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_OutOfSync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Authorized.
        /// </summary>
        public static string ValidationErrorTypes_UserNotAuthorized {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_UserNotAuthorized", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Always prompt.
        /// </summary>
        public static string WorkLocationPromptOptions_AlwaysPrompt {
            get {
                return ResourceManager.GetString("WorkLocationPromptOptions_AlwaysPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Always prompt local lockers.
        /// </summary>
        public static string WorkLocationPromptOptions_AlwaysPromptLocalOnly {
            get {
                return ResourceManager.GetString("WorkLocationPromptOptions_AlwaysPromptLocalOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Never prompt.
        /// </summary>
        public static string WorkLocationPromptOptions_NeverPrompt {
            get {
                return ResourceManager.GetString("WorkLocationPromptOptions_NeverPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to When assigned.
        /// </summary>
        public static string WorkLocationPromptOptions_WhenAssigned {
            get {
                return ResourceManager.GetString("WorkLocationPromptOptions_WhenAssigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to When assigned local lockers.
        /// </summary>
        public static string WorkLocationPromptOptions_WhenAssignedLocalOnly {
            get {
                return ResourceManager.GetString("WorkLocationPromptOptions_WhenAssignedLocalOnly", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scan Progress Bar.
        /// </summary>
        public static string WorkOrderUiOptions_ScanProgressBar {
            get {
                return ResourceManager.GetString("WorkOrderUiOptions_ScanProgressBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kiosk 10-Key Keypad.
        /// </summary>
        public static string WorkOrderUiOptions_TouchScreen10Key {
            get {
                return ResourceManager.GetString("WorkOrderUiOptions_TouchScreen10Key", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kiosk Touch Screen.
        /// </summary>
        public static string WorkOrderUiOptions_TouchScreenFull {
            get {
                return ResourceManager.GetString("WorkOrderUiOptions_TouchScreenFull", resourceCulture);
            }
        }
    }
}
