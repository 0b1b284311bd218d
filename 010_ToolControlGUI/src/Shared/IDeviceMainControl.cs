/*
 * Exposes the language in which a device's main control displays.
 */
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public interface IDeviceMainControl
    {
        Languages DisplayLanguage { get; }
    }
}
