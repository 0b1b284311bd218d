/*
 * Steps a tip process can move through.
 */
namespace ToolControlDevice.Hardware.LockerHub
{
	public enum TipProcessTransitions
	{
		Started,
		Continue,
		Logout
	}
}
