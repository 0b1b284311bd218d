/*
 * Explicit, one-based tool and device status codes, shown through the localized converter. No
 * member is zero, so default(ToolStatuses) is an unnamed value. Numbers run without gaps from 1 to
 * 55, ending at ToolDiagnosticsRequest. A new member needs an unused number, because reusing one
 * would make two names share a value.
 */
namespace ToolControlSystem.Enums
{
    //***************************************************************************
    /// <summary>
    /// Created 19 JUL 2013
    /// </summary>
    //***************************************************************************
    [System.ComponentModel.TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ToolStatuses
    {        
        NotReceived = 1,
        ReplacementRequested = 2,
        Lost = 3,
        OutForMaintenance = 4,
        CalibrationRequested = 5,
        RepairRequested = 6,
        InspectionRequested = 7,
        NotAvailable = 8,
        MaintenanceOverdue = 9,
        MaintenancePending = 10,    // scheduled
        WrongTool = 11,
        OutForReplaceOrRepair = 12,
        NotIssued = 13,
        NotReturned = 14,
        IssuedPastDue = 15,         // early return
        NeedsConfirm = 16,
        DeviceOffline = 17,
        BadDrawerState = 18,
        DeviceHardwareError = 19,
        UnlockedWithKey = 20,

        LowBattery = 21,
        BatteryCritical = 22,

        DeviceLockedDown = 23,
        AccessTimeout = 24,
        ToolQuantityLow = 25,
        KitTemplateMismatch = 26,
        KitIncomplete = 27,
        CommunicationError = 28,
        NeedsVerification = 29,
        KitLowQuantity = 30,
        InfoConflict = 31,
        WaitingForCourier = 32,
        InProcess = 33,
        InTransit = 34,
        WaitingForEmployee = 35,
        NoCompartmentsAvailable = 36,
        RestockBagTagDrawer = 37,
        /// <summary>
        /// The nine UserCustom slots, 38 to 46, carry NotLocalized. They are the only members here
        /// that do.
        /// </summary>
        [NotLocalized] UserCustom1 = 38,
        [NotLocalized] UserCustom2 = 39,
        [NotLocalized] UserCustom3 = 40,
        [NotLocalized] UserCustom4 = 41,
        [NotLocalized] UserCustom5 = 42,
        [NotLocalized] UserCustom6 = 43,
        [NotLocalized] UserCustom7 = 44,
        [NotLocalized] UserCustom8 = 45,
        [NotLocalized] UserCustom9 = 46,

        /// <summary>
        /// Continues after the custom slots, so BatteryError is 47 here but 37 in
        /// ToolStatusAbbrevs, where the other shared names sit exactly one lower.
        /// </summary>
        BatteryError = 47,
        TagScanCompleteAtDevice = 48,
        OwnershipIssue = 49,
        OwnershipOk = 50,
        InactivationRequest = 51,
        RepairUnrepairable = 52,
        NotInSmartStation = 53,
        NotInUse = 54,
        ToolDiagnosticsRequest = 55,
    }//enum ToolStatuses
}//namespace
