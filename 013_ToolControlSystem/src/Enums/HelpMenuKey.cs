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
	}
}
