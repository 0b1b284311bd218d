/*
 * Drawer layout choices for a toolbox, shown with localized names through the enum type converter.
 */
using System.ComponentModel;

namespace ToolControlDevice.Hardware.Toolbox.Configuration;

[TypeConverter(typeof(ToolControlSystem.Enums.LocalizedEnumConverter))]
public enum DrawerConfigurationOptions
{
    Standard8Drawer,
    Standard7Drawer,
    Custom
}
