/*
 * Builds the toolbox calibration menu from six access-wrapped entries: full calibration, single
 * drawer, white balance, camera chip configuration, all camera views and color tag settings. Each
 * entry pairs a label, the Calibration permission and a condition location with a launcher that
 * receives a callback cb, plus a precondition check run against the toolbox hardware. The full
 * calibration, white balance and all-camera-views launchers only construct their objects. The
 * other three call Launch on what they build. The single-drawer launcher hands cb to
 * SingleDrawerRecalSelectorMenuVM, which invokes it whenever that menu finishes or is cancelled.
 */
using Common;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System.Windows;
using ToolControlDevice.Hardware.Toolbox.UserControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System.Windows.Controls;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using System.IO;
using Path = System.IO.Path;
using GuiShared.Device.Hardware.DrawerState;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class ToolboxCalibrationMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        /// <summary>
        /// Entries are added to mMenuOptionsCollection in the order written, so the order of these
        /// calls is the order of the collection; each precondition lambda is passed in unevaluated,
        /// not run here.
        /// </summary>
        public ToolboxCalibrationMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware) : base(info, GUIStrings.ToolboxCalibration)
        {
            //Full Calibration
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ToolboxCalibration + ": " + GUIStrings.Full, info,
                Permissions.Calibration, ConditionLocations.FullCalibrationTitle,
                cb => new Camera_Calibration.FullCalibration(info, toolboxHardware, cb),
                () => Camera_Calibration.FullCalibration.PreConditionCheck(toolboxHardware)));

            // Single Drawer Calibration
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ToolboxCalibration + ": " + GUIStrings.SingleDrawer, info,
                Permissions.Calibration, ConditionLocations.SingleDrawerCalibrationSelectTitle,
                 cb => new SingleDrawerRecalSelectorMenuVM(
                    mDeviceInfo,
                    toolboxHardware,
                    cb)
                .Launch(),
                () => Camera_Calibration.SingleDrawerCalibration.PreConditionCheck(toolboxHardware)));

            // White Balance Only Calibration
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ToolboxCalibration + ": " + GUIStrings.WhiteBalance, info,
                Permissions.Calibration, ConditionLocations.WhiteBalanceCalibrationBackTitle,
                cb => new Camera_Calibration.WhiteBalanceOnlyCalibration(mDeviceInfo, toolboxHardware, cb),
                () => Camera_Calibration.WhiteBalanceOnlyCalibration.PreConditionCheck(toolboxHardware)));


            // Camera Chip Config
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ToolboxCalibration + ": " + GUIStrings.CameraChipConfiguration, info,
                Permissions.Calibration, ConditionLocations.CameraChipConfigMenuTitle,
                cb => new Camera_Calibration.CameraChipConfig.CameraChipConfigEditVM(mDeviceInfo, toolboxHardware, cb).Launch(),
                () => Camera_Calibration.CameraChipConfig.CameraChipConfigEditVM.PreConditionCheck(toolboxHardware)));

            // Display All Camera Views
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ToolboxCalibration + ": " + GUIStrings.AllCameras, info,
                Permissions.Calibration, ConditionLocations.AllCameraViewsTitle,
                cb => new Camera_Calibration.AllCameraViewsManager(mDeviceInfo, toolboxHardware, cb),
                () => Camera_Calibration.AllCameraViewsManager.PreConditionCheck(toolboxHardware)));

            // The color tag entry is labelled under the color ID tag heading rather than toolbox
            // calibration, but it still requires the Calibration permission and checks its own
            // precondition against the hardware.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ColorIdTag + ": " + GUIStrings.Settings, info,
                Permissions.Calibration, ConditionLocations.ColorTagBinEditorMenuTitle,
                cb => new Camera_Calibration.ColorTagConfig.ColorTagBinEditorVM(mDeviceInfo, toolboxHardware, cb).Launch(),
                () => Camera_Calibration.ColorTagConfig.ColorTagBinEditorVM.PreConditionCheck(toolboxHardware)));

        }

    }
}
