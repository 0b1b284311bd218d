using System;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

namespace ToolControlDevice.OverlayControls.Menu
{
    /// <summary>
    /// Menu item for a screen open to a logged-in employee holding either the admin-mode
    /// permission or the operator permission. The start action gets a callback for the launched
    /// screen to call when it closes.
    /// </summary>
    public class MenuItemWrappedAdminOnlyAccess : MainMenuItem
    {
        public MenuItemWrappedAdminOnlyAccess(string name, IDeviceInfo info, Permissions adminPermission, Permissions operatorPermission,
            ConditionLocations location, Action<Action<object>> startAction)
            : base(name, info.CommandFactory.Create<IDeviceInfoBase, bool>(
                x =>
                {
                    Log.Write($"{name} started");
                    startAction(result => Log.Write($"{name} closed ({result})"));
                },
                info, x => x.IsEmployeeLoggedIn,
                x => x && (info.CurrentEmployeePermissionsAtDevice[(int)adminPermission] || info.CurrentEmployeePermissionsAtDevice[(int)operatorPermission]),
                location))
        {
        }
    }
}
