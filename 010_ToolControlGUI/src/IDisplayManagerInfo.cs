/*
 * Context passed to admin display managers, adding customization options to the base and streaming
 * info.
 */
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI {
    public interface IDisplayManagerInfo : IDisplayManagerBase, IStreamingInfo {
        CustomizationManager CustomizationOptions { get; }
    }
}
