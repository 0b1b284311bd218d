/*
 * The ways a locker summary screen can end.
 */
namespace ToolControlDevice.Hardware.Locker
{
	public enum LockerSummaryScreenResponses
	{
		Accept,
		Rescan,
		Reopen,
		Timeout,
		AcceptChangesDuringAudit
	}
}
