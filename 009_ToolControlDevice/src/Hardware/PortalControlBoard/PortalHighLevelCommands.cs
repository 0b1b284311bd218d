/*
 * High-level commands the portal control board accepts.
 */
namespace ToolControlDevice.Hardware.PortalControlBoard
{
	public enum PortalHighLevelCommands
	{
		OpenDoorLock,
		SetLcdText,
		GetSwitchStates
	}
}
