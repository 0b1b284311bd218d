/*
 * Lets the user replace a drawer's foam file by choosing a drawer, reviewing the parsed file, and
 * confirming before foam training starts. Both the drawer filter and the launch path build the
 * same locator from the device serial number and the drawer number, so the file checked for
 * existence is the one that gets parsed. A launch reads and parses the file on a background task,
 * then shows one image and header entry in a confirmation view. The confirm callback carries the
 * drawer number through to the training overlay.
 */
using Common;
using GuiShared;
using GuiShared.Device.Hardware.DrawerState;
using ToolControlSystem.LocalizedText;
using static GuiShared.Events;
using GuiShared.ViewModels;
using Path = System.IO.Path;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class ChangeDrawerFoamMenuVM : AbstractDrawerSelectorMenuVM
    {
        public ChangeDrawerFoamMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware) : 
            base(info, toolboxHardware, GUIStrings.New + ": " + GUIStrings.FoamFile, GUIStrings.NoneAvailable, 
                ConditionLocations.ChangeDrawerFoamFileBackTitle, true, true, true)
        {
        }

        protected override void ButtonLaunchMethod(int drawerNumber)
        {
            // The file read and parse run inside a background task with a display handler titled
            // for reading foam file contents, not directly on the caller.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ReadFoamFileContentsPromptTitle, mDeviceInfo, () =>
            {
                DisplayFoamFileContentsForUserConfirm(drawerNumber);
            });
        }

        private void DisplayFoamFileContentsForUserConfirm(int drawerNumber)
        {
            // The locator is keyed by file type FoamFile, the drawer number as TypeIndex, and the
            // device serial number; it must match DrawerSelectFilter's locator or the existence
            // check and the parse would target different paths.
            FileTypesLocator fileLocator =
                new FileTypesLocator(new WcfFileTransferRequest
                {
                    Type = FileTypes.FoamFile,
                    TypeIndex = drawerNumber,
                    SerialNumber = mDeviceInfo.Device.SerialNumber
                });

            var parsedFoamFile = FoamFileParser.ParseFoamFile(fileLocator.FullPath);
            // The confirm view takes a list, and here it gets exactly one tuple for the selected
            // drawer; the lambda captures drawerNumber so the response handler knows which drawer
            // to train.
            ToolControlGUI.Shared.Devices.FoamFileConfirmVM confirmVM = new FoamFileConfirmVM(mDeviceInfo.DeviceLocation, new List<(int DrawerNumber, ImageSource Image, FoamFileInfo Info)>()
            {
                (drawerNumber, parsedFoamFile.GetImageSource(), parsedFoamFile.HeaderInfo)
            }, mDeviceInfo, (bool result) => OnUserConfirmResponse(result, drawerNumber));
            confirmVM.Launch();
        }

        private void OnUserConfirmResponse(bool confirmed, int drawerNumber)
        {
            Log.Write($@"User confirm response: {confirmed}");
            // A decline is only logged: no overlay is launched and FinishCommand is not executed.
            if (confirmed)
            {
                new DrawerFoamTrainingOverlayVM(drawerNumber, true, mToolboxHardware.HardwareLayer, mDeviceInfo).Launch();
                // The training overlay is launched first, and only then is this menu's finish
                // command executed.
                FinishCommand.Execute(null);
            }
        }

        protected override bool DrawerSelectFilter(int drawerNumber)
        {
            FileTypesLocator fileLocator =
                new FileTypesLocator(new WcfFileTransferRequest
                {
                    Type = FileTypes.FoamFile,
                    TypeIndex = drawerNumber,
                    SerialNumber = mDeviceInfo.Device.SerialNumber
                });

            // The result is a plain file-existence test on the located path, so a drawer with no
            // foam file on disk reports false.
            return File.Exists(fileLocator.FullPath);
        }
    }
}
