/*
 * Camera positions in the chain, from Master at 1 to Caboose at 6.
 */
namespace ToolControlDevice.Hardware.CameraBoard
{
	public enum CameraHardwareSlots
	{
		Unconfigured = 0,
		Master = 1,
		Camera2 = 2,
		Camera3 = 3,
		Camera4 = 4,
		Camera5 = 5,
		Caboose = 6
	}
}
