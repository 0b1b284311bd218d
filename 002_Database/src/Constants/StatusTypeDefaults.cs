/*
 * Builds the seed set of status types as WcfStatusType objects. Each status is assembled by its
 * own private factory, and GetDefaults gathers all of them into one list. Most named factories
 * read their display name and abbreviation from EnumStrings resources through a pair of keys, one
 * prefixed ToolStatuses_ and one prefixed ToolStatusAbbrevs_. The numbered slots take their text
 * from GUIStrings and the slot number instead. The only shared state is six read-only colour
 * constants, so the factories do not depend on one another and any one can be called alone.
 */
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Constants
{
    /// <summary>
    /// Supplies the built-in status types and nine blank user-defined slots. The Id on each entry
    /// is the stable key, and together the Ids cover 1 through 48 with no gaps and no repeats.
    /// Before adding a status, pick an unused Id above 48 and check it against every factory below.
    /// </summary>
    public class StatusTypeDefaults
    {
        /// <summary>
        /// Background colours are #RRGGBB hex strings holding the standard web values of the
        /// colours their names give. Red and orange cover most statuses. Each of the other four
        /// colours is kept for a small group of statuses, noted on the factories that use it.
        /// </summary>
        private const string RED_HEX_CODE = "#FF0000";
        private const string ORANGE_HEX_CODE = "#FFA500";
        private const string PURPLE_HEX_CODE = "#800080";
        private const string ROYAL_BLUE_HEX_CODE = "#4169E1";
        private const string CYAN_HEX_CODE = "#00FFFF";
        private const string WHITE_HEX_CODE = "#FFFFFF";

        /// <summary>
        /// Each call runs all 48 factories again and returns a new List, so callers get fresh
        /// objects and can change them without touching another caller's copy. The list is not in
        /// Id order. BatteryError (Id 47) sits between BatteryCritical (22) and DeviceLockedDown
        /// (23), KitIncomplete (27) comes before KitTemplateMismatch (26), and
        /// TagScanCompleteAtDevice (48) comes before the slots 38 to 46. Find statuses by Id, not
        /// by position: index 22 holds Id 47, not 23.
        /// </summary>
        public static IEnumerable<WcfStatusType> GetDefaults() => new List<WcfStatusType>()
        {
            NotReceivedDefault(),
            ReplacementRequestedDefault(),
            LostDefault(),
            OutForMaintenanceDefault(),
            CalibrationRequestedDefault(),
            RepairRequestedDefault(),
            InspectionRequestedDefault(),
            NotAvailableDefault(),
            MaintenanceOverdueDefault(),
            MaintenancePendingDefault(),
            WrongToolDefault(),
            OutForReplaceOrRepairDefault(),
            NotIssuedDefault(),
            NotReturnedDefault(),
            IssuedPastDueDefault(),
            NeedsConfirmDefault(),
            DeviceOfflineDefault(),
            BadDrawerStateDefault(),
            DeviceHardwareErrorDefault(),
            UnlockedWithKeyDefault(),
            LowBatteryDefault(),
            BatteryCriticalDefault(),
            BatteryErrorDefault(),
            DeviceLockedDownDefault(),
            AccessTimeoutDefault(),
            ToolQuantityLowDefault(),
            KitIncompleteDefault(),
            KitTemplateMismatchDefault(),
            CommunicationErrorDefault(),
            NeedsVerificationDefault(),
            KitLowQuantityDefault(),
            InfoConflictDefault(),
            WaitingForCourierDefault(),
            InProcessDefault(),
            InTransitDefault(),
            WaitingForEmployeeDefault(),
            NoCompartmentsAvailableDefault(),
            RestockBagTagDrawerDefault(),
            TagScanCompleteAtDeviceDefault(),
            UserCustomDefault(1),
            UserCustomDefault(2),
            UserCustomDefault(3),
            UserCustomDefault(4),
            UserCustomDefault(5),
            UserCustomDefault(6),
            UserCustomDefault(7),
            UserCustomDefault(8),
            UserCustomDefault(9)
        };

        /// <summary>
        /// Id 1. It is InfoOnly, with BlockSetPresent, ReturnClearPrompt and Protected all false.
        /// SupportedDevices is All with the ToolCribTool bit cleared by &amp; ~. Exactly five
        /// entries use this mask: NotReceived, Lost, NotAvailable, NotIssued and NotReturned.
        /// Widening or narrowing the mask for all five means editing each one.
        /// </summary>
        private static WcfStatusType NotReceivedDefault() => new WcfStatusType()
        {
            Id = 1,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_NotReceived"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_NotReceived"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.InfoOnly,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = false,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All & ~StatusTypeSupportedDevices.ToolCribTool,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 2, the first requestOut entry. Its values match CalibrationRequested, RepairRequested
        /// and InspectionRequested (Ids 5 to 7) field for field: red, all four flags false, All
        /// devices and no lockout. Only the Id and resource keys differ, so a change meant for all
        /// four request statuses has to be repeated in each factory.
        /// </summary>
        private static WcfStatusType ReplacementRequestedDefault() => new WcfStatusType()
        {
            Id = 2,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_ReplacementRequested"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_ReplacementRequested"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.requestOut,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = false,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 3. It is the only blockSetClears entry with BlockSetPresent and ReturnClearPrompt
        /// both true, and the only one with Protected false. Every other blockSetClears entry sets
        /// both prompt flags false and Protected true. Like NotReceived, it excludes ToolCribTool
        /// from SupportedDevices.
        /// </summary>
        private static WcfStatusType LostDefault() => new WcfStatusType()
        {
            Id = 3,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_Lost"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_Lost"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = true,
            ReturnClearPrompt = true,
            Protected = false,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All & ~StatusTypeSupportedDevices.ToolCribTool,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 4, an orange onRentalReport entry with BlockSetPresent and ReturnClearPrompt both
        /// true and Protected false. OutForReplaceOrRepair (12) matches it exactly. NotAvailable
        /// (8) matches except that it clears ToolCribTool. InProcess (33), the fourth
        /// onRentalReport entry, differs: BlockSetPresent false and Protected true.
        /// </summary>
        private static WcfStatusType OutForMaintenanceDefault() => new WcfStatusType()
        {
            Id = 4,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_OutForMaintenance"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_OutForMaintenance"),
            Background = ORANGE_HEX_CODE,
            Behavior = StatusTypeBehaviors.onRentalReport,
            BlockSetPresent = true,
            ReturnClearPrompt = true,
            Protected = false,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 5; same values as ReplacementRequested, differing only in Id and resource keys.
        /// </summary>
        private static WcfStatusType CalibrationRequestedDefault() => new WcfStatusType()
        {
            Id = 5,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_CalibrationRequested"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_CalibrationRequested"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.requestOut,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = false,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 6; same values as ReplacementRequested and CalibrationRequested, differing only in Id
        /// and resource keys.
        /// </summary>
        private static WcfStatusType RepairRequestedDefault() => new WcfStatusType()
        {
            Id = 6,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_RepairRequested"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_RepairRequested"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.requestOut,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = false,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 7, the last of the four matching red requestOut entries. The Ids 2, 5, 6 and 7 are
        /// not contiguous because Lost and OutForMaintenance take 3 and 4.
        /// </summary>
        private static WcfStatusType InspectionRequestedDefault() => new WcfStatusType()
        {
            Id = 7,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_InspectionRequested"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_InspectionRequested"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.requestOut,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = false,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 8. It has the same values as OutForMaintenance, except that SupportedDevices is All
        /// with ToolCribTool cleared. That makes it the only onRentalReport entry with a narrowed
        /// device mask.
        /// </summary>
        private static WcfStatusType NotAvailableDefault() => new WcfStatusType()
        {
            Id = 8,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_NotAvailable"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_NotAvailable"),
            Background = ORANGE_HEX_CODE,
            Behavior = StatusTypeBehaviors.onRentalReport,
            BlockSetPresent = true,
            ReturnClearPrompt = true,
            Protected = false,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All & ~StatusTypeSupportedDevices.ToolCribTool,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 9. It is the only entry whose IssueLockOut is All; all 47 others set None. It is also
        /// the first entry in list order with Protected true. Every entry from here on is protected
        /// except the nine custom slots and NotIssued, NotReturned and OutForReplaceOrRepair (12 to
        /// 14).
        /// </summary>
        private static WcfStatusType MaintenanceOverdueDefault() => new WcfStatusType()
        {
            Id = 9,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_MaintenanceOverdue"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_MaintenanceOverdue"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.All
        };

        /// <summary>
        /// Id 10. It is orange requestOut like several later device statuses. Unlike the four red
        /// request statuses (2, 5, 6, 7), it sets Protected true, so it is not interchangeable with
        /// them despite the shared Behavior.
        /// </summary>
        private static WcfStatusType MaintenancePendingDefault() => new WcfStatusType()
        {
            Id = 10,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_MaintenancePending"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_MaintenancePending"),
            Background = ORANGE_HEX_CODE,
            Behavior = StatusTypeBehaviors.requestOut,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 11, the only entry limited to the ToolboxTool flag. ToolboxTool is a different enum
        /// member from the Toolbox flag that the device-level statuses such as DeviceOffline
        /// include, so it is not part of their six-flag set.
        /// </summary>
        private static WcfStatusType WrongToolDefault() => new WcfStatusType()
        {
            Id = 11,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_WrongTool"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_WrongTool"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.ToolboxTool,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 12; values identical to OutForMaintenance, differing only in Id and resource keys.
        /// </summary>
        private static WcfStatusType OutForReplaceOrRepairDefault() => new WcfStatusType()
        {
            Id = 12,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_OutForReplaceOrRepair"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_OutForReplaceOrRepair"),
            Background = ORANGE_HEX_CODE,
            Behavior = StatusTypeBehaviors.onRentalReport,
            BlockSetPresent = true,
            ReturnClearPrompt = true,
            Protected = false,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 13. Every flag value matches NotReceived and NotReturned, including the
        /// All-minus-ToolCribTool device mask, so these three entries differ only in Id and
        /// resource keys.
        /// </summary>
        private static WcfStatusType NotIssuedDefault() => new WcfStatusType()
        {
            Id = 13,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_NotIssued"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_NotIssued"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.InfoOnly,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = false,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All & ~StatusTypeSupportedDevices.ToolCribTool,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 14. Same values as NotReceived and NotIssued; it is the last unprotected named entry
        /// in list order.
        /// </summary>
        private static WcfStatusType NotReturnedDefault() => new WcfStatusType()
        {
            Id = 14,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_NotReturned"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_NotReturned"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.InfoOnly,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = false,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All & ~StatusTypeSupportedDevices.ToolCribTool,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 15. It is the only entry with BlockSetPresent true but ReturnClearPrompt false; the
        /// other four entries with BlockSetPresent true also set ReturnClearPrompt. It is also the
        /// only protected one among those five.
        /// </summary>
        private static WcfStatusType IssuedPastDueDefault() => new WcfStatusType()
        {
            Id = 15,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_IssuedPastDue"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_IssuedPastDue"),
            Background = ORANGE_HEX_CODE,
            Behavior = StatusTypeBehaviors.requestOut,
            BlockSetPresent = true,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 16. It is one of only two entries with UndefinedState true; the other is
        /// NeedsVerification (29). Both use purple, and no other entry does, so in the defaults
        /// that colour appears only with that state.
        /// </summary>
        private static WcfStatusType NeedsConfirmDefault() => new WcfStatusType()
        {
            Id = 16,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_NeedsConfirm"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_NeedsConfirm"),
            Background = PURPLE_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = true,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 17. SupportedDevices ORs six named device flags: RfidLocker, Portal, Toolbox,
        /// LockerHub_RotaryTambour, ToolCrib and KeylessEntry. DeviceHardwareError,
        /// DeviceLockedDown and CommunicationError use the same set. Because the flags are listed
        /// by name rather than taken from All, any enum member not OR-ed in here is outside the
        /// set.
        /// </summary>
        private static WcfStatusType DeviceOfflineDefault() => new WcfStatusType()
        {
            Id = 17,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_DeviceOffline"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_DeviceOffline"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.RfidLocker | StatusTypeSupportedDevices.Portal |
                StatusTypeSupportedDevices.Toolbox | StatusTypeSupportedDevices.LockerHub_RotaryTambour |
                StatusTypeSupportedDevices.ToolCrib | StatusTypeSupportedDevices.KeylessEntry,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 18, the only entry whose SupportedDevices is RfidLocker alone. Its other values match
        /// DeviceOffline.
        /// </summary>
        private static WcfStatusType BadDrawerStateDefault() => new WcfStatusType()
        {
            Id = 18,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_BadDrawerState"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_BadDrawerState"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.RfidLocker,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 19; same values as DeviceOffline, including the six-flag device set.
        /// </summary>
        private static WcfStatusType DeviceHardwareErrorDefault() => new WcfStatusType()
        {
            Id = 19,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_DeviceHardwareError"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_DeviceHardwareError"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.RfidLocker | StatusTypeSupportedDevices.Portal |
                StatusTypeSupportedDevices.Toolbox | StatusTypeSupportedDevices.LockerHub_RotaryTambour |
                StatusTypeSupportedDevices.ToolCrib | StatusTypeSupportedDevices.KeylessEntry,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 20. SupportedDevices is RfidLocker | Portal | KeylessEntry, a three-flag set shared
        /// with BatteryCritical, BatteryError and AccessTimeout. It drops Toolbox,
        /// LockerHub_RotaryTambour and ToolCrib from the six-flag set.
        /// </summary>
        private static WcfStatusType UnlockedWithKeyDefault() => new WcfStatusType()
        {
            Id = 20,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_UnlockedWithKey"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_UnlockedWithKey"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.RfidLocker | StatusTypeSupportedDevices.Portal |
                StatusTypeSupportedDevices.KeylessEntry,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 21. The orange requestOut battery status, while BatteryCritical and BatteryError are
        /// red blockSetClears. Its device set, RfidLocker | KeylessEntry, leaves out the Portal
        /// flag that the other two battery statuses include. It is the only entry with that
        /// two-flag set.
        /// </summary>
        private static WcfStatusType LowBatteryDefault() => new WcfStatusType()
        {
            Id = 21,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_LowBattery"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_LowBattery"),
            Background = ORANGE_HEX_CODE,
            Behavior = StatusTypeBehaviors.requestOut,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.RfidLocker | StatusTypeSupportedDevices.KeylessEntry,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 22. Red blockSetClears with the three-flag device set; BatteryError matches it in
        /// every value except Id and keys.
        /// </summary>
        private static WcfStatusType BatteryCriticalDefault() => new WcfStatusType()
        {
            Id = 22,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_BatteryCritical"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_BatteryCritical"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.RfidLocker | StatusTypeSupportedDevices.Portal |
                StatusTypeSupportedDevices.KeylessEntry,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 47, even though the list places it right after Id 22. Its values match
        /// BatteryCritical exactly. Because of this placement, the positions from here on are one
        /// higher than their Ids until the slots begin.
        /// </summary>
        private static WcfStatusType BatteryErrorDefault() => new WcfStatusType()
        {
            Id = 47,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_BatteryError"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_BatteryError"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.RfidLocker | StatusTypeSupportedDevices.Portal |
                StatusTypeSupportedDevices.KeylessEntry,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 23. Orange requestOut with the six-flag device set; it is the only entry using that
        /// set that is not blockSetClears.
        /// </summary>
        private static WcfStatusType DeviceLockedDownDefault() => new WcfStatusType()
        {
            Id = 23,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_DeviceLockedDown"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_DeviceLockedDown"),
            Background = ORANGE_HEX_CODE,
            Behavior = StatusTypeBehaviors.requestOut,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.RfidLocker | StatusTypeSupportedDevices.Portal |
                StatusTypeSupportedDevices.Toolbox | StatusTypeSupportedDevices.LockerHub_RotaryTambour |
                StatusTypeSupportedDevices.ToolCrib | StatusTypeSupportedDevices.KeylessEntry,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 24. Orange requestOut with the three-flag device set; the other three users of that
        /// set are red blockSetClears.
        /// </summary>
        private static WcfStatusType AccessTimeoutDefault() => new WcfStatusType()
        {
            Id = 24,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_AccessTimeout"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_AccessTimeout"),
            Background = ORANGE_HEX_CODE,
            Behavior = StatusTypeBehaviors.requestOut,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.RfidLocker | StatusTypeSupportedDevices.Portal |
                StatusTypeSupportedDevices.KeylessEntry,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 25. It is the only orange blockSetClears entry; the other orange entries are
        /// requestOut, onRentalReport or InfoOnly. Apart from the colour it matches KitIncomplete,
        /// KitLowQuantity and InfoConflict.
        /// </summary>
        private static WcfStatusType ToolQuantityLowDefault() => new WcfStatusType()
        {
            Id = 25,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_ToolQuantityLow"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_ToolQuantityLow"),
            Background = ORANGE_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 27. It is listed before KitTemplateMismatch (26), so Ids 26 and 27 appear swapped
        /// relative to list order. Its values match KitLowQuantity and InfoConflict.
        /// </summary>
        private static WcfStatusType KitIncompleteDefault() => new WcfStatusType()
        {
            Id = 27,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_KitIncomplete"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_KitIncomplete"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 26. Orange requestOut with All devices and Protected true, unlike its red
        /// blockSetClears neighbour KitIncomplete.
        /// </summary>
        private static WcfStatusType KitTemplateMismatchDefault() => new WcfStatusType()
        {
            Id = 26,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_KitTemplateMismatch"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_KitTemplateMismatch"),
            Background = ORANGE_HEX_CODE,
            Behavior = StatusTypeBehaviors.requestOut,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 28; same values as DeviceOffline and DeviceHardwareError, including the six-flag
        /// device set.
        /// </summary>
        private static WcfStatusType CommunicationErrorDefault() => new WcfStatusType()
        {
            Id = 28,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_CommunicationError"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_CommunicationError"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.RfidLocker | StatusTypeSupportedDevices.Portal |
                StatusTypeSupportedDevices.Toolbox | StatusTypeSupportedDevices.LockerHub_RotaryTambour |
                StatusTypeSupportedDevices.ToolCrib | StatusTypeSupportedDevices.KeylessEntry,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 29. The second UndefinedState entry; it is identical to NeedsConfirm apart from Id
        /// and resource keys, purple background included.
        /// </summary>
        private static WcfStatusType NeedsVerificationDefault() => new WcfStatusType()
        {
            Id = 29,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_NeedsVerification"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_NeedsVerification"),
            Background = PURPLE_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = true,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 30. Red blockSetClears, protected, All devices; same values as KitIncomplete and
        /// InfoConflict.
        /// </summary>
        private static WcfStatusType KitLowQuantityDefault() => new WcfStatusType()
        {
            Id = 30,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_KitLowQuantity"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_KitLowQuantity"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 31; same values as KitIncomplete and KitLowQuantity.
        /// </summary>
        private static WcfStatusType InfoConflictDefault() => new WcfStatusType()
        {
            Id = 31,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_InfoConflict"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_InfoConflict"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 32. It is the first of four protected entries (32 to 35) with ReturnClearPrompt true
        /// and BlockSetPresent false. They differ only in Behavior and colour: orange InfoOnly
        /// here, orange onRentalReport for InProcess, cyan InfoOnly for InTransit and royal blue
        /// InfoOnly for WaitingForEmployee.
        /// </summary>
        private static WcfStatusType WaitingForCourierDefault() => new WcfStatusType()
        {
            Id = 32,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_WaitingForCourier"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_WaitingForCourier"),
            Background = ORANGE_HEX_CODE,
            Behavior = StatusTypeBehaviors.InfoOnly,
            BlockSetPresent = false,
            ReturnClearPrompt = true,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 33. The only onRentalReport entry with BlockSetPresent false and Protected true; it
        /// otherwise matches WaitingForCourier.
        /// </summary>
        private static WcfStatusType InProcessDefault() => new WcfStatusType()
        {
            Id = 33,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_InProcess"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_InProcess"),
            Background = ORANGE_HEX_CODE,
            Behavior = StatusTypeBehaviors.onRentalReport,
            BlockSetPresent = false,
            ReturnClearPrompt = true,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 34. Cyan InfoOnly; the only other cyan entry is TagScanCompleteAtDevice, which
        /// differs in ReturnClearPrompt and device set.
        /// </summary>
        private static WcfStatusType InTransitDefault() => new WcfStatusType()
        {
            Id = 34,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_InTransit"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_InTransit"),
            Background = CYAN_HEX_CODE,
            Behavior = StatusTypeBehaviors.InfoOnly,
            BlockSetPresent = false,
            ReturnClearPrompt = true,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 35, the only royal blue entry; its other values match InTransit.
        /// </summary>
        private static WcfStatusType WaitingForEmployeeDefault() => new WcfStatusType()
        {
            Id = 35,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_WaitingForEmployee"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_WaitingForEmployee"),
            Background = ROYAL_BLUE_HEX_CODE,
            Behavior = StatusTypeBehaviors.InfoOnly,
            BlockSetPresent = false,
            ReturnClearPrompt = true,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.All,
            IssueLockOut = StatusTypeSupportedDevices.None
            };

        /// <summary>
        /// Id 36. SupportedDevices is LockerHub_RotaryTambour alone, shared only with
        /// RestockBagTagDrawer; the two entries have identical values.
        /// </summary>
        private static WcfStatusType NoCompartmentsAvailableDefault() => new WcfStatusType()
        {
            Id = 36,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_NoCompartmentsAvailable"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_NoCompartmentsAvailable"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.LockerHub_RotaryTambour,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 37, the highest named Id before the custom slots start at 38. Its values are
        /// identical to NoCompartmentsAvailable.
        /// </summary>
        private static WcfStatusType RestockBagTagDrawerDefault() => new WcfStatusType()
        {
            Id = 37,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_RestockBagTagDrawer"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatusAbbrevs_RestockBagTagDrawer"),
            Background = RED_HEX_CODE,
            Behavior = StatusTypeBehaviors.blockSetClears,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.LockerHub_RotaryTambour,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Id 48, the highest Id in the set, although the list places it before the nine slots. It
        /// is the only entry using LockerHub_RotaryTambourTool, a different enum member from the
        /// LockerHub_RotaryTambour flag used by Ids 36 and 37. It is cyan InfoOnly and protected,
        /// with ReturnClearPrompt false, unlike InTransit.
        /// </summary>
        private static WcfStatusType TagScanCompleteAtDeviceDefault() => new WcfStatusType()
        {
            Id = 48,
            NameText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_TagScanCompleteAtDevice"),
            AbbrevText = new WcfCustomText(EnumStrings.ResourceManager, "ToolStatuses_TagScanCompleteAtDevice"),
            Background = CYAN_HEX_CODE,
            Behavior = StatusTypeBehaviors.InfoOnly,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = true,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.LockerHub_RotaryTambourTool,
            IssueLockOut = StatusTypeSupportedDevices.None
        };

        /// <summary>
        /// Maps a slot number to an Id with 38 + number - 1, so slot 1 gives 38 and slot 9 gives
        /// 46, filling the run between Ids 37 and 47. Only 1 to 9 fit: 0 gives 37 and 10 gives 47,
        /// both already taken. The name is built from the GUIStrings "Custom" resource with "z" and
        /// the number text as further arguments. The abbreviation is built from the number text
        /// alone, for example "4" for slot 4. These are the only entries with SupportedDevices None
        /// and a white background.
        /// </summary>
        private static WcfStatusType UserCustomDefault(int number) => new WcfStatusType()
        {
            Id = 38 + number - 1,
            NameText = new WcfCustomText(GUIStrings.ResourceManager, "Custom", "z", number.ToString()),
            AbbrevText = new WcfCustomText(number.ToString()),
            Background = WHITE_HEX_CODE,
            Behavior = StatusTypeBehaviors.InfoOnly,
            BlockSetPresent = false,
            ReturnClearPrompt = false,
            Protected = false,
            UndefinedState = false,
            SupportedDevices = StatusTypeSupportedDevices.None,
            IssueLockOut = StatusTypeSupportedDevices.None
        };
    }
}
