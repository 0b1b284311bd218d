/*
 * Codes naming each health reading a lock board reports, such as firmware version, voltage and
 * current monitors, accelerometer axes and temperature.
 */
namespace ToolControlDevice.Hardware.LockBoard
{
	public enum LockBoardHealthCodes
	{
		Reserved = 0x00, 
		FirmwareVersion = 0x01,
		EthernetMonitor = 0x11,
		CmosVoltageMonitor = 0x12,
		Camera5VMonitor = 0x13,
		Lock5VMonitor = 0x14,
		LockCurrentMonitor = 0x15,   
		AccelerometerX = 0x16,
		AccelerometerY = 0x17,
		Temperature = 0x18,
	}
}
