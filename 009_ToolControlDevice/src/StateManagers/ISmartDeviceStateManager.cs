/*
 * Members a smart device screen binds to: connection state, logout command and message, tool list,
 * menu command, battery monitor, and two disposable hardware monitors, one of them small.
 */
using System;
using System.Windows.Input;
using GuiShared.Device;
using GuiShared.Device.Hardware.BatteryStatus;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Tools;

namespace ToolControlDevice.StateManagers;

internal interface ISmartDeviceStateManager
{
	bool IsConnectedToService { get; }
	ICommand LogOutCommand { get; }
	string LogOutMessage { get; }
	ToolListDeviceVM ToolListManager { get; }
	ICommand MenuCommand { get; }
	BatteryStatusMonitor BatteryMonitor { get; }
	IDisposable HardwareMonitorSmall { get; }
	IDisposable HardwareMonitor { get; }
}
