namespace ToolControlSystem.Enums
{
    public enum ConditionCodes
    {
        /// <summary>
        /// The numbers are set explicitly and run without gaps from 0 to 162. They may be stored or
        /// sent between client and server, so existing values must never be renumbered or reused,
        /// and new codes must take the next free number.
        /// </summary>
        Success = 0,
        UndefinedError = 1,
        UnhandledException = 2,
        ProgramFileMissing = 3,
        ProgramFileFormatError = 4,
        UnknownProgrammingError = 5,
        ResponseTimeout = 6,
        InitialConnectionTimeout = 7,
        ConnectionTimeout = 8,
        InvalidFinalBootStatus = 9,
        BadResponse = 10,
        ProcessCancelled = 11,
        ProgrammingAttemptsExceeded = 12,
        NoDataFound = 13,

        SerialPortNotAvailable = 14,

        CameraInitialStatusReportTimeout = 15,
        UnconfiguredCamera = 16,
        CameraSystemDataDoesNotMatch = 17,
        UnexpectedCameraConnection = 18,
        CameraSubSystemInitFailed = 19,
        CameraSyncTestFailed = 20,
        CameraHardwareCommunicationFailed = 21,
        CameraCalibrationRequired = 22,

        LockBoardTimeoutWaitingForResponse = 23,
        StateChangeFailure = 24,
        LockBoardPowerDownAllCamerasFailure = 25,
        LockFailure = 26,
        LockHardwareNotInitialized = 27,

        DatabaseFailure = 28,
        DatabasePermissionsFailure = 29,
        DatabaseFailureServerConnect = 30,
        DatabaseFailureDbConnect = 31,
        DatabaseFailureLogin = 32,
        DatabaseTimeout = 33,

        TimeMismatch = 34,

        InvalidUriFormat = 35,
        NoSuchHostFound = 36,
        ConnectionRefusedByHost = 37,
        NoExternalNetwork = 38,
        UnknownSocketError = 39,
        UnknownEndpointNotFoundError = 40,
        PossibleCertificateError = 41,

        SerialNumberNotFound = 42,
        ReportContainsNoHeaders = 43,

        InvalidCredentials = 44,
        InvalidPermissions = 45,
        ValidationFailure = 46,
        NotLoggedIn = 47,

        InvalidArgument = 48,
        InvalidCulture = 49,
        InvalidDeviceType = 50,

        FilePermissionsError = 51,
        PathTooLong = 52,
        FileServerNotAvailable = 53,
        FileDoesNotExist = 54,

        ErrorSavingFileToCache = 55,
        DeviceNotOnline = 56,
        DeviceBusy = 57,
        
        ServiceNotInitialized = 58,
        ServiceNotRunning = 59,

        CommunicationException = 60,
        IncorrectSoftwareVersion = 61,
        PendingSoftwareUpdate = 62,
        NoServiceConnection = 63,
        ChannelNotOpen = 64,
        ObjectIsNull = 65,

        LicenseNotInstalled = 66,
        LicenseToolCribAtMaximum = 67,
        LicenseSignatureInvalid = 68,
        LicenseInstallationIdNoMatch = 69,
        LicenseExpired = 70,

        UnsupportedGuiType = 71,
        NotImplemented = 72,

        LockerDoorClosedWhileUnlocking = 73,
        LockerDoorNotOpened = 74,
        LockerFailedToEnergize = 75,
        LockerDidNotUnlock = 76,
        LockerDoorClosedNotLocked = 77,
        HardwareErrorDoesNotSupportLogin = 78,
        HardwareNotAvailable = 79,
        HardwareCommandFailed = 80,
        HardwareCommandTimeout = 81,
        InitializationErrorPreventsOperation = 82,

        ServiceNotLicensed = 83,
        SmartDevicesNotLicensed = 84,
        DeactivatedDevice = 85,
        LicensedToolCribSeatNotAvailable = 86,

        MissingExpectedItem = 87,
        ExpectedItemMismatch = 88,
        ServiceDemoLicenseExpired = 89,

        RestartRequired = 90,
        PrinterNotConfigured = 91,
        PrinterCommunicationError = 92,

        HttpsCertificateNegotiationError = 93,
        HostConnectionReset = 94,

        ContinueWithError = 95,

        DeviceNotFound = 96,
        LegacyHardwareDetected = 97,
        NoSimulatorSupport = 98,
        ServiceConnectionFault = 99,

        PendingLogout = 100,

        DiagnosticTagNotScanned = 101,
        SetupRequired = 102,

        FileFormatError = 103,
        FoamFileError = 104,

        /// <summary>
        /// This corresponds to HTTP status 403.
        /// </summary>
        Forbidden = 105, //403 Error

        PasswordDoesNotMeetRequirements = 106,

        RepeatSelection = 107,


        DoorWillNotClose = 108,
        DoorCloseNotRead = 109,

        RepeatScan = 110,

        RestockNeeded = 111,

        DeserializationError = 112,

        DeviceNotUsingServiceTime = 113,
        ServiceTimeServerNotReachable = 114,

        UnsavedChanges = 115,

        SensorReportingWrongValue = 116,
        FastBootLineActive = 117,
        FastBootLineInactive = 118,
        DuplicateProgramInstance = 119,

        TagScannerUnresponsive = 120,
        LockerDoorNotOpenedStillUnlocked = 121,

        MaximumCountExceeded = 122,
        DatabaseDeadlock = 123,

        Battery_Data_Error = 124,
        Battery_Charge_Error = 125,
        Battery_Failure = 126,

        InitializationNotComplete = 127,

        BadgeReaderSetupRequired = 128,
        FileAlreadyExists = 129,

        Disabled = 130,
        HardDriveDiskCacheNotDisabled = 131,
        DatabaseCorrupted = 132,

        LockTimingAdjustRequired = 133,
        Battery_Needs_Charge = 134,
        ServiceTooBusy = 135,

        LowDriveSpace = 136,

        ItemNotAvailable = 137,
        NotSupported = 138,

        DatabaseMissingExpectedTables = 139,

        UndefinedAddressReported = 140,

        CompartmentAddressMismatch = 141,

        UnexpectedUnlockReported = 142,
        UnexpectedLockReported = 143,

        NoCameraConnected = 144,
        ElevationFailedOrCancelled = 145,
        InvalidOrMissingToken = 146,
        DbConstraintViolation = 147,
        DbConnectionLimit = 148,
        CalibrationRequired = 149,
        DoorOpen = 150,

        MotorStall = 151,
        CameraChipInitFailed = 152,
        OutOfMemoryException = 153,
        UserSkipOneItem = 154,
        SoftwareDowngradeNotSupported = 155,
        CameraInApplicationModeAtBoot = 156,
        UnResponsiveCompartment = 157,
        PossibleCompartmentReplacement = 158,
        PossibleAssignmentError = 159,
        BadCompartmentConfiguration = 160,
        InvalidStateSkipProcess = 161,
        InvalidOperation = 162,
    }
}
