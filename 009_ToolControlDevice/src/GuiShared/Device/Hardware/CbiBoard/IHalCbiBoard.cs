/*
 * Gives a board's door-control commands through a swappable hardware command executer.
 */
using GuiShared.Device.Hardware.Interfaces;

namespace GuiShared.Device.Hardware.CbiBoard
{
	public interface IHalCbiBoard
	{
		IHardwareCommandExecuter DoorControlInterface { get; set; }
	} 
}
