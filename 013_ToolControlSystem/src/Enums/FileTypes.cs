namespace ToolControlSystem.Enums
{
	public enum FileTypes
	{
		/// <summary>
		/// Numbers are explicit and not contiguous; gaps such as 1, 5 to 11, 14, 56, 72 and 82 are
		/// unassigned, and any new kind needs a number no member uses.
		/// </summary>
		TrainedDrawerImage = 2,

		FoamFile = 3,
		/// <summary>
		/// File for log updating.
		/// </summary>
		Log = 4,
		/// <summary>
		/// File upload or download.
		/// </summary>
		EmployeeImage = 12,
		/// <summary>
		/// Full backup of employee database for debugging only, data cannot be reliably used for restoring.
		/// </summary>
		DatabaseBackup = 13,
		UpdateAdminClient = 15,
		/// <summary>
		/// Device updater file.
		/// </summary>
		UpdateDevice = 16,
		FilesFromDevice = 21,
		/// <summary>
		/// FoamFile, FoamFileNew and FoamFileAligned are distinct kinds with their own numbers, so
		/// a handler for one does not cover the others.
		/// </summary>
		FoamFileNew = 25,
		WindowsEventsLog = 26,
		/// <summary>
		/// TBox inventory images.
		/// </summary>
		InventoryImage = 27,
		LicenseFile = 33,
		EmployeeBiometrics = 34,
		/// <summary>
		/// Compressed face templates saved for each employee.
		/// </summary>
		FaceTemplate = 35,
		VerificationImage = 36,
		/// <summary>
		/// Custom sound files, administrator controlled using Audio Advisory Manager.
		/// </summary>
		SoundFileCustom = 37,
		/// <summary>
		/// Status Warning sound file.
		/// </summary>
		SoundFileStatusWarning = 38,
		/// <summary>
		/// Standard Verification sound file.
		/// </summary>
		SoundFileVerification = 39,
		/// <summary>
		/// Archived camera images from trigger events.
		/// </summary>
		ArchiveImage = 40,
		ScheduledReport = 41,
		UpdateToolCrib = 42,
		/// <summary>
		/// Service preferences.
		/// </summary>
		ServicePreferences = 43,
		/// <summary>
		/// Administrator client preferences.
		/// </summary>
		AdminClientPreferences = 44,
		/// <summary>
		/// Used for securing connectivity between Admin Client and Device Service.
		/// </summary>
		DeviceServiceAccessCode = 45,
		/// <summary>
		/// Backup file for Service, contains current settings in DB.
		/// </summary>
		DatabaseFile = 46,
		UploadedDeviceLog = 47,
		/// <summary>
		/// Device configuration file from factory.
		/// </summary>
		FirmwareConfig = 50,
		/// <summary>
		/// Camera firmware file.
		/// </summary>
		CameraFirmware = 51,
		/// <summary>
		/// Lock board firmware file.
		/// </summary>
		LockBoardFirmware = 52,
		/// <summary>
		/// Battery firmware file.
		/// </summary>
		BatteryFirmware = 53,
		/// <summary>
		/// For downloading last known trained image of drawer for diagnostic purposes.
		/// </summary>
		DrawerTrainingDiagnostics = 54,
		FoamFileAligned = 55,
		/// <summary>
		/// For manual upload of signature files to server.
		/// </summary>
		PocketSignature = 57,
		/// <summary>
		/// Diagnostic file for debugging server side image processing.
		/// </summary>
		DrawerData = 58,
		/// <summary>
		/// Device service configuration.
		/// </summary>
		DeviceParameters = 59,
		/// <summary>
		/// Service key file, for backing up data from Service when database is in use.
		/// </summary>
		ServiceKey = 60,
		/// <summary>
		/// Service key file for Service when database is in use.
		/// </summary>
		ServiceKeyV9_0_5_X = 63,
		/// <summary>
		/// Member order does not follow the numbers here: ServiceKeyV9_0_5_X is 63 while DeviceKey
		/// is 61, so switch on the value, not on position.
		/// </summary>
		DeviceKey = 61,
		EmployeeSignature = 62,
		LockerHubPreferences = 64,
		UpdateLockerHub = 65,
		CameraCalibrationData = 66,
		InstallerLog = 67,
		/// <summary>
		/// Files, such as drawer database, that are Zipped up and concatenated for large data transfers.
		/// </summary>
		ServiceJoinFiles = 68,
		/// <summary>
		/// Uploaded device databases, such as drawer.sqlite and evtlogdb.sqlite, for diagnostic purposes.
		/// </summary>
		UploadedDeviceDb = 69,
		UploadedWindowsEventLog = 70,
		UpdatePortal = 71,
		WebCamEmulatorImage = 73,
		/// <summary>
		/// Settings for the last EULA accepted by the user.
		/// </summary>
		EulaAcceptance = 74,
		/// <summary>
		/// Not used directly by TCS, employee's attachments on the file system internet site.
		/// </summary>
		Attachment = 75,
		DeviceConfigOverride = 76,
		DeviceConfigLog = 77,
		UploadedDeviceConfigLog = 78,
		DeviceRecoveryInfo = 79,
		UpdateAdminClientLocalUser = 80,
		BadgeScannerConfig = 81,
		CameraPreferences = 83,
		RfidTestData = 84,
		UpdateKeylessEntry = 85,
		LockBoardWindowsFirmware = 86,
		LockBoardLinuxFirmware = 87,
		/// <summary>
		/// The last number in use is 88, so a new kind should take 89 or a listed gap.
		/// </summary>
		UpdateLockBoardLinux  = 88,
		AppPersistentDataDontRemove = 89,
		AdminCacheAssets = 90,
		SQLiteFolder = 91,
		ServiceAccess = 95,
		ClosedDb = 96,
		Database_Local = 106,
		InstallerAdminApp = 108,
		InstallerAdminAppMsix = 109,
		InstallerDeviceApp = 110,
		InstallerToolCribApp = 111,
		InstallerKioskApp = 112,
		InstallerPortalApp = 113,
		InstallerKeylessEntryApp = 114,
		GuiConfigData = 115,
		DeviceConfig = 116,
		DeviceConfigLatest = 117,
		GuiConfig = 118,
		GuiFxConfig = 119,
		BuildConfig = 120,
		VersionConfig = 121,
		Custom_Custom_Custom_Custom_Custom_31 = 122,
		Custom_Custom_Custom_Custom_Custom_32 = 123,
		Custom_Custom_Custom_Custom_Custom_33 = 124,
		Custom_Custom_Custom_Custom_Custom_34 = 125,
		Custom_Custom_Custom_Custom_Custom_35 = 126,
		Custom_Custom_Custom_Custom_Custom_36 = 127,
		Custom_Custom_Custom_Custom_Custom_37 = 128,
		RS232_DPU_Connections = 129,
		Custom_Custom_Custom_Custom_Custom_Custom_ = 130,
		RS232_Fail_Failsafe_Msg = 131,
		Custom_Custom_Custom_Custom_Custom_Custom_SpecialGuiConfig = 132,
		Ranging_ASSY_Vrify_Reporting = 133,
		AcceptanceDataToICT = 134,
		Custom_Custom_Custom_Custom_Custom_Reporting = 135,
		ExtendedPositionContinuousBeforeDotContact = 136,
		ApplicationBootConfig = 137,
		DmcReadLabel = 138,
		SerialCommunicationLog = 139,
		BM520_S3 = 140,
		Custom_Custom_Custom_Custom_Custom_SendWindowsEventLog = 141,
		Custom_Custom_Custom_Custom_Custom_TestReport = 142,
		Diagnostics = 143,
		ErrorCodeLists = 144,
		RecipeParameters = 145,
		Custom_Custom_Custom_Custom_Custom_29 = 146,
		Custom_Custom_Custom_Custom_Custom_SendGuiDatabase = 147,
		Custom_Custom_Custom_Custom_Custom_SendDmcReadLabel = 148,
		Custom_Custom_Custom_Custom_Custom_30 = 149,
		Custom_Custom_Custom_Custom_Custom_39 = 150,
		Custom_Custom_Custom_Custom_Custom_40 = 151,
		Custom_Custom_Custom_Custom_Custom_41 = 152,
		Custom_Custom_Custom_Custom_Custom_42 = 153,
		Custom_Custom_Custom_Custom_Custom_43 = 154,
		Custom_Custom_Custom_Custom_Custom_46 = 155,
		Custom_Custom_Custom_Custom_Custom_47 = 156,
		Custom_Custom_Custom_Custom_Custom_48 = 157,
		Custom_Custom_Custom_Custom_Custom_SendDeviceDPU_MasterLog = 158,
		Custom_Custom_Custom_Custom_Custom_49 = 159,
		Custom_Custom_Custom_Custom_Custom_50 = 160,
		Custom_Custom_Custom_Custom_Custom_51 = 161,
		Custom_Custom_Custom_Custom_Custom_GuiDatabaseFile_SEND = 162,
		Custom_Custom_Custom_Custom_Custom_WindowsTraceFile_SEND = 163,
		Custom_Custom_Custom_Custom_Custom_52 = 164,
		Custom_Custom_Custom_Custom_Custom_53 = 165,
		Custom_Custom_Custom_Custom_Custom_54 = 166,
		MaskData = 167,
		Custom_Custom_Custom_Custom_Custom_SendGuiTraceLog = 168,
		Custom_Custom_Custom_Custom_Custom_ToolTraceLogFile_SEND = 169,
		Custom_Custom_Custom_Custom_Custom_SelectCriteria = 170,
		Custom_Custom_Custom_Custom_Custom_55 = 171,
		Custom_Custom_Custom_Custom_Custom_56 = 172,
		Custom_Custom_Custom_Custom_Custom_57 = 173,
		Custom_Custom_Custom_Custom_Custom_58 = 174,
		RhAxisSettingForDot = 175,
		PinOperations = 176,
		UpgradeMsiLog = 178,
		IncrementalBatteryControlBoardAppFirmware = 179,
		CameraGoldenImage = 180,
		XML_FirmwareVersions = 182,
		LockerHubConfig = 186,
		RfidTestSingleReader = 187,
		ClosedDrawerImage = 190,
		HardwareCameraCal = 191,
		PocketTrainingPicture = 192,
		AppLogs = 193,
		FoamNorui = 196,
		PushMessageFile = 198,
		MessageFile = 199,
		ConfigScreenFile = 200,
		ConfigCardFile = 201,
		ConfigTaskFile = 202,
		ConfigButtonFile = 203,
		CardReaderConfigFile = 204,
		KioskPkDisplayPersistentUpdateFile = 205,
		WebCamData = 209,
		PortalImage = 211,
		MasterToolImage = 212,
		Verification = 213,
		TrayFoamCalibration = 214,
		Debug = 215,
		XVR = 216,
		Binary = 217,
		SignaturePad = 218,
		ToolImages = 220,
		Diag = 221,
		DbAttachment = 222,
		WebPage = 223,
	}
}
