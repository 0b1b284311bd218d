/*
 * Tool crib state manager contract giving access to the screen manager currently in use.
 */
using ToolControlDevice.Tools;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Filters;
using GuiShared.Device;
using ToolControlDevice.ToolCrib;

namespace ToolControlDevice.StateManagers;

public interface IToolCribStateManager
{
    IToolCribScreenManager CurrentScreenManager { get; }
}
