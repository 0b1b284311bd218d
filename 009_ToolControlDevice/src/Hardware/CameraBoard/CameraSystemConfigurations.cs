/*
 * Camera chain sizes a system can be set up as.
 */
namespace ToolControlDevice.Hardware.CameraBoard
{
	public enum CameraSystemConfigurations
	{
		UnconfiguredSystem = 0,
		FourCameraSystem = 1,
		SixCameraSystem = 2
	}
}
