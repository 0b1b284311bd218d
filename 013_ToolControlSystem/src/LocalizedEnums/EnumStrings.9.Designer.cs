namespace ToolControlSystem.LocalizedEnums {
    public partial class EnumStrings {
        
        public static string SoundFiles_IncorrectBadgeScan {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectBadgeScan", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag1 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag1", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag10 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag10", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag11 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag11", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag12 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag12", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag13 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag13", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag14 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag14", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag2 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag2", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag3 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag3", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag4 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag4", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag5 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag5", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag6 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag6", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag7 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag7", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag8 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag8", resourceCulture);
            }
        }
        
        public static string SoundFiles_IncorrectTag9 {
            get {
                return ResourceManager.GetString("SoundFiles_IncorrectTag9", resourceCulture);
            }
        }
        
        public static string SoundFiles_InstallChargedBatteriesOrConnectToACPower {
            get {
                return ResourceManager.GetString("SoundFiles_InstallChargedBatteriesOrConnectToACPower", resourceCulture);
            }
        }
        
        public static string SoundFiles_InsufficientQuantityAvailable {
            get {
                return ResourceManager.GetString("SoundFiles_InsufficientQuantityAvailable", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue1 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue1", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue10 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue10", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue11 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue11", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue12 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue12", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue13 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue13", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue14 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue14", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue15 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue15", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue16 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue16", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue17 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue17", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue18 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue18", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue19 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue19", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue2 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue2", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue20 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue20", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue21 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue21", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue22 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue22", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue23 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue23", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue24 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue24", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue25 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue25", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue26 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue26", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue27 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue27", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue28 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue28", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue29 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue29", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue3 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue3", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue30 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue30", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue31 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue31", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue32 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue32", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue33 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue33", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue34 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue34", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue35 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue35", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue36 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue36", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue37 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue37", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue38 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue38", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue39 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue39", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue4 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue4", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue40 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue40", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue41 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue41", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue42 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue42", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue43 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue43", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue44 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue44", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue45 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue45", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue46 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue46", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue47 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue47", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue48 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue48", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue49 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue49", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue5 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue5", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue50 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue50", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue6 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue6", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue7 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue7", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue8 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue8", resourceCulture);
            }
        }
        
        public static string SoundFiles_Issue9 {
            get {
                return ResourceManager.GetString("SoundFiles_Issue9", resourceCulture);
            }
        }
        
        public static string SoundFiles_IssuedToolsUpdateOpenAndCloseDrawer {
            get {
                return ResourceManager.GetString("SoundFiles_IssuedToolsUpdateOpenAndCloseDrawer", resourceCulture);
            }
        }
        
        public static string SoundFiles_IssueMore {
            get {
                return ResourceManager.GetString("SoundFiles_IssueMore", resourceCulture);
            }
        }
        
        public static string SoundFiles_KitInspectionRequired {
            get {
                return ResourceManager.GetString("SoundFiles_KitInspectionRequired", resourceCulture);
            }
        }
        
        public static string SoundFiles_LockFault {
            get {
                return ResourceManager.GetString("SoundFiles_LockFault", resourceCulture);
            }
        }
        
        public static string SoundFiles_LoginCancelled {
            get {
                return ResourceManager.GetString("SoundFiles_LoginCancelled", resourceCulture);
            }
        }
        
        public static string SoundFiles_LogOut {
            get {
                return ResourceManager.GetString("SoundFiles_LogOut", resourceCulture);
            }
        }
        
        public static string SoundFiles_LogOutWarningSoundPrompt {
            get {
                return ResourceManager.GetString("SoundFiles_LogOutWarningSoundPrompt", resourceCulture);
            }
        }
        
        public static string SoundFiles_MaintenanceRequired {
            get {
                return ResourceManager.GetString("SoundFiles_MaintenanceRequired", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag1 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag1", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag10 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag10", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag11 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag11", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag12 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag12", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag13 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag13", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag14 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag14", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag2 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag2", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag3 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag3", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag4 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag4", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag5 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag5", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag6 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag6", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag7 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag7", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag8 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag8", resourceCulture);
            }
        }
        
        public static string SoundFiles_MissingTag9 {
            get {
                return ResourceManager.GetString("SoundFiles_MissingTag9", resourceCulture);
            }
        }
        
        public static string SoundFiles_NoChange {
            get {
                return ResourceManager.GetString("SoundFiles_NoChange", resourceCulture);
            }
        }
        
        public static string SoundFiles_NoQuantityToReturn {
            get {
                return ResourceManager.GetString("SoundFiles_NoQuantityToReturn", resourceCulture);
            }
        }
        
        public static string SoundFiles_OpenAndCloseDrawer {
            get {
                return ResourceManager.GetString("SoundFiles_OpenAndCloseDrawer", resourceCulture);
            }
        }
        
        public static string SoundFiles_OpenAndCloseDrawers {
            get {
                return ResourceManager.GetString("SoundFiles_OpenAndCloseDrawers", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp1 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp1", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp10 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp10", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp11 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp11", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp12 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp12", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp13 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp13", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp14 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp14", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp15 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp15", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp16 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp16", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp17 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp17", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp18 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp18", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp19 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp19", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp2 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp2", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp20 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp20", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp21 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp21", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp22 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp22", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp23 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp23", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp24 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp24", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp25 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp25", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp26 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp26", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp27 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp27", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp28 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp28", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp29 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp29", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp3 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp3", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp30 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp30", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp31 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp31", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp32 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp32", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp33 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp33", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp34 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp34", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp35 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp35", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp36 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp36", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp37 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp37", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp38 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp38", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp39 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp39", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp4 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp4", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp40 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp40", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp41 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp41", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp42 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp42", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp43 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp43", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp44 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp44", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp45 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp45", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp46 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp46", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp47 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp47", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp48 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp48", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp49 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp49", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp5 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp5", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp50 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp50", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp6 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp6", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp7 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp7", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp8 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp8", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUp9 {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUp9", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickedUpMore {
            get {
                return ResourceManager.GetString("SoundFiles_PickedUpMore", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickupListEmpty {
            get {
                return ResourceManager.GetString("SoundFiles_PickupListEmpty", resourceCulture);
            }
        }
        
        public static string SoundFiles_PickUsersForReturn {
            get {
                return ResourceManager.GetString("SoundFiles_PickUsersForReturn", resourceCulture);
            }
        }
        
        public static string SoundFiles_PleaseTakeYourReceipt {
            get {
                return ResourceManager.GetString("SoundFiles_PleaseTakeYourReceipt", resourceCulture);
            }
        }
        
        public static string SoundFiles_PositionStripLocate {
            get {
                return ResourceManager.GetString("SoundFiles_PositionStripLocate", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received1 {
            get {
                return ResourceManager.GetString("SoundFiles_Received1", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received10 {
            get {
                return ResourceManager.GetString("SoundFiles_Received10", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received11 {
            get {
                return ResourceManager.GetString("SoundFiles_Received11", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received12 {
            get {
                return ResourceManager.GetString("SoundFiles_Received12", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received13 {
            get {
                return ResourceManager.GetString("SoundFiles_Received13", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received14 {
            get {
                return ResourceManager.GetString("SoundFiles_Received14", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received15 {
            get {
                return ResourceManager.GetString("SoundFiles_Received15", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received16 {
            get {
                return ResourceManager.GetString("SoundFiles_Received16", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received17 {
            get {
                return ResourceManager.GetString("SoundFiles_Received17", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received18 {
            get {
                return ResourceManager.GetString("SoundFiles_Received18", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received19 {
            get {
                return ResourceManager.GetString("SoundFiles_Received19", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received2 {
            get {
                return ResourceManager.GetString("SoundFiles_Received2", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received20 {
            get {
                return ResourceManager.GetString("SoundFiles_Received20", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received21 {
            get {
                return ResourceManager.GetString("SoundFiles_Received21", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received22 {
            get {
                return ResourceManager.GetString("SoundFiles_Received22", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received23 {
            get {
                return ResourceManager.GetString("SoundFiles_Received23", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received24 {
            get {
                return ResourceManager.GetString("SoundFiles_Received24", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received25 {
            get {
                return ResourceManager.GetString("SoundFiles_Received25", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received26 {
            get {
                return ResourceManager.GetString("SoundFiles_Received26", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received27 {
            get {
                return ResourceManager.GetString("SoundFiles_Received27", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received28 {
            get {
                return ResourceManager.GetString("SoundFiles_Received28", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received29 {
            get {
                return ResourceManager.GetString("SoundFiles_Received29", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received3 {
            get {
                return ResourceManager.GetString("SoundFiles_Received3", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received30 {
            get {
                return ResourceManager.GetString("SoundFiles_Received30", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received31 {
            get {
                return ResourceManager.GetString("SoundFiles_Received31", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received32 {
            get {
                return ResourceManager.GetString("SoundFiles_Received32", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received33 {
            get {
                return ResourceManager.GetString("SoundFiles_Received33", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received34 {
            get {
                return ResourceManager.GetString("SoundFiles_Received34", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received35 {
            get {
                return ResourceManager.GetString("SoundFiles_Received35", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received36 {
            get {
                return ResourceManager.GetString("SoundFiles_Received36", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received37 {
            get {
                return ResourceManager.GetString("SoundFiles_Received37", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received38 {
            get {
                return ResourceManager.GetString("SoundFiles_Received38", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received39 {
            get {
                return ResourceManager.GetString("SoundFiles_Received39", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received4 {
            get {
                return ResourceManager.GetString("SoundFiles_Received4", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received40 {
            get {
                return ResourceManager.GetString("SoundFiles_Received40", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received41 {
            get {
                return ResourceManager.GetString("SoundFiles_Received41", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received42 {
            get {
                return ResourceManager.GetString("SoundFiles_Received42", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received43 {
            get {
                return ResourceManager.GetString("SoundFiles_Received43", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received44 {
            get {
                return ResourceManager.GetString("SoundFiles_Received44", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received45 {
            get {
                return ResourceManager.GetString("SoundFiles_Received45", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received46 {
            get {
                return ResourceManager.GetString("SoundFiles_Received46", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received47 {
            get {
                return ResourceManager.GetString("SoundFiles_Received47", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received48 {
            get {
                return ResourceManager.GetString("SoundFiles_Received48", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received49 {
            get {
                return ResourceManager.GetString("SoundFiles_Received49", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received5 {
            get {
                return ResourceManager.GetString("SoundFiles_Received5", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received50 {
            get {
                return ResourceManager.GetString("SoundFiles_Received50", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received6 {
            get {
                return ResourceManager.GetString("SoundFiles_Received6", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received7 {
            get {
                return ResourceManager.GetString("SoundFiles_Received7", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received8 {
            get {
                return ResourceManager.GetString("SoundFiles_Received8", resourceCulture);
            }
        }
        
        public static string SoundFiles_Received9 {
            get {
                return ResourceManager.GetString("SoundFiles_Received9", resourceCulture);
            }
        }
        
        public static string SoundFiles_ReceivedMore {
            get {
                return ResourceManager.GetString("SoundFiles_ReceivedMore", resourceCulture);
            }
        }
        
        public static string SoundFiles_ReconnectToExternalPowerSource {
            get {
                return ResourceManager.GetString("SoundFiles_ReconnectToExternalPowerSource", resourceCulture);
            }
        }
        
        public static string SoundFiles_Rescan1 {
            get {
                return ResourceManager.GetString("SoundFiles_Rescan1", resourceCulture);
            }
        }
        
        public static string SoundFiles_Rescan10 {
            get {
                return ResourceManager.GetString("SoundFiles_Rescan10", resourceCulture);
            }
        }
        
        public static string SoundFiles_Rescan11 {
            get {
                return ResourceManager.GetString("SoundFiles_Rescan11", resourceCulture);
            }
        }
        
        public static string SoundFiles_Rescan12 {
            get {
                return ResourceManager.GetString("SoundFiles_Rescan12", resourceCulture);
            }
        }
        
        public static string SoundFiles_Rescan13 {
            get {
                return ResourceManager.GetString("SoundFiles_Rescan13", resourceCulture);
            }
        }
        
        public static string SoundFiles_Rescan14 {
            get {
                return ResourceManager.GetString("SoundFiles_Rescan14", resourceCulture);
            }
        }
    }
}
