/*
 * Hardware abstraction for a toolbox that joins the battery control board, both lock board
 * interfaces and the camera set into one contract. Beyond those it reports hardware info, switches
 * the system mode, builds an initializer from device parameters and configuration, and shuts off
 * the cameras or the whole device. Most of its operations report their results through callbacks
 * rather than return values.
 */
using System;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.LockBoard;
using ToolControlDevice.Hardware.LockBoard_PI;
using ToolControlHardware.Communication;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox;

public interface IToolboxHAL : IToolboxHalBatteryControlBoard, IHalLockBoard, IHalLockBoard_PI, IToolboxHalCameraSet
{
	string HwInfo { get; }
	bool SupportsSetSystemMode { get; set; }
	void SendSetSystemMode(SystemModes newMode, Action<CommandResults> callback);
	void SetSystemModeManaged(IToolboxChangeStateTransitionHelper helper);

    IHardwareInitializerExpanded GetInitializer(WcfDeviceParameters deviceParameters, WcfConfig deviceConfig);
    void ShutoffCameras(Action<CommandResults> callback);
	void Shutdown(int removePowerSeconds, bool emergencyShutdown, Action<ConditionCodes> callback);
    void ResetBatteryStatusInterface(Action<ConditionInfo> resultCallback);
}
