using System.Timers;
using Common;
using GuiShared.Ipc.User;
using GuiShared.ViewModels;
using GuiShared.ViewModels.DialogChildren;
using Microsoft.Win32;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Toolbox.Configuration;
using ToolControlDevice.Ipc.User;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Has no members yet; the constructor leaves nothing set.
    /// </summary>
    public class DrawerClosedData
    {
        public DrawerClosedData()
        {
        }
    }
}
