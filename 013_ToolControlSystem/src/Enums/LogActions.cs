/*
 * Assigns a fixed integer code to each kind of logged action, as one enum whose explicit values
 * fall in blocks that start at multiples of 2048, from 0 up to 55296, with the members of each
 * block counted up from its start. Every member has an explicit value, so moving or inserting
 * source lines never renumbers anything; only editing a number changes what an integer converts to
 * and from. Many members carry Obsolete, some as a warning and some as a compile error, yet all
 * stay declared, so their numbers still map back to names and stay taken. Component-model
 * conversions of the type go through LocalizedEnumConverter.
 */
using System;
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	/// <summary>
	/// TypeDescriptor.GetConverter(typeof(LogActions)), and anything built on it such as a property
	/// grid, gets a LocalizedEnumConverter instead of the default EnumConverter. Plain casts,
	/// Enum.ToString, Enum.Parse and Enum.GetName don't consult type converters, so they keep
	/// producing and reading the raw member names written here.
	/// </summary>
	[TypeConverterAttribute(typeof(LocalizedEnumConverter))]
	public enum LogActions
	{
		/// <summary>
		/// Zero is the default of any enum, so a LogActions field that is never assigned,
		/// default(LogActions), or a zeroed value all read as LogError; code that has to tell "not
		/// set" apart from a logged error can't do it from this value alone.
		/// </summary>
		LogError = 0,
		/// <summary>
		/// Obsolete with no second argument, like an explicit false, only raises a compiler warning
		/// where the member is referenced, so existing uses keep building. The member still appears
		/// in Enum.GetValues and Enum.GetNames, so any loop over all actions includes it.
		/// </summary>
		[Obsolete("Legacy - V8")]
		SmtpParameterChange = 1,
		SystemError = 2,
		/// <summary>
		/// Passing true turns every reference to SystemSoftwareUpdated into a compile error, yet
		/// the integer 3 still converts to it: (LogActions)3 prints as this name and Enum.IsDefined
		/// returns true. Deleting the member instead would free the value, and C# doesn't stop a
		/// later member from reusing 3; one integer would then carry two names and ToString would
		/// return only one of them.
		/// </summary>
		[Obsolete("Legacy - V8", true)]
		SystemSoftwareUpdated = 3,
		[Obsolete("Not used for new events", true)]
		LegacyAction = 4,
		[Obsolete("Legacy - V8", false)]
		UserDefinedFieldTitleChange = 5,
		AuthenticationModeChange = 6,
		AuthenticationDomainAdded = 7,
		AuthenticationDomainDeleted = 8,
		MaintenanceDateEditLocked = 9,
		MaintenanceDateEditUnlocked = 10,
		DeviceBannerChange = 11,
		DeviceBannerOnChange = 12,
		DeviceBannerOffChange = 13,
		[Obsolete("Legacy - V8", false)]
		StatusSyncSignal = 14,
		[Obsolete("Legacy - V8", true)]
		SystemFilesUpdated = 15,
		[Obsolete("Legacy - V8", true)]
		ManualSystemSoftwareUpdate = 16,
		DeviceBatteryControlShutdownDelayChange = 17,
		IssuedToolPastDueTimeLengthChange = 18,
		[Obsolete("Legacy - V8", true)]
		LicenseFileImportFromAdmin = 19,
		[Obsolete("Legacy - V8", true)]
		LicenseFileImportFromDevice = 20,
		[Obsolete("Legacy - V8", true)]
		LicenseFileImportFromAdminFail = 21,
		[Obsolete("Legacy - V8", true)]
		LicenseFileImportFromDeviceFail = 22,
		/// <summary>
		/// In this pair Enabled is 25 and Disabled 26; compare the pair at 38 and 39 below.
		/// </summary>
		ParametersDeviceServiceLockoutAttemptsChanged = 23,
		ParametersLockoutDurationChanged = 24,
		ParametersDeviceServiceLockoutEnabled = 25,
		ParametersDeviceServiceLockoutDisabled = 26,
		ParametersSMTPFromAddressChanged = 27,
		ParametersSMTPFromNameChanged = 28,
		ParametersSMTPHostChanged = 29,
		ParametersSMTPPasswordChanged = 30,
		ParametersSMTPUsernameChanged = 31,
		ParametersUserDefinedFieldTitle01Changed = 32,
		ParametersUserDefinedFieldTitle02Changed = 33,
		CustomSoundFileUploaded = 34,
		ParametersSMTPUseSSLChanged = 35,
		/// <summary>
		/// Both time-synchronization members are compile errors, so no current code can name them,
		/// but casting 36 or 37 to LogActions still yields these names.
		/// </summary>
		[Obsolete("no longer used", true)]
		ParametersDeviceTimeSynchronizationDisabled = 36,
		[Obsolete("no longer used", true)]
		ParametersDeviceTimeSynchronizationEnabled = 37,
		/// <summary>
		/// Here Disabled (38) comes before Enabled (39), whereas
		/// ParametersDeviceServiceLockoutEnabled is 25 with Disabled at 26, and
		/// ConfigArchiveImageOpenSavedEnabled is 34816 with Disabled at 34817. Neither the order
		/// nor the parity of a value shows which state it records, so map these values by name
		/// rather than by arithmetic on a pair.
		/// </summary>
		ParametersTrackingBagAutoCreateDisabled = 38,
		ParametersTrackingBagAutoCreateEnabled = 39,
		AttachmentFileAdded = 40,
		AttachmentFileDeleted = 41,
		ParametersToolDisplayFormattingPrimaryChanged = 42,
		ParametersToolDisplayFormattingDetailsChanged = 43,
		ParametersBadgeFormattingSet = 44,
		ParametersBadgeFormattingCleared = 45,
		WorkOrderWhitelistUpdated = 46,
		/// <summary>
		/// Highest value in the first block. Values 48 through 2047 are free; past 2047 a new
		/// member would land on 2048, already DeviceUnlocked, and the compiler would accept that
		/// duplicate without complaint.
		/// </summary>
		DeviceBannerFontSizeChanged = 47,

		/// <summary>
		/// Second block, starting at 1 × 2048. Any member's block start is value − value % 2048;
		/// for RfidAntennaTest, 2106 % 2048 = 58, and 2106 − 58 = 2048. This block runs without
		/// gaps from 2048 to 2146.
		/// </summary>
		DeviceUnlocked = 2048,
		DeviceLocked = 2049,
		DrawerOpen = 2050,
		DrawerClosed = 2051,
		BadScan = 2052,
		UnauthorizedUser = 2053,
		DrawerTrainingStart = 2054,
		DrawerTrainingComplete = 2055,
		DrawerTrainingFailed = 2056,
		BoxAuditStart = 2057,
		BoxAuditComplete = 2058,
		BoxAuditFailed = 2059,
		ServicePassword = 2060,
		Startup = 2061,
		Shutdown = 2062,
		SpontaneousLock = 2063,
		SpontaneousUnlock = 2064,
		LockFail = 2065,
		UnlockFail = 2066,
		AutoLogout = 2067,
		/// <summary>
		/// Compile-error members such as ArchiveImage sit inside otherwise unmarked runs; reusing
		/// 2068 for a new member would give that integer two names.
		/// </summary>
		[Obsolete("Legacy - V8", true)]
		ArchiveImage = 2068,
		BoxAdded = 2069,
		DrawerTrainingNewTools = 2070,
		ImproperShutdownDetected = 2071,
		SystemConfigurationStarted = 2072,
		SystemCalibrationStarted = 2073,
		[Obsolete("Not used for new events", true)]
		EmployeeToolTransfer = 2074,
		BoxAuditToolConfirmed = 2075,
		BoxAuditToolNotConfirmed = 2076,
		BoxAuditDrawerConfirmed = 2077,
		BoxAuditDrawerNotConfirmed = 2078,
		SystemCalibrationCompleted = 2079,
		SystemCalibrationCanceled = 2080,
		SystemConfigurationCompleted = 2081,
		SystemConfigurationCanceled = 2082,
		[Obsolete("Not used for new events", true)]
		WindowsUpdateApplied = 2083,
		[Obsolete("Not used for new events", true)]
		WindowsUpdateFailed = 2084,
		ToolToleranceChanged = 2085,
		DefaultToleranceChanged = 2086,
		IncompleteDrawerScanUnresolved = 2087,
		DoorOpened = 2088,
		DoorClosed = 2089,
		[Obsolete("Not used for new events", true)]
		FileTransferRequest = 2090,
		DrawerInventoryUpdated = 2091,
		RfidInventoryUpdated = 2092,
		ServicePasswordFailed = 2093,
		ServiceAccessUnlocked = 2094,
		WindowsShutdown = 2095,
		BoxAuditUserTwo = 2096,
		AccessDeniedIssuedTools = 2097,
		EventDeviceServiceMenuLockoutEnabled = 2098,
		SessionStarted = 2099,
		SessionCompleted = 2100,
		ToolCribAttendantLogin = 2101,
		ToolCribAttendantLogout = 2102,
		AccessDeniedBiometrics = 2103,
		AccessDeniedBiometricsError = 2104,
		AccessDeniedBiometricsNoFile = 2105,
		RfidAntennaTest = 2106,
		RfidReaderReset = 2107,
		ShutdownUnlocked = 2108,
		DiagnosticsModeEntered = 2109,
		DiagnosticsModeExited = 2110,
		DrawerRectanglesScaleManualCorrection = 2111,
		PcInfoUpdated = 2112,
		FastBootError = 2113,
		OsVersionUpdated = 2114,
		HwInfoUpdated = 2115,
		SecurityCameraImage = 2116,
		UnlockWithAttendantBypass = 2117,
		DeviceHardDriveCacheSettingsRepaired = 2118,
		DeviceHardDriveCacheSettingsRepairFailed = 2119,
		DeviceHardDriveCacheSettingsIgnored = 2120,
		CameraTargetIntensityChanged = 2121,
		CameraShutterWidthChanged = 2122,
		HardwareReinitializeForced = 2123,
		ColorTagBinsChanged = 2124,
		CorruptDbRestoredFromBackup = 2125,
		RgbGainProtectionEnabled = 2126,
		RgbGainProtectionDisabled = 2127,
		DeviceHardDriveSpaceCleaned = 2128,
		DeviceHardDriveSpaceIgnored = 2129,
		DeviceHardDriveSpaceCleanFailed = 2130,
		CompartmentAdded = 2131,
		CompartmentDeleted = 2132,
		CompartmentToolRemoved = 2133,
		CompartmentToolAdded = 2134,
		CompartmentTypeChanged = 2135,
		DeviceMenuOnlyAccessStarted = 2136,
		DeviceMenuOnlyAccessEnded = 2137,
		CompartmentAuditConfirmed = 2138,
		CompartmentAuditException = 2139,
		DeviceInternalNetworkConfigureLaunched = 2140,
		DeviceInternalNetworkConfigureLaunchFailed = 2141,
		DeviceLowDriveSpaceDetected = 2142,
		AuditCompleteWithException = 2143,
		WiredMacAddressConfiguration = 2144,
		WirelessMacAddressConfiguration = 2145,
		DeviceDisplayOrientationChanged = 2146,

		/// <summary>
		/// Third block, 2 × 2048 = 4096. Most members up to 4123 only warn when referenced; among
		/// them BoxLanguageChange, BoxAudioAlertLevelChange, BoxImageQualityChange and the members
		/// from 4118 to 4121 carry no Obsolete attribute.
		/// </summary>
		[Obsolete("Legacy - V8")]
		BoxAddedChange = 4096,
		[Obsolete("Legacy - V8", false)]
		BoxNameChange = 4097,
		[Obsolete("Legacy - V8", false)]
		BoxIdChange = 4098,
		[Obsolete("Legacy - V8", false)]
		BoxEmployeeChange = 4099,
		[Obsolete("Legacy - V8", false)]
		BoxGroupChange = 4100,
		[Obsolete("Legacy - V8", false)]
		BoxLocationChange = 4101,
		[Obsolete("Legacy - V8", false)]
		AuditImageChange = 4102,
		[Obsolete("Legacy - V8", false)]
		DualAuditChange = 4103,
		[Obsolete("Legacy - V8", false)]
		PromptOnCheckInChange = 4104,
		[Obsolete("Not used for new events", false)]
		AutoLogoutChange = 4105,
		[Obsolete("Legacy - V8", false)]
		CompleteOpenChange = 4106,
		[Obsolete("Legacy - V8", false)]
		WorkOrderChange = 4107,
		BoxLanguageChange = 4108,
		[Obsolete("Legacy - V8", false)]
		BoxDeactivated = 4109,
		[Obsolete("Legacy - V8", false)]
		BoxResponsibleEmployeeChange = 4110,
		[Obsolete("Legacy - V8", false)]
		BoxInspectionDateChange = 4111,
		[Obsolete("Legacy - V8", false)]
		BoxNotesChange = 4112,
		[Obsolete("Legacy - V8", false)]
		BoxSecondLookKitVerifyChange = 4113,
		[Obsolete("Legacy - V8", false)]
		BoxAuditDrawerConfirmChange = 4114,
		[Obsolete("Legacy - V8", false)]
		BoxAuditIssuedToolConfirmChange = 4115,
		BoxAudioAlertLevelChange = 4116,
		BoxImageQualityChange = 4117,
		DeviceServiceAccessChange = 4118,
		DeviceLocalFileServerChange = 4119,
		LogOutWarningEnabled = 4120,
		LogOutWarningDisabled = 4121,
		[Obsolete("Legacy - V8", false)]
		BoxInheritOptionsChange = 4122,
		[Obsolete("Legacy - V8", false)]
		BoxZoneChange = 4123,
		DrawerOpenTimeoutAudioWarningEnabled = 4124,
		DrawerOpenTimeoutAudioWarningDisabled = 4125,
		DrawerOpenTimeoutAudioWarningChanged = 4126,
		DrawerOpenTimeoutLockBoxEnabled = 4127,
		DrawerOpenTimeoutLockBoxDisabled = 4128,
		DrawerOpenTimeoutLockBoxChanged = 4129,
		/// <summary>
		/// Bare [Obsolete], with neither message nor flag, also only warns;
		/// InactivityTimeoutChanged just below has no attribute at all.
		/// </summary>
		[Obsolete]
		InactivityTimeoutEnabled = 4130,
		[Obsolete]
		InactivityTimeoutDisabled = 4131,
		InactivityTimeoutChanged = 4132,
		ParameterRFIDDiagnosticTagChanged = 4133,
		/// <summary>
		/// The value jumps from 4133 to 4144, so 4134 through 4143 have no member: (LogActions)4140
		/// is accepted by the cast, prints as "4140", and Enum.IsDefined returns false for it.
		/// </summary>
		RfidReadTimeChanged = 4144,
		CribSessionTimeoutChanged = 4145,
		CompleteCribSessionOnBadgeScanEnabled = 4146,
		CompleteCribSessionOnBadgeScanDisabled = 4147,
		RequireKitLocationInspectionEnabled = 4148,
		RequireKitLocationInspectionDisabled = 4149,
		SecondaryBadgeScannerIdChanged = 4150,
		AdminSessionTimeoutChanged = 4151,
		PortalSessionTimeoutChanged = 4152,
		/// <summary>
		/// Both work-location prompt members are compile errors; 4153 and 4154 still convert to
		/// these names.
		/// </summary>
		[Obsolete("no longer used (9.16.1.x)", true)]
		SuppressWorkLocationsPromptEnabled = 4153,
		[Obsolete("no longer used (9.16.1.x)", true)]
		SuppressWorkLocationsPromptDisabled = 4154,
		RfidReaderSettingsChanged = 4155,
		ToolCribNoAttendantSessionsEnabled = 4156,
		ToolCribNoAttendantSessionsDisabled = 4157,
		SecurityCamerasEnabled = 4158,
		SecurityCamerasDisabled = 4159,
		LockerHubAllowMultiSelectReturnEnabled = 4160,
		LockerHubAllowMultiSelectReturnDisabled = 4161,

		/// <summary>
		/// Underscores are part of these member names, so Enum.ToString and Enum.Parse use them
		/// exactly as written, for example "ToolScanActionOptions_ToolCrib_TransferTool_Enabled"
		/// for 4162. Each Enabled/Disabled pair from 4162 to 4173 sits on consecutive values with
		/// Enabled on the even one.
		/// </summary>
		ToolScanActionOptions_ToolCrib_TransferTool_Enabled = 4162,
		ToolScanActionOptions_ToolCrib_TransferTool_Disabled = 4163,

		ToolScanActionOptions_LockerHub_ReturnTool_Enabled = 4164,
		ToolScanActionOptions_LockerHub_ReturnTool_Disabled = 4165,

		ToolScanActionOptions_LockerHub_TransferTool_Enabled = 4166,
		ToolScanActionOptions_LockerHub_TransferTool_Disabled = 4167,

		ToolConfirmOptions_LockerHub_ReturnTagScan_Enabled = 4168,
		ToolConfirmOptions_LockerHub_ReturnTagScan_Disabled = 4169,

		ToolScanActionOptions_LockerHub_IssueTool_Enabled = 4170,
		ToolScanActionOptions_LockerHub_IssueTool_Disabled = 4171,

		ToolConfirmOptions_LockerHub_IssueTagScan_Enabled = 4172,
		ToolConfirmOptions_LockerHub_IssueTagScan_Disabled = 4173,

		RebootDayTimeMinutesChange = 4174,
		WorkOrderEntryUiOptionsChange = 4175,
		TambourImage_BeforeSingle_Enabled = 4176,
		TambourImage_BeforeSingle_Disabled = 4177,
		TambourImage_AfterSingle_Enabled = 4178,
		TambourImage_AfterSingle_Disabled = 4179,

		KeylessEntryInactivityTimeoutChanged = 4180,
		WorkLocationPromptOptionChange = 4181,
		/// <summary>
		/// Last member of the block at 4096; 4183 through 6143 are free before ToolIssued.
		/// </summary>
		ExcludedFromEmployeeBadgeScanChanged = 4182,

		/// <summary>
		/// Fourth block, 3 × 2048 = 6144. WrongTool and WrongToolCleared below are compile errors,
		/// while the alias members only warn.
		/// </summary>
		ToolIssued = 6144,
		ToolReturned = 6145,
		[Obsolete("Legacy - V8", true)]
		WrongTool = 6146,
		[Obsolete("Legacy - V8", true)]
		WrongToolCleared = 6147,
		SingleToolTrainingStart = 6148,
		SingleToolTrainingComplete = 6149,
		SingleToolTrainingFailed = 6150,
		ToolIssuedBadStatus = 6151,
		ToolReturnVerified = 6152,
		[Obsolete("Legacy - V8", false)]
		ToolAliasCreated = 6153,
		[Obsolete("Legacy - V8", false)]
		ToolAliasChanged = 6154,
		[Obsolete("Legacy - V8", false)]
		ToolAliasDeleted = 6155,
		OtherUserToolReturnDeclined = 6156,
		OtherUserToolReturnAccepted = 6157,
		ToolReturnNotVerified = 6158,
		[Obsolete("Legacy - V8", false)]
		ToolAliasDefaultAdded = 6159,
		[Obsolete("Legacy - V8", false)]
		ToolAliasDefaultRemoved = 6160,
		InfoClearedDueToConflict = 6161,
		IncorrectTag = 6162,
		MissingTag = 6163,
		DuplicateTag = 6164,
		ToolIssueVerified = 6165,
		ToolIssueNotVerified = 6166,
		RemoteClearNotConfirmedStatus = 6167,
		RemoteClearNeedsVerifyStatus = 6168,
		ConfirmToolInfoDeclined = 6169,
		ConfirmToolInfoAccepted = 6170,
		IssueVerifiedImage = 6171,
		ReturnVerifiedImage = 6172,
		AdminOverrideToolIssue = 6173,
		AdminOverrideToolReturn = 6174,
		IssueVerifiedImageError = 6175,
		ReturnVerifiedImageError = 6176,
		ConfirmToolScanDeclined = 6177,
		ToolIssuedCancelled = 6178,

		/// <summary>
		/// Fifth block, 4 × 2048 = 8192. StatusChange and AdminStatusChange only warn; StatusSet
		/// and StatusCleared at 8204 and 8205 carry no attribute.
		/// </summary>
		[Obsolete("Not used for new events", false)]
		StatusChange = 8192,

		[Obsolete("Legacy - V8", false)]
		ToolNameChange = 8193,
		[Obsolete("Legacy - V8", false)]
		PartNumberChange = 8194,
		[Obsolete("Legacy - V8", false)]
		ToolVerificationChange = 8195,
		[Obsolete("Legacy - V8", false)]
		CalibrationChange = 8196,
		[Obsolete("Legacy - V8", false)]
		InspectionChange = 8197,
		[Obsolete("Not used for new events", false)]
		AdminStatusChange = 8198,
		ToolPocketSwap = 8199,
		[Obsolete("Legacy - V8", false)]
		ToolCustodyChange = 8200,
		ToolAdded = 8201,
		ToolDeactivated = 8202,
		ToolUserDefinedField01Change = 8203,
		
		StatusSet = 8204,
		StatusCleared = 8205,

		/// <summary>
		/// StatusUpdateSet and StatusUpdateClear warn, while the StatusSet/StatusCleared pair just
		/// above is unmarked; both pairs stay convertible from their integers.
		/// </summary>
		[Obsolete("Not used for new events", false)]
		StatusUpdateSet = 8206,
		[Obsolete("Not used for new events", false)]
		StatusUpdateClear = 8207,
		
		ToolUserDefinedField02Change = 8208,
		[Obsolete("Legacy - V8", false)]
		ToolTagChange = 8209,
		[Obsolete("Legacy - V8", false)]
		StatusUpdateAdminSet = 8210,
		[Obsolete("Legacy - V8", false)]
		StatusUpdateAdminClear = 8211,
		[Obsolete("Legacy - V8", false)]
		InventoryPhotoChange = 8212,
		[Obsolete("Legacy - V8", false)]
		AliasPhotoChange = 8213,
		[Obsolete("Legacy - V8", false)]
		ToolPocketSwapPair = 8214,

		AddedColorTag = 8215,
		DeletedColorTag = 8216,
		FailedToAddDuplicateColorTag = 8217,
		ToolSerialNumberChanged = 8218,
		/// <summary>
		/// 8219 and 8220 are skipped between ToolSerialNumberChanged and this member, so casting
		/// either one yields an unnamed value.
		/// </summary>
		DefaultToolsMasterDefaultChanged = 8221,
		MaintenanceTypeNameChanged = 8222,
		MaintenanceTypeAdded = 8223,
		MaintenanceTypeDeleted = 8224,
		MasterMaintenanceOverdueDaysChanged = 8225,
		MasterMaintenanceOverdueMaintenanceCyclesChanged = 8226,
		MasterMaintenanceOverdueTimesIssuedChanged = 8227,
		MasterMaintenanceOverdueUsesChanged = 8228,
		MasterMaintenanceWarningDaysChanged = 8229,
		MasterMaintenanceWarningMaintenanceCyclesChanged = 8230,
		MasterMaintenanceWarningTimesIssuedChanged = 8231,
		MasterMaintenanceWarningUsesChanged = 8232,
		MasterMaintenanceAdded = 8233,
		MasterMaintenanceDeleted = 8234,
		MasterToolDeactivated = 8235,
		MasterToolReactivated = 8236,
		MasterToolDescriptionChanged = 8237,
		MasterToolImageUpdatedChanged = 8238,
		MasterToolIssueBehaviorSet = 8239,
		MasterToolIssueUnitChanged = 8240,
		MasterToolIssueVerifyChanged = 8241,
		MasterToolPartNumberChanged = 8242,
		MasterToolReturnVerifyChanged = 8243,
		MasterToolAdded = 8244,
		TagAdded = 8245,
		TagDeleted = 8246,
		CertificationNameChanged = 8247,
		CertificationAdded = 8248,
		CertificationDeleted = 8249,
		ToolMaintenanceCyclesChanged = 8250,
		ToolMaintenanceDateDueChanged = 8251,
		ToolMaintenanceDateLastMaintenanceChanged = 8252,
		ToolMaintenanceTimesIssuedChanged = 8253,
		ToolMaintenanceUsesChanged = 8254,

		/// <summary>
		/// 8255 has no member; ToolMaintenanceUsesChanged at 8254 is followed directly by 8256.
		/// </summary>
		ToolReactivated = 8256,
		ToolHomeLocationChanged = 8257,
		ToolMasterToolChanged = 8258,
		
		/// <summary>
		/// Likewise 8259 is unassigned between ToolMasterToolChanged and ToolQuantityChanged.
		/// </summary>
		ToolQuantityChanged = 8260,
		ToolCustomIdChanged = 8261,
		UnitAdded = 8262,
		UnitDeleted = 8263,
		VerificationDescriptionChanged = 8264,
		VerificationImageUpdatedChanged = 8265,
		VerificationCustomTextChanged = 8266,
		VerificationNameChanged = 8267,
		VerificationSoundUpdatedChanged = 8268,
		VerificationAdded = 8269,
		VerificationDeleted = 8270,
		MasterToolCertificationAdded = 8271,
		MasterToolCertificationDeleted = 8272,
		IssuedToolGenericRemoved = 8273,
		IssuedToolGenericAdded = 8274,
		IssuedToolInTransitDisabled = 8275,
		IssuedToolIssuedTimeChanged = 8276,
		IssuedToolLocationRemoved = 8277,
		IssuedToolLocationAdded = 8278,
		IssuedToolQuantityChanged = 8279,
		IssuedToolWorkOrderChanged = 8280,
		IssuedToolCustodyRemoved = 8281,
		IssuedToolCustodyAdded = 8282,
		MasterToolDefaultToleranceChanged = 8283,
		MasterKitToolAdded = 8284,
		MasterKitToolRemoved = 8285,
		MasterKitToolMinQuantityChanged = 8286,
		MaterKitToolReloadQuantityChanged = 8287,
		KitToolAdded = 8288,
		KitToolRemoved = 8289,
		QuantityMonitorMinimumChanged = 8290,
		QuantityMonitorMaximumChanged = 8291,
		QuantityMonitorReorderPointChanged = 8292,
		QuantityMonitorReorderQuantityChanged = 8293,
		VerificationDualUserEnabled = 8294,
		VerificationDualUserDisabled = 8295,
		StatusSetRequest = 8296,
		StatusClearRequest = 8297,
		MasterToolRecordChildEventsChanged = 8298,
		MasterToolStatusOnKitMismatchChanged = 8299,
		MasterToolUserDefinedFieldChanged = 8300,
		MasterMaintenanceInitialOverdueDaysChanged = 8301,
		MasterToolsDataSignatureConstantsChanged = 8302,
		VerificationImageCaptureEnabled = 8303,
		VerificationImageCaptureDisabled = 8304,
		ToolUserDefinedFieldChanged = 8305,
		CertificationPinRequiredEnabled = 8306,
		CertificationPinRequiredDisabled = 8307,
		ToolAssignedToEmployee = 8308,
		ToolAssignmentRemoved = 8309,
		/// <summary>
		/// Last member of the block at 8192; 8311 through 10239 are free.
		/// </summary>
		StatusModified = 8310,

		/// <summary>
		/// Block at 5 × 2048 = 10240. EmployeeSuperViewerChange and EmployeeSuperUserChange are
		/// compile errors; the badge, box, group, admin-profile and zone change members only warn.
		/// </summary>
		EmployeeAddedChange = 10240,
		EmployeeNameChange = 10241,
		[Obsolete("Not used for new events", true)]
		EmployeeSuperViewerChange = 10242,
		[Obsolete("Not used for new events", true)]
		EmployeeSuperUserChange = 10243,
		EmployeeNumberChange = 10244,
		EmployeeUserNameChange = 10245,
		EmployeePasswordChange = 10246,
		[Obsolete("Legacy - V8", false)]
		EmployeeBadgeChange = 10247,
		[Obsolete("Legacy - V8", false)]
		EmployeeBoxChange = 10248,
		[Obsolete("Legacy - V8", false)]
		EmployeeGroupChange = 10249,
		EmployeePhotoChange = 10250,
		EmployeeDeactivated = 10251,
		EmployeeReactivated = 10252,
		EmployeeEmailChange = 10253,
		EmployeeCellPhoneChange = 10254,
		EmployeeCarrierChange = 10255,
		[Obsolete("Legacy - V8", false)]
		EmployeeAdminProfileChange = 10256,
		[Obsolete("Legacy - V8", false)]
		EmployeeZoneChange = 10257,
		BadgeAdded = 10258,
		BadgeDeleted = 10259,
		BadgeTemporaryAdded = 10260,
		BadgeTemporaryDeleted = 10261,
		BadgeTemporaryAccessTimeChanged = 10262,
		EmployeeAccessAdded = 10263,
		EmployeeAccessDeleted = 10264,
		EmployeeShiftChanged = 10265,
		EmployeeHomeLocationAdded = 10266,
		EmployeeHomeLocationRemoved = 10267,
		ShiftTimeChanged = 10268,
		ShiftAdded = 10269,
		ShiftDeleted = 10270,

		/// <summary>
		/// The blank line above doesn't restart numbering: values continue from 10270 to 10271.
		/// </summary>
		EmployeeLockoutAdminEnabled = 10271,
		EmployeeLockoutAdminDisabled = 10272,
		EmployeeCertificationAdded = 10273,
		EmployeeCertificationDeleted = 10274,
		EmployeeGroupAdded = 10275,
		EmployeeGroupDeleted = 10276,
		EmployeeBiometricsFingerUpdated = 10277,
		EmployeeBiometricsFingerRemoved = 10278,
		EmployeeBiometricsFaceUpdated = 10279,
		EmployeeBiometricsFaceRemoved = 10280,
		EmployeeLanguageChanged = 10281,
		EmployeeTokenAdded = 10282,
		EmployeeTokenUpdated = 10283,
		EmployeeTokenDeleted = 10284,
		EmployeePinAdded = 10285,
		EmployeePinDeleted = 10286,
		EmployeePinChanged = 10287,

		/// <summary>
		/// Block at 6 × 2048 = 12288. GroupAddedChange, GroupNameChange, GroupDeactivated,
		/// GroupReactivated and the two home-location members are unmarked; every other member here
		/// only warns.
		/// </summary>
		GroupAddedChange = 12288,
		GroupNameChange = 12289,
		[Obsolete("Legacy - V8", false)]
		GroupEmployeeChange = 12290,
		[Obsolete("Legacy - V8", false)]
		GroupBoxChange = 12291,
		[Obsolete("Legacy - V8", false)]
		GroupLocationChange = 12292,
		[Obsolete("Legacy - V8", false)]
		GroupAuditImageChange = 12293,
		[Obsolete("Legacy - V8", false)]
		GroupDualAuditChange = 12294,
		[Obsolete("Legacy - V8", false)]
		GroupPromptOnCheckInChange = 12295,
		[Obsolete("Legacy - V8", false)]
		GroupAutoLogoutChange = 12296,
		[Obsolete("Legacy - V8", false)]
		GroupCompleteOpenChange = 12297,
		[Obsolete("Legacy - V8", false)]
		GroupWorkOrderChange = 12298,
		GroupDeactivated = 12299,
		GroupReactivated = 12300,
		[Obsolete("Legacy - V8", false)]
		GroupSecondLookKitVerifyChange = 12301,
		[Obsolete("Legacy - V8", false)]
		GroupBoxAuditDrawerConfirmChange = 12302,
		[Obsolete("Legacy - V8", false)]
		GroupBoxAuditIssuedToolConfirmChange = 12303,
		[Obsolete("Legacy - V8", false)]
		GroupAudioAlertLevelChange = 12304,
		[Obsolete("Legacy - V8", false)]
		GroupImageQualityChange = 12305,
		[Obsolete("Legacy - V8", false)]
		GroupLogOutWarningEnabled = 12306,
		[Obsolete("Legacy - V8", false)]
		GroupLogOutWarningDisabled = 12307,
		[Obsolete("Legacy - V8", false)]
		GroupUpdateDevicesToInheritOptions = 12308,
		[Obsolete("Legacy - V8", false)]
		GroupFileServerChange = 12309,
		[Obsolete("Legacy - V8", false)]
		GroupLanguageChange = 12310,
		[Obsolete("Legacy - V8", false)]
		GroupOptionsEnabled = 12311,
		[Obsolete("Legacy - V8", false)]
		GroupOptionsDisabled = 12312,
		[Obsolete("Legacy - V8", false)]
		GroupZoneChange = 12313,
		GroupHomeLocationAdded = 12314,
		GroupHomeLocationRemoved = 12315,

		/// <summary>
		/// Block at 7 × 2048 = 14336. Every member here is Obsolete; ParentGroupChange and
		/// ParentLocationAdded are compile errors and the rest warnings. Enum.GetValues still
		/// returns all eleven.
		/// </summary>
		[Obsolete("Legacy - V8", false)]
		ParentAddedChange = 14336,
		[Obsolete("Legacy - V8", false)]
		ParentNameChange = 14337,
		[Obsolete("Legacy - V8", false)]
		ParentChildChange = 14338,
		[Obsolete("Legacy - V8", false)]
		ParentBoxChange = 14339,
		[Obsolete("Redundant", true)]
		ParentGroupChange = 14340,
		[Obsolete("Legacy - V8", false)]
		ParentDeactivated = 14341,
		[Obsolete("Legacy - V8", false)]
		ParentReactivated = 14342,
		[Obsolete("Redundant", true)]
		ParentLocationAdded = 14343,
		[Obsolete("Legacy - V8", false)]
		ParentWorkOrderEnabled = 14344,
		[Obsolete("Legacy - V8", false)]
		ParentWorkOrderDisabled = 14345,
		[Obsolete("Legacy - V8", false)]
		ParentLocationZoneChanged = 14346,

		/// <summary>
		/// Block at 8 × 2048 = 16384, likewise entirely Obsolete across its nine members; only
		/// ChildParentChange is a compile error.
		/// </summary>
		[Obsolete("Legacy - V8", false)]
		ChildAddedChange = 16384,
		[Obsolete("Legacy - V8", false)]
		ChildNameChange = 16385,
		[Obsolete("Redundant", true)]
		ChildParentChange = 16386,
		[Obsolete("Legacy - V8", false)]
		ChildDeactivated = 16387,
		[Obsolete("Legacy - V8", false)]
		ChildReactivated = 16388,
		[Obsolete("Legacy - V8", false)]
		ChildLocationAdded = 16389,
		[Obsolete("Legacy - V8", false)]
		ChildWorkOrderEnabled = 16390,
		[Obsolete("Legacy - V8", false)]
		ChildWorkOrderDisabled = 16391,
		[Obsolete("Legacy - V8", false)]
		ChildLocationZoneChanged = 16392,

		/// <summary>
		/// Block at 9 × 2048 = 18432, ten consecutive members from 18432 to 18441.
		/// </summary>
		BatteryEjected = 18432,
		BatteryInserted = 18433,
		LowBatteryShutdown = 18434,
		LowBatteryEmergencyShutdown = 18435,
		BatteryAdded = 18436,
		BatteryDeleted = 18437,
		BatteryDataInvalid = 18438,
		BatteryChargeError = 18439,
		BatteryFailedError = 18440,
		BatteryPowerFaultError = 18441,

		/// <summary>
		/// Block at 10 × 2048 = 20480. Deleted takes the block's first value and Added the second,
		/// the reverse of ProfileAdded (22539) and ProfileDeleted (22540).
		/// </summary>
		LocalFileServerDeleted = 20480,
		LocalFileServerAdded = 20481,
		LocalFileServerPathChanged = 20482,
		LocalFileServerNotesChanged = 20483,

		/// <summary>
		/// Block at 11 × 2048 = 22528. The ten members from 22528 to 22537 all warn; from 22538 to
		/// 22546 none is marked.
		/// </summary>
		[Obsolete("Legacy - V8", false)]
		ProfileAdminAdded = 22528,
		[Obsolete("Legacy - V8", false)]
		ProfileDeviceAdded = 22529,
		[Obsolete("Legacy - V8", false)]
		ProfileAdminNameChanged = 22530,
		[Obsolete("Legacy - V8", false)]
		ProfileDeviceNameChanged = 22531,
		[Obsolete("Legacy - V8", false)]
		ProfileAdminPermissionAdded = 22532,
		[Obsolete("Legacy - V8", false)]
		ProfileAdminPermissionRemoved = 22533,
		[Obsolete("Legacy - V8", false)]
		ProfileDevicePermissionAdded = 22534,
		[Obsolete("Legacy - V8", false)]
		ProfileDevicePermissionRemoved = 22535,
		[Obsolete("Legacy - V8", false)]
		ProfileAdminRemoved = 22536,
		[Obsolete("Legacy - V8", false)]
		ProfileDeviceRemoved = 22537,
		ProfileNameChanged = 22538,
		ProfileAdded = 22539,
		ProfileDeleted = 22540,
		ProfilePermissionEnabled = 22541,
		ProfilePermissionDisabled = 22542,
		ProfileMigrated = 22543,
		ProfileGrantingEnabled = 22544,
		ProfileGrantingDisabled = 22545,
		ProfileProtectedBitCorrection = 22546,

		/// <summary>
		/// Block at 12 × 2048 = 24576, four members.
		/// </summary>
		NotificationEmailAdded = 24576,
		NotificationEmailRemoved = 24577,
		NotificationTextAdded = 24578,
		NotificationTextRemoved = 24579,

		/// <summary>
		/// Block at 13 × 2048 = 26624.
		/// </summary>
		StatusTypeNameCommonChanged = 26624,
		StatusTypeNameAbbreviationChanged = 26625,
		StatusTypeBackgroundColorChanged = 26626,
		StatusTypeToolboxToolEnabled = 26627,
		StatusTypeToolboxToolDisabled = 26628,
		StatusTypeLockerToolEnabled = 26629,
		StatusTypeLockerToolDisabled = 26630,
		/// <summary>
		/// 26631 and 26632 are skipped; StatusTypeLockerToolDisabled at 26630 is followed by 26633.
		/// </summary>
		StatusTypeToolCribToolEnabled = 26633,
		StatusTypeToolCribToolDisabled = 26634,
		/// <summary>
		/// The eight members whose Obsolete message points to StatusTypeBehaviorChanged (26653) are
		/// compile errors, so code can't name them; the integers 26635 to 26640, 26645 and 26646
		/// still convert to these names.
		/// </summary>
		[Obsolete("Replaced by StatusTypeBehaviorChanged", true)]
		StatusTypeIssuedWarningEnabled = 26635,
		[Obsolete("Replaced by StatusTypeBehaviorChanged", true)]
		StatusTypeIssuedWarningDisabled = 26636,
		[Obsolete("Replaced by StatusTypeBehaviorChanged", true)]
		StatusTypeGenerateAlertEnabled = 26637,
		[Obsolete("Replaced by StatusTypeBehaviorChanged", true)]
		StatusTypeGenerateAlertDisabled = 26638,
		[Obsolete("Replaced by StatusTypeBehaviorChanged", true)]
		[NotLocalized]
		StatusTypeHideIssuedToolStateEnabled = 26639,
		[Obsolete("Replaced by StatusTypeBehaviorChanged", true)]
		[NotLocalized]
		StatusTypeHideIssuedToolStateDisabled = 26640,
		StatusTypeReturnClearPromptEnabled = 26641,
		StatusTypeReturnClearPromptDisabled = 26642,
		StatusTypeBlockSetWhenPresentEnabled = 26643,
		StatusTypeBlockSetWhenPresentDisabled = 26644,
		[Obsolete("Replaced by StatusTypeBehaviorChanged", true)]
		StatusTypeReturnWarningEnabled = 26645,
		[Obsolete("Replaced by StatusTypeBehaviorChanged", true)]
		StatusTypeReturnWarningDisabled = 26646,
		StatusTypeToolBoxDeviceEnabled = 26647,
		StatusTypeToolBoxDeviceDisabled = 26648,
		StatusTypeLockerDeviceEnabled = 26649,
		StatusTypeLockerDeviceDisabled = 26650,
		StatusTypeToolCribDeviceEnabled = 26651,
		StatusTypeToolCribDeviceDisabled = 26652,
		/// <summary>
		/// StatusTypeBehaviorChanged is the single member named by the eight compile-error messages
		/// above.
		/// </summary>
		StatusTypeBehaviorChanged = 26653,
		StatusTypeAndonCustomBlinkEnabled = 26654,
		StatusTypeAndonCustomBlinkDisabled = 26655,
		StatusTypeAndonCustomSolidEnabled = 26656,
		StatusTypeAndonCustomSolidDisabled = 26657,
		StatusTypeHubToolEnabled = 26658,
		StatusTypeHubToolDisabled = 26659,
		StatusTypeHubDeviceEnabled = 26660,
		StatusTypeHubDeviceDisabled = 26661,
		StatusTypeSuppressAndonCustomEnabled = 26662,
		StatusTypeSuppressAndonCustomDisabled = 26663,
		StatusTypePortalDeviceEnabled = 26664,
		StatusTypePortalDeviceDisabled = 26665,
		StatusTypePortalToolEnabled = 26666,
		StatusTypePortalToolDisabled = 26667,
		StatusTypeHubToolDropOffEnabled = 26668,
		StatusTypeHubToolDropOffDisabled = 26669,
		StatusTypeIssuedLockOutLockerHubToolEnabled = 26670,
		StatusTypeIssuedLockOutLockerHubToolDisabled = 26671,
		StatusTypeKeylessEntryDeviceEnabled = 26672,
		StatusTypeKeylessEntryDeviceDisabled = 26673,

		/// <summary>
		/// Block at 14 × 2048 = 28672; all four members warn.
		/// </summary>
		[Obsolete("Legacy - V8", false)]
		ZoneAdded = 28672,
		[Obsolete("Legacy - V8", false)]
		ZoneDeleted = 28673,
		[Obsolete("Legacy - V8", false)]
		ZoneNameChanged = 28674,
		[Obsolete("Legacy - V8", false)]
		ZoneDescriptionChanged = 28675,

		/// <summary>
		/// Block at 15 × 2048 = 30720. Only ScheduledReportRecipientChanged is marked; the other
		/// seventeen, up to 30737, are not.
		/// </summary>
		CustomReportAdded = 30720,
		CustomReportDeleted = 30721,
		ScheduledReportAdded = 30722,
		ScheduledReportDeleted = 30723,
		ScheduledReportDescriptionChanged = 30724,
		ScheduledReportReportChanged = 30725,
		[Obsolete("Legacy - V8", false)]
		ScheduledReportRecipientChanged = 30726,
		ScheduledReportTimeChanged = 30727,
		ScheduledReportFilterChanged = 30728,
		ScheduledReportAttachmentTypeChanged = 30729,
		ScheduledReportLanguageChanged = 30730,
		ScheduledReportDestRemoved = 30731,
		ScheduledReportDestAdded = 30732,
		CustomReportNameChanged = 30733,
		CustomReportDescriptionChanged = 30734,
		CustomReportDataChanged = 30735,
		ScheduledReportLocationIdChanged = 30736,
		ScheduledReportDateTimeFormatChanged = 30737,

		/// <summary>
		/// Block at 17 × 2048 = 34816. No member falls between 32768 (16 × 2048) and 34815, so that
		/// whole block is empty.
		/// </summary>
		ConfigArchiveImageOpenSavedEnabled = 34816,
		ConfigArchiveImageOpenSavedDisabled = 34817,
		ConfigArchiveImageClosedSavedEnabled = 34818,
		ConfigArchiveImageClosedSavedDisabled = 34819,
		/// <summary>
		/// The dual-audit pair and the audit drawer and tool confirm pairs are compile errors; the
		/// other config members are unmarked.
		/// </summary>
		[Obsolete("Legacy - V8", true)]
		ConfigDualAuditForceEnabled = 34820,
		[Obsolete("Legacy - V8", true)]
		ConfigDualAuditForceDisabled = 34821,
		ConfigReturnOthersToolPromptEnabled = 34822,
		ConfigReturnOthersToolPromptDisabled = 34823,
		ConfigAutoLogoutTimeEnabled = 34824,
		ConfigAutoLogoutTimeDisabled = 34825,
		ConfigCompleteDrawerOpenForceEnabled = 34826,
		ConfigCompleteDrawerOpenForceDisabled = 34827,
		ConfigWorkOrderEntryEnabledEnabled = 34828,
		ConfigWorkOrderEntryEnabledDisabled = 34829,
		ConfigVerifyRequires2ndBadgeEnabled = 34830,
		ConfigVerifyRequires2ndBadgeDisabled = 34831,
		[Obsolete("Legacy - V8", true)]
		ConfigAuditDrawerConfirmEnabled = 34832,
		[Obsolete("Legacy - V8", true)]
		ConfigAuditDrawerConfirmDisabled = 34833,
		[Obsolete("Legacy - V8", true)]
		ConfigAuditToolConfirmEnabled = 34834,
		[Obsolete("Legacy - V8", true)]
		ConfigAuditToolConfirmDisabled = 34835,
		ConfigRequireEmployeeSignatureEnabled = 34836,
		ConfigRequireEmployeeSignatureDisabled = 34837,
		ConfigIssuedToolLockOutChange = 34838,
		ConfigZoomIdEnabledEnabled = 34839,
		ConfigZoomIdEnabledDisabled = 34840,

		/// <summary>
		/// Block at 18 × 2048 = 36864. LocationGenericReactivated (36865) is a compile error while
		/// LocationGenericDeactivated is not, so only one of that pair can be referenced.
		/// </summary>
		LocationGenericDeactivated = 36864,
		[Obsolete("Not used for new events", true)]
		LocationGenericReactivated = 36865,
		LocationGenericAdded = 36866,
		LocationDeviceDeactivated = 36867,
		LocationDeviceReactivated = 36868,
		LocationTemplateGenericWorkOrderEnabledEnabled = 36869,
		LocationTemplateGenericWorkOrderEnabledDisabled = 36870,
		LocationTemplateAdded = 36871,
		LocationTemplateDeleted = 36872,
		LocationTypeSet = 36873,
		LocationCustomIdChanged = 36874,
		LocationDeactivated = 36875,
		LocationReactivated = 36876,
		LocationNameChanged = 36877,
		LocationNotesChanged = 36878,
		LocationTemplateChanged = 36879,
		LocationAdded = 36880,
		LocationParentAdded = 36881,
		LocationParentRemoved = 36882,
		LocationContactAdded = 36883,
		LocationContactDeleted = 36884,
		LocationTemplateGenericAdded = 36885,
		LocationTemplateGenericDeleted = 36886,
		LocationConfigRemoved = 36887,
		LocationProfileChanged = 36888,
		LocationDeviceSoftwareVersionChanged = 36889,
		LocationFavoriteAdded = 36890,
		LocationFavoriteDeleted = 36891,

		/// <summary>
		/// Block at 19 × 2048 = 38912, with 21 members from 38912 to 38932.
		/// </summary>
		AuditTypeAdded = 38912,
		AuditTypeCustomTextChanged = 38913,
		AuditTypeNameChanged = 38914,
		AuditTypeToolTypeChanged = 38915,
		AuditTypeConfirmationTypeChanged = 38916,
		AuditTypeDualAuditChanged = 38917,
		AuditTypeDeleted = 38918,
		AuditTypeLocationAdded = 38919,
		AuditTypeLocationDeleted = 38920,
		AuditTypeStatusTypeAdded = 38921,
		AuditTypeStatusTypeDeleted = 38922,
		AuditTypeMaintenanceTypeAdded = 38923,
		AuditTypeMaintenanceTypeDeleted = 38924,
		AuditTypeAssumeConfirmChanged = 38925,
		AuditTypeLockerHubConfirmationTypeChanged = 38926,
		AuditTypeLockerHubConfirmationVerifyPromptEnabled = 38927,
		AuditTypeLockerHubConfirmationVerifyPromptDisabled = 38928,
		AuditTypeLockerHubTagConfirmWhenOpenedEnabled = 38929,
		AuditTypeLockerHubTagConfirmWhenOpenedDisabled = 38930,
		AuditTypeOnlyIfAccessedOptionEnabled = 38931,
		AuditTypeOnlyIfAccessedOptionDisabled = 38932,

		/// <summary>
		/// Block at 20 × 2048 = 40960.
		/// </summary>
		TrackingBagAddedByUser = 40960,
		TrackingBagDeletedByUser = 40961,
		TrackingTagManuallyConfirmed = 40962,
		TrackingBagPickupCancelled = 40963,
		TrackingBagNotInCompartment = 40964,
		TrackingBagTagNotAttached = 40965,

		/// <summary>
		/// Block at 21 × 2048 = 43008.
		/// </summary>
		PersonalToolAdded = 43008,
		PersonalToolOwnerChanged = 43009,
		/// <summary>
		/// 43010 and 43011 have no member; PersonalToolOwnerChanged at 43009 is followed by 43012.
		/// </summary>
		PersonalToolPartNumberChanged = 43012,
		PersonalToolDescriptionChanged = 43013,
		PersonalToolNotesChanged = 43014,
		PersonalToolDeleted = 43015,

		/// <summary>
		/// Block at 22 × 2048 = 45056, eight members.
		/// </summary>
		ToolInProcessDroppedOff = 45056,
		ToolInProcessPickedUp = 45057,
		ToolInProcessConfirmed = 45058,
		ToolInProcessCompleted = 45059,
		ToolInProcessDelivering = 45060,
		ToolInProcessWaitingToBeReceived = 45061,
		ToolInProcessReceived = 45062,
		ToolInProcessNotConfirmed = 45063,

		/// <summary>
		/// Block at 23 × 2048 = 47104.
		/// </summary>
		CustomizationAdded = 47104,
		CustomizationDeleted = 47105,
		CustomizationNameChanged = 47106,
		CustomizationDataChanged = 47107,

		/// <summary>
		/// Block at 24 × 2048 = 49152.
		/// </summary>
		UserDefinedColumnAdded = 49152,
		UserDefinedColumnDeleted = 49153,
		UserDefinedColumnNameChanged = 49154,

		/// <summary>
		/// Block at 25 × 2048 = 51200.
		/// </summary>
		AutomationAdded = 51200,
		AutomationDeleted = 51201,
		AutomationNameChanged = 51202,
		AutomationConditionalChanged = 51203,
		AutomationActionChanged = 51204,

		/// <summary>
		/// Block at 26 × 2048 = 53248.
		/// </summary>
		IssueRuleAdded = 53248,
		IssueRuleDeleted = 53249,
		IssueRuleNameChanged = 53250,
		IssueRuleRuleChanged = 53251,
		IssueRuleOverride = 53252,

		/// <summary>
		/// Block at 27 × 2048 = 55296. CategoryMasterToolDeleted at 55300 is the highest value in
		/// the enum; with no underlying type declared, the enum is int-based, so every value here
		/// fits with room to spare.
		/// </summary>
		CategoryAdded = 55296,
		CategoryDeleted = 55297,
		CategoryNameChanged = 55298,
		CategoryMasterToolAdded = 55299,
		CategoryMasterToolDeleted = 55300,
	}
}
