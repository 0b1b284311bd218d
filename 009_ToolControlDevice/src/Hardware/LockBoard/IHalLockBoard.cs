/*
 * Lock board hardware surface: command executers for camera power and system mode, a lock status
 * provider, and drawer state change events.
 */
using GuiShared.Device.Hardware.DrawerState;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.LockStatus;

namespace ToolControlDevice.Hardware.LockBoard
{
	public interface IHalLockBoard
	{
		IHardwareCommandExecuter CameraPowerControllerInterface { get; set; }
		IHardwareCommandExecuter SetSystemModeInterface { get; set; }
		ILockStatusProvider LockStatusInterface { get; set; }
		IDrawerStateChangeEventProvider DrawerStateChangeProvider { get; set; }
	} 
}
