/*
 * Which tools the locker summary screen lists.
 */
namespace ToolControlDevice.Hardware.Locker
{
	public enum LockerSummaryScreenFilterSelect
	{
		CurrentSessionIssued,
		CurrentSessionReturned,
		RemainingIssuedTools
	}
}
