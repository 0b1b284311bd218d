/*
 * Combines the base display manager operations with disposal and access to customization options.
 */
using System;
using GuiShared;
using ToolControlGUI.Shared;

namespace ToolControlGUI {
    public interface IDisplayManagerBaseOperationsFramework : IDisplayManagerBaseOperations, IDisposable {
        CustomizationManager CustomizationOptions { get; }
    }
}
