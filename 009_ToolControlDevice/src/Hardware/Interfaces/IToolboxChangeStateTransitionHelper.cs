/*
 * Moves a toolbox's hardware layer to a new state through ChangeState, and inherits its retry
 * behavior from IDeviceStateChangeRetry.
 */
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.PortalControlBoard;
using ToolControlDevice.Hardware.Toolbox;

namespace ToolControlDevice.Hardware.Interfaces
{	
	public interface IToolboxChangeStateTransitionHelper : IDeviceStateChangeRetry
	{
		void ChangeState(IToolboxHAL hal);
	}
}
