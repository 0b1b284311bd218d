/*
 * Camera board constants: its network target and the six-camera maximum.
 */
namespace ToolControlDevice.Hardware.CameraBoard
{
	public static class Constants
	{
		public const string CAMERA_IP_ADDRESS = "172.17.2.2";
		public const int TOOLBOX_MAX_NUM_CAMERAS = 6;
	}
}
