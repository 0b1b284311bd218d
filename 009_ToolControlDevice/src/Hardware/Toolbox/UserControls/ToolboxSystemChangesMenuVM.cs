/*
 * Builds the system changes menu from four entries: change foam file, change drawer heights,
 * change service connection and edit employee. The drawer heights button comes from a public
 * static factory so other menus can build the same entry. The last two entries come from shared
 * MainMenuVM factories.
 */
using ToolControlSystem.LocalizedText;
using GuiShared.ViewModels;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlSystem.Enums;
using GuiShared;
using MainMenuItem = GuiShared.ViewModels.MainMenuItem;
using ToolControlGUI.Shared;
using static GuiShared.Events;
using ToolControlGUI;
using ToolControlDevice.OverlayControls;
using ToolControlSystem;
using System.Windows.Markup;
using ToolControlDevice.Hardware.Toolbox.Configuration;
using ToolControlGUI.Shared.Devices;
using GuiShared.Device;
using Common;
using System.IO;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlDevice.Hardware.Toolbox.UserControls;
using Path = System.IO.Path;
using GuiShared.Device.Hardware.LockDiagnostics;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class ToolboxSystemChangesMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        /// <summary>
        /// Kept so the foam file launcher lambda can pass the hardware when it runs.
        /// </summary>
        private readonly ToolboxHardware mToolboxHardware;

        public ToolboxSystemChangesMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware) : base(info, GUIStrings.SystemChanges)
        {
            mToolboxHardware = toolboxHardware;

            // This entry is a MainMenuItem with the Calibration permission and no precondition
            // check; it opens the foam file drawer selector.
            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.Change + ": " + GUIStrings.FoamFile,
               Permissions.Calibration, info,
               () => new Hardware.Toolbox.UserControls.ChangeDrawerFoamMenuVM(mDeviceInfo, mToolboxHardware).Launch(),
               ConditionLocations.ChangeDrawerFoamFileSelectTitle));

            // Change Configuration button
            mMenuOptionsCollection.Add(GetCameraConfigDrawerHeightsButton(info, toolboxHardware));

            mMenuOptionsCollection.Add(MainMenuVM.GetChangeServiceConnectionMenuButton(info));
            mMenuOptionsCollection.Add(MainMenuVM.GetEditEmployeeMenuButton(info));
        }

        /// <summary>
        /// The launcher opens the configuration manager with the wrapper's callback cb, and its
        /// precondition is checked against the same toolbox hardware.
        /// </summary>
        public static IMenuButtonProvider GetCameraConfigDrawerHeightsButton(IDeviceInfo info, ToolboxHardware toolboxHardware)
        {
            return new MenuItemWrappedAccess(GUIStrings.Change + ": " + GUIStrings.DrawerHeights,
                info,
                Permissions.Calibration,
                ConditionLocations.ToolboxConfigMenuTitle,
                cb => new Configuration.ConfigurationManagerVM(info, toolboxHardware, cb).Launch(),
                () => Configuration.ConfigurationManagerVM.PreConditionCheck(toolboxHardware)
            );
        }
    }
}
