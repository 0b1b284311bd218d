namespace ToolControlSystem.Enums
{
	public enum HelpMenuKey
	{
		/// <summary>
		/// Zero is the default, so an unset key reads as Undefined.
		/// </summary>
		Undefined = 0,
		DeviceLockDiagnostics,
		DeviceToolboxDrawerConfigurationSelector,
		DeviceToolboxDrawerHeightSelector,
		DeviceJoinService,
		None,
		DIAG_BATTERY_STATUS_MONITOR,
		QRCODE_BATTERY_STATUS,
		DEFAULT,
		NotApplicable,
		InstallRotaryTambourDivider,
		AddTool,
		RotaryTambourID,
		NoHelpMenuKeyAvailable,
		OverlayToolImporterImportTool,
		WorkLocation,
		Invalid,
		ColorIdTag,
		NoHelp,
		WrongKit,
		NullValue,
		ScanProcedure,
	}
}
