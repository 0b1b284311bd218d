/*
 * Keys that select help topics; only Undefined has an explicit value, so every other key is
 * numbered by its position.
 */
namespace ToolControlSystem.Enums
{
	public enum HelpMenuKey
	{
		/// <summary>
		/// Inserting a member mid-list shifts every later value; ScanProcedure is currently 14.
		/// </summary>
		Undefined = 0,
		DeviceLockDiagnostics,
		DeviceToolboxDrawerConfigurationSelector,
		DeviceToolboxDrawerHeightSelector,
		DeviceJoinService,
		DIAG_BATTERY_STATUS_MONITOR,
		QRCODE_BATTERY_STATUS,
		InstallRotaryTambourDivider,
		AddTool,
		RotaryTambourID,
		OverlayToolImporterImportTool,
		WorkLocation,
		ColorIdTag,
		WrongKit,
		ScanProcedure,
	}
}
