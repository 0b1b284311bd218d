/*
 * Image sizes a camera capture can be asked for.
 */
namespace ToolControlDevice.Hardware.CameraBoard
{
	public enum ImageResolutionSettings
	{
		FullResolution,
		HalfResolution
	}
}
