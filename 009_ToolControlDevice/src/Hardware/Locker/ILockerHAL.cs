/*
 * Locker hardware layer. It adds a tag reader, separate initializers for the whole locker and for
 * the tag reader, both built from device parameters, and a shutdown that takes a power-removal
 * delay in seconds and an emergency flag and reports a ConditionCodes result through the callback.
 */
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
	public interface ILockerHAL : ILockerHalBatteryControlBoard
	{
		ITagReader TagReaderInterface { get; set; }
		IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters);
		IHardwareInitializer GetTagReaderInitializer (WcfDeviceParameters deviceParameters);
		void Shutdown(int removePowerSeconds, bool emergencyShutdown,System.Action<ConditionCodes> callback);
	}
}
