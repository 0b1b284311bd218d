using System;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlGUI.AdminClient;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlGUI.ServiceInterface;

namespace ToolControlDevice.ToolCrib
{
    /// <summary>
    /// Performs System Changes tasks.  Overlays are common across devices.  Implented menu option
    /// handlers are sensitive to specific device capabilities (i.e. Scheduler on device vs. client)
    /// </summary>
    public class ToolCribSystemChangesMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        /// <summary>
        /// The constructor registers a single menu entry, the dashboard tab editor, and every path
        /// into it goes through ForceLoginBeforeLaunch, so the editor never opens without the admin
        /// login check running first.
        /// </summary>
        public ToolCribSystemChangesMenuVM(IDeviceInfo info)
            : base(info, ToolControlSystem.LocalizedText.GUIStrings.SystemChanges)
        {  
            // Change
            mMenuOptionsCollection.Add(
                new MainMenuItem(
                    ToolControlSystem.LocalizedText.GUIStrings.Change + ": " + ToolControlSystem.LocalizedEnums.EnumStrings.HotLinkTargetTypes_DashboardTab,
                    () => ForceLoginBeforeLaunch(LaunchDashboardEditor),
                    ConditionLocations.SYSTEM_CHANGES_ADMIN_DASHBOARD_EDIT,
                    info));
        }

        /// <summary>
        /// Launch admin dashboard edit screen
        /// </summary>
        private void LaunchDashboardEditor()
        {
            // A null Editing string is replaced with an empty title, so the overlay is never built
            // with a null caption.
            new StandardOverlayVM(
                mDeviceInfo,
                ToolControlSystem.LocalizedText.GUIStrings.Editing ?? "",
                new AdminDashboardCustomEditorVM(mDeviceInfo)).Launch();
        }

        /// <summary>
        /// Any calls in here require an admin login occur before executing the postLogInAction.  
        /// </summary>
        /// <param name="postLogInAction"></param>
        private void ForceLoginBeforeLaunch(Action postLogInAction)
        {
            // The null-conditional invoke means a null postLogInAction gives a login check that
            // launches nothing afterwards, with no exception thrown.
            ServiceHelper.AdminLoginCheck(
                Info,
                ConditionLocations.SYSTEM_CHANGES_MENU,
                () => postLogInAction?.Invoke(),
                true);
        }
    }
}
