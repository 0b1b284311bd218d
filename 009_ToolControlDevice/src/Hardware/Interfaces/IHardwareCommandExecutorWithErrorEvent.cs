/*
 * A hardware command executer that also raises hardware errors as ConditionInfo events.
 */
using System;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.Interfaces
{
	public interface IHardwareCommandExecutorWithErrorEvent : IHardwareCommandExecuter
	{
		event Action<ConditionInfo> HardwareErrorEvent;
	}
}
