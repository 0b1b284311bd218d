/*
 * Raises door state changes, paired with an int and a bool.
 */
using System;

namespace ToolControlDevice.Hardware.LockerHub
{
	public interface IFxDoorStateChangeProvider
	{
		event Action<int,bool> DoorStateChangedEvent;
	}
}
