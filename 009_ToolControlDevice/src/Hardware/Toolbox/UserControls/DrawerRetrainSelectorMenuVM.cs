using Common;
using System;
using System.IO;
using ToolControlDevice.Hardware.Toolbox.DrawerTraining;
using ToolControlDevice.OverlayControls;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// Drawer training selection menu that launches a drawer retraining request
    /// </summary>
    public class DrawerRetrainSelectorMenuVM : AbstractDrawerSelectorMenuVM
    {
        /// <summary>
        /// The values combine as bits, and 0x01 is unused, so Absent plus TrainingImage is 0x0A.
        /// </summary>
        [Flags]
        public enum DrawerRetrainModes
        {
            None = 0,
            Absent = 0x02,
            Present = 0x04,
            TrainingImage = 0x08,
            Cameras = 0x10
        }

        /// <summary>
        /// Constructor for the drawer selection menu that launches a drawer retraining request
        /// </summary>
        /// <param name="info">UI reference</param>
        /// <param name="toolboxHardware">Hardware reference to issue commands to</param>
        public DrawerRetrainSelectorMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware)
            : base(info, toolboxHardware, GUIStrings.RetrainDrawer, GUIStrings.NoneAvailable, ConditionLocations.DRSMVM_RetrainDrawerSelected)
        {
        }
        
        /// <summary>
        /// Callback for the mode selection overlay
        /// </summary>
        /// <param name="selectedMode">Mode selected, or None to cancel</param>
        /// <param name="drawerNumber">drawer to which the mode applies</param>
        private void OnModeSelectedCallback(DrawerRetrainModes selectedMode, int drawerNumber)
        {
            // None comes from a cancelled options screen, and nothing is launched for it.
            if (selectedMode == DrawerRetrainModes.None)
            {
                Log.Write("No selected mode, cancelling");
                return;
            }
            Log.Write($"Launching training mode, drawer {drawerNumber} mode {selectedMode}");

            //Either do a full hardware re-training or launch a partial field one
            if (selectedMode.HasFlag(DrawerRetrainModes.Cameras))
            {
                // Cameras selects the full hardware retraining path, and any other flags are
                // ignored there.
                new DrawerFoamTrainingOverlayVM(drawerNumber, false, mToolboxHardware.HardwareLayer, mDeviceInfo).Launch();
            }
            else
            {
                // Absent drives the absent training, Present trains three present samples per pocket
                // (none otherwise), and TrainingImage controls image capture.
                new DrawerFoamTrainingOverlayVM(new SignatureTrainerBGW.PocketSignatureTrainingRequest(drawerNumber, selectedMode.HasFlag(DrawerRetrainModes.Absent),
                    selectedMode.HasFlag(DrawerRetrainModes.Present) ? 3 : 0, selectedMode.HasFlag(DrawerRetrainModes.TrainingImage),
                    true, false, null), mToolboxHardware.HardwareLayer, mDeviceInfo).Launch();
            }
            
            //End this screen stack
            FinishCommand.Execute(null);
        }

        /// <summary>
        /// Callback to launch options screen for the selected drawer
        /// </summary>
        /// <param name="drawerNumber">drawer to train</param>
        protected override void ButtonLaunchMethod(int drawerNumber)
        {
            new DrawerRetrainOptionsSelectVM(drawerNumber, mDeviceInfo, OnModeSelectedCallback).Launch();
        }

        /// <summary>
        /// Filter to only allow drawer selections that can be trained (have a camera and training image)
        /// </summary>
        /// <param name="drawerNumber">Drawer Number to check for a camera board image for as a proxy for camera calibration data</param>
        /// <returns>true to show the drawer option, false to hide</returns>
        protected override bool DrawerSelectFilter(int drawerNumber)
        {
            // The drawer counts as trainable only when its pocket training picture file exists for
            // this device's serial number.
            var locator = new FileTypesLocator(new WcfFileTransferRequest
                                                        {
                                                            //Doesn't matter which type we pick since there is no substitution, using picture since we can fall back to something else
                                                            Type = FileTypes.TrainedDrawerImage,
                                                            TypeIndex = drawerNumber,
                                                            SerialNumber = mDeviceInfo.Device.SerialNumber
                                                        }, null);
            // A drawer without the file gets no button, so if every drawer is filtered out the
            // menu shows the none available entry.
            return File.Exists(locator.FullPath);
        }
    }
}
