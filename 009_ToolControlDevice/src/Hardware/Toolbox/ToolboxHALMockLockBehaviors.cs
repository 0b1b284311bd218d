/*
 * Behaviors a mock toolbox HAL can be set to: normal, forced locked, forced unlocked, or a camera
 * fault.
 */
using System.Drawing.Imaging;
using System.Windows;
using System.Xml.Serialization;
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

public enum ToolboxHALMockLockBehaviors
{
	Normal,
	ForceLocked,
	ForceUnlocked,
	CameraFault
}
