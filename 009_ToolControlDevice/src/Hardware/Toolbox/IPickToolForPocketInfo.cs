/*
 * Describes a tool offered for a pocket as a screen object with an id, carrying its issued text,
 * unique data and display data.
 */
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.LockBoard_PI;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlHardware.Communication;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.LockBoard;
using ToolControlDevice.Hardware.Toolbox.DrawerTraining;
using ToolControlDevice.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.Toolbox;

public interface IPickToolForPocketInfo : IScreenObject, I_IdObject
{
    string IssuedString { get; }
    string UniqueData { get; }
    /// <summary>
    /// Display form of the tool itself, kept apart from the issued and unique text shown with it.
    /// </summary>
    ToolDisplay ToolData { get; }
}
