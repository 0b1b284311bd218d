/*
 * Portal state manager contract that adds service connection state, device status, a menu command
 * and a widget manager to IStateManager.
 */
using System.Windows.Input;
using GuiShared.Device.Hardware;
using ToolControlGUI.Dashboard;

namespace ToolControlDevice.StateManagers;

internal interface IPortalStateManager : IStateManager
{
	bool IsConnectedToService { get; }
	DeviceStatusVM DeviceStatus { get; }
	ICommand MenuCommand { get; }

	WidgetManagerVM WidgetManager { get; }
}
