/*
 * Main locker hub hardware: its hardware layer and setup data.
 */
using ToolControlDevice.Hardware.LockerHub.Configuration;

namespace ToolControlDevice.Hardware.LockerHub
{
	public interface ILockerHubMainHw
	{
		ILockerHubHAL HardwareLayer { get; }
		FxSetupDisplay FxSetup { get; set; }
	}
}
