/*
 * Locker hub parts that can be chosen during configuration.
 */
namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
	public enum SelectableComponents
	{
		Door6,
		Door8,
		Door12,
		Door18,
		Door24,
		Other6,
		Other12,
		Other18,
		Other24,
		DropChute,
		DropChuteRetrieve,
		Frame
	}
}
