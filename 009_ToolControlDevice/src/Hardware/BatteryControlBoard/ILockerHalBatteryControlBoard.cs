/*
 * Adds a door status source to the toolbox battery board's power and battery interfaces.
 */
using GuiShared.Device.Hardware.DoorStatus;

namespace ToolControlDevice.Hardware.BatteryControlBoard
{
	public interface ILockerHalBatteryControlBoard : IToolboxHalBatteryControlBoard
	{
		IDoorStatusProvider DoorStatusInterface { get; set;}
	}
}
