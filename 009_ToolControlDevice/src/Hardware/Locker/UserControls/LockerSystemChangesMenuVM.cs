/*
 * Builds the locker "system changes" menu from two shared buttons taken from MainMenuVM: change
 * service connection and edit employee.
 */
using ToolControlDevice.OverlayControls.Menu;
using ToolControlGUI;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    public class LockerSystemChangesMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public LockerSystemChangesMenuVM(IDeviceInfo info, ILockerHAL lockerHwAbstractionLayer) : base(info, GUIStrings.SystemChanges, null)
        {
            mMenuOptionsCollection.Add(MainMenuVM.GetChangeServiceConnectionMenuButton(info));
            mMenuOptionsCollection.Add(MainMenuVM.GetEditEmployeeMenuButton(info));
        }

    }
}
