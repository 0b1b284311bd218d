using ToolControlDevice.OverlayControls.Menu;
using ToolControlGUI;
using ToolControlSystem.Enums;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Portal.UserControls
{
    public class PortalSystemChangesMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        /// <summary>
        /// The service connection and employee edit entries, plus the security camera settings.
        /// </summary>
        public PortalSystemChangesMenuVM(IDeviceInfo info, PortalHardware portalHardware) : base(info, GUIStrings.SystemChanges, null)
        {
            mMenuOptionsCollection.Add(MainMenuVM.GetChangeServiceConnectionMenuButton(info));
            mMenuOptionsCollection.Add(MainMenuVM.GetEditEmployeeMenuButton(info));
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.SecurityCamerasFeatureState, info, Permissions.Diagnostics,
                ConditionLocations.PortalSystemChangesMenu_SecurityCameraSettings, (cb) => new SecurityCameraEnableVM(info, cb).Launch()));
        }
    }
}
