/*
 * Device status bits that combine, so ToolIssued|UserLoggedIn gives 9.
 */
using System;

namespace ToolControlDevice
{
	[Flags]
	public enum Condition
	{
		AllGood = 0,
		ToolIssued = 1,
		ToolAlert = 2,
		DeviceAlert = 4,
		UserLoggedIn = 8,
	}
}
