/*
 * Bit flags for pending device data; NoData (0) means no flag is set, and
 * FileTransfer|AutomationPending is 5.
 */
using System;

namespace ToolControlSystem.Enums
{
	[Flags]
	public enum DeviceDataToServicePendingValues
	{
		NoData = 0,
		FileTransfer = 1,
		NonFileTransfer = 2,
		AutomationPending = 4,
	}
}
