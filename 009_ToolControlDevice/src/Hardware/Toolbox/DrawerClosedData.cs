/*
 * Holds no state: the class has only an empty parameterless constructor, so creating it does
 * nothing.
 */
using System.Timers;
using Common;
using GuiShared.ViewModels;
using Microsoft.Win32;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Toolbox.Configuration;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class DrawerClosedData
    {
        public DrawerClosedData()
        {
        }
    }
}
