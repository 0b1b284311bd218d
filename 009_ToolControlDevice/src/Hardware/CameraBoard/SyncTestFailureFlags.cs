/*
 * Failed links in a camera sync test, one bit per adjacent pair. For example,
 * Cam1ToCam2|Cam3ToCam4 is 0xA.
 */
using System;

namespace ToolControlDevice.Hardware.CameraBoard
{
	[Flags]
	public enum SyncTestFailureFlags
	{
		None = 0,
		CabooseToMaster = 0x1,
		Cam1ToCam2 = 0x2,
		Cam2ToCam3 = 0x4,
		Cam3ToCam4 = 0x8,
		Cam4ToCam5 = 0x10,
		Cam5ToCam6 = 0x20,
		Undefined = 0xFFFF
	}
}
