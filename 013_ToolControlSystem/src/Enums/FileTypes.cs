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
	}
}
