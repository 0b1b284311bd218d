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
        /// <summary>
        /// Starts at 1, so 0 is not a status; NotReceived matches ToolStatusAbbrevs.NotReceived (0)
        /// plus one.
        /// </summary>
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

        /// <summary>
        /// LowBattery and BatteryCritical keep the plus-one offset from ToolStatusAbbrevs (20 and
        /// 21 there).
        /// </summary>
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
        /// UserCustom1-9 (38-46) have no ToolStatusAbbrevs counterpart and carry NotLocalized, so
        /// their names are not translated.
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
        /// 47 comes after the custom block; the ToolStatusAbbrevs counterpart is 37, not 46.
        /// </summary>
        BatteryError = 47,
        KitTemplateComplete = 48,
        KitQuantityGood = 49,
        KitNotDeactivated = 50,
        EmptyBattery = 51,
        BatterySelfTestError = 52,
        TestInProgress = 53,
        PAST_DUE = 54,
        Diagnostics = 55,
        CommunicationErrorCau = 56,
        MaintenanceRequired = 57,
        MaintenanceExpired = 58,
        DeviceNotConnectedToService = 59,
        ServiceCommunication = 60,
        LockerUsed = 61,
        SpontaneousUnlockInProgress = 62,
        Tagged = 63,
        SmartCarousel_Device_Status_UserReturning = 64,
        SmartCarousel_Device_Status_Error = 65,
        Defect_UnknownTag = 66,
        TagScanCompleteAtDevice = 67,
        VerificationDue = 68,
        ToolDrawerBadScanStatus = 69,
        ConfirmedRemove = 70,
        ConfirmedRemainIssued = 71,
        NeedsVerifyBeforeReturn = 72,
        NeedsConfirmation = 73,
        NotInPocket = 74,
        NotConfirmed = 75,
        WrongLocation = 76,
        Pocketed = 77,
        Offline = 78,
        DeviceStatus_IsAlerted = 79,
        DeviceStatus_InvalidConditionCode = 80,
        ToolProc_WaitingForMerge = 81,
        Active = 82,
        Broken = 83,
        BadlySharpened = 84,
        Damaged = 85,
        NeedsInventory = 86,
        Handcart = 87,
        HomeLocation = 88,
        Issued = 89,
        Exchange = 90,
        REQUIRES_VERIFICATION = 91,
        MAINT_REQ = 92,
        MAINT_WARN = 93,
        SetsNeedsConfirm = 94,
        VerificationNeeded = 95,
        ToolProc_Delivery = 96,
        ClearRestock = 97,
        OwnershipIssue = 98,
        OwnershipOk = 99,
        InactivationRequest = 100,
        RepairUnrepairable = 101,
        NotInSmartStation = 102,
        NotInUse = 103,
        ToolDiagnosticsRequest = 104,
    }//enum ToolStatuses
}//namespace
