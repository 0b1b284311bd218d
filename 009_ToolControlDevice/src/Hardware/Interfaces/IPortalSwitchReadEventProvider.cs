/*
 * Raises each reported set of portal switch states.
 */
using System;

namespace ToolControlDevice.Hardware.Interfaces
{
	public interface IPortalSwitchReadEventProvider
	{
		event Action<PortalSwitchStates> SwitchStatesReportedEvent;
	}
}
