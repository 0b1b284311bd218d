/*
 * Holds the same names as ToolStatuses, one number lower, from NotReceived (0 here, 1 there)
 * through RestockBagTagDrawer (36 here, 37 there). An integer conversion between them needs +1
 * only within that range; matching by name avoids the offset. The values are explicit, so
 * reordering the members leaves them unchanged.
 */
namespace ToolControlSystem.Enums
{
    //***************************************************************************
    /// <summary>
    /// Updated 5 APR 2016
    /// </summary>
    //***************************************************************************
    [System.ComponentModel.TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ToolStatusAbbrevs
    {        
        NotReceived = 0,

        ReplacementRequested = 1,
        Lost = 2,
        OutForMaintenance = 3,
        CalibrationRequested = 4,
        RepairRequested = 5,
        InspectionRequested = 6,
        NotAvailable = 7,
        MaintenanceOverdue =8,
        MaintenancePending = 9,     // scheduled
        WrongTool = 10,
        OutForReplaceOrRepair = 11,
        NotIssued = 12,
        NotReturned = 13,
        IssuedPastDue = 14,         // early return
        NeedsConfirm = 15,
        DeviceOffline = 16,
        BadDrawerState = 17,
        DeviceHardwareError = 18,
        UnlockedWithKey = 19,
        LowBattery = 20,
        BatteryCritical = 21,
        DeviceLockedDown = 22,
        AccessTimeout = 23,
        ToolQuantityLow = 24,
        KitTemplateMismatch = 25,
        KitIncomplete = 26,
        CommunicationError = 27,
        NeedsVerification = 28,
        KitLowQuantity = 29,
        InfoConflict = 30,
        WaitingForCourier = 31,
        InProcess = 32,
        InTransit = 33,
        WaitingForEmployee = 34,
        NoCompartmentsAvailable = 35,
        RestockBagTagDrawer = 36,
        /// <summary>
        /// Breaks the one-lower pattern: ToolStatuses.BatteryError is 47, because UserCustom1 to
        /// UserCustom9 take 38 to 46 there. The ToolStatuses members from 48 upward have no entry
        /// here.
        /// </summary>
        BatteryError = 37,
    }//enum ToolStatusAbbrevs
}//namespace
