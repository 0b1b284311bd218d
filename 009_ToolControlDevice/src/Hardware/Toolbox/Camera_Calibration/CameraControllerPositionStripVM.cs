/*
 * Camera controller for position-strip calibration. It opens a chip window, starting at exposure
 * 80, that covers half the default column span plus 288 extra columns on a side chosen by camera
 * id, and creates a PositionStripFinder for each calibration image. After processing it keeps the
 * finder's FidSearcher, so an added button labelled with a dot can open a FidSearcherVM over it.
 */
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using System;
using System.Windows.Input;
using ToolControlDevice.Hardware.Commands;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraControllerPositionStripVM : CameraController
    {
        /// <summary>
        /// Column size example: a default ColumnSize of 1000 gives 4 * round(1000 / 8.0) = 500
        /// columns of half width, plus 288, for 788. Dividing by 8 and multiplying by 4 makes the
        /// half width a multiple of 4.
        /// </summary>
        public CameraControllerPositionStripVM(IHardwareCommandExecuter camera, double expectedFidSpacing, IDisplayManagerInfo info, Func<PositionStripFinder, string> dotLocationMarginCheck, int minimumExposure = 0, int? rowStart = null, int? rowSize = null)
            : base(camera, info, new CameraChipConfigData
            {
                ShutterWidth = STARTING_EXPOSURE,
                RowSize = rowSize,
                RowStartImageSpace = rowStart, 
                ColumnStart = GetColumnStart(camera.DeviceId),
                ColumnSize = WINDOW_COLUMN_EXPANSION + 4 * (int)Math.Round(mConfigDefaults.ColumnSize.Value/8.0)
            }, minimumExposure)
        {
            mExpectedFidSpacing = expectedFidSpacing;
            mDotLocationMarginCheck = dotLocationMarginCheck;
            LaunchFidSearchOvelayCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.PositionStripAlignment, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => LaunchFidSearchOvelayCommandCanExecute(),
                ExecuteDelegate = x => LaunchFidSearchOvelayCommandExecute()
            };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new NameId(-1, "⬤"), LaunchFidSearchOvelayCommand, null, true, GUIStrings.EngineeringData, GUIStrings.EngineeringData));
        }

        protected override IFinder GetFinder(CalibrationImage calImage)
        {
            return new PositionStripFinder(calImage, mExpectedFidSpacing, mDotLocationMarginCheck);
        }

        /// <summary>
        /// Camera 1 starts 288 columns left of the default start, so its window ends at the default
        /// start plus the half width. Any other id starts at the default start plus the half width,
        /// so its window runs 288 columns past the default right edge; with 1000 columns that is
        /// start+500 to start+1288.
        /// </summary>
        private static int GetColumnStart(int cameraId)
        {
            return cameraId == 1 ? mConfigDefaults.ColumnStart.Value - WINDOW_COLUMN_EXPANSION 
                                 : mConfigDefaults.ColumnStart.Value + 4 * (int)Math.Round(mConfigDefaults.ColumnSize.Value / 8.0);
        }

        public ICommand LaunchFidSearchOvelayCommand { get; }

        /// <summary>
        /// Does nothing until SpecificImageProcessing has stored a searcher.
        /// </summary>
        private void LaunchFidSearchOvelayCommandExecute()
        {
            if (mFidSearcher != null)
            {
                new FidSearcherVM(mFidSearcher, mInfo).Launch();
            }
        }
        private bool LaunchFidSearchOvelayCommandCanExecute()
        {
            return true;
        }

        const int STARTING_EXPOSURE = 80;
        const int WINDOW_COLUMN_EXPANSION = 288;

        Func<PositionStripFinder, string> mDotLocationMarginCheck;
        double mExpectedFidSpacing;
        FidSearcher mFidSearcher = null;

        protected override bool SpecificImageProcessing(IFinder finder, bool adjustmentsAllowed)
        {
            // Keeps the latest finder's searcher, or null when finder is null; a finder of another
            // type makes the cast throw InvalidCastException.
            mFidSearcher = ((PositionStripFinder)finder)?.FidSearcher;
            return false;
        }
    }
}
