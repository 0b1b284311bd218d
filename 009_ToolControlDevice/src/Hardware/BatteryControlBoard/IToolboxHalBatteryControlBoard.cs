/*
 * Battery control board surface: one executer carries system power commands and one provider
 * reports battery status.
 */
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.BatteryControlBoard
{
	public interface IToolboxHalBatteryControlBoard
	{
		IHardwareCommandExecuter SystemPowerControllerInterface { get; set;}
		IBatteryStatusProvider BatteryStatusInterface { get; set;}
	}
}
