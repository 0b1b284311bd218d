/*
 * Locker hub hardware layer. It exposes door state events, door control, drop chute doors and
 * scanner, and the CBI version string. GetInitializer builds the startup sequence from the device
 * info and the main hardware. GetDoorControlRecoveryInitializer builds a recovery sequence from
 * the setup data and can bypass the open-door check. Shutdown reports its result as ConditionCodes
 * through a callback.
 */
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.DropChute;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub
{
	public interface ILockerHubHAL
	{
		IHardwareInitializer GetInitializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw);
		IHardwareInitializer GetDoorControlRecoveryInitializer(FxSetupDisplay setupInfo, bool bypassOpenDoorCheck);
		IFxDoorStateChangeProvider DoorStateChangeInterface { get; set; }
		IHardwareCommandExecuter DoorControlInterface { get; set; }
		IDropChuteDoors DropChuteDoorInterface { get; set; }
		IDropChuteScanner DropChuteScannerInterface { get; set; } 
		void Shutdown(System.Action<ConditionCodes> callback);
		string CbiVersion { get; set; }
	}
}
