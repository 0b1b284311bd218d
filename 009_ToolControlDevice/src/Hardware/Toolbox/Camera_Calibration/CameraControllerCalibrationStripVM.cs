/*
 * Camera controller for calibration strip images. It widens the default capture window, hands each
 * image to a CalibrationStripFinder and can run a fixed number of white balance rounds. Each
 * processed image with a valid finder recomputes the strip white balance. When adjustments are
 * allowed, the new gains are written into the altered chip config and one round is counted down.
 * IsValid stays false until no rounds remain. An extra button opens the latest image's fid
 * searcher as an engineering overlay.
 */
using System;
using System.Text;
using System.Windows.Input;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraControllerCalibrationStripVM : CameraController
    {
        private const int WINDOW_COLUMN_EXPANSION = 432;
        private const int WHITE_BALANCE_ITERATIONS = 5;

        private readonly bool mContainsStripStart;
        private readonly bool mContainsStripEnd;
        private readonly double mExpectedFidSpacing;
        private FidSearcher mFidSearcher;

        private CalibrationStripWhiteBalance mWhiteBalance;
        protected int mWhiteBalanceIterations;
        /// <summary>
        /// Valid only when the base result holds and all white balance rounds are used up.
        /// </summary>
        public override bool IsValid => mWhiteBalanceIterations == 0 && base.IsValid;

        /// <summary>
        /// Without a column start and size the window is the default one widened by
        /// WINDOW_COLUMN_EXPANSION columns, half on each side. A last exposure of 0 keeps the
        /// default shutter width. With white balance the gains are adjusted for
        /// WHITE_BALANCE_ITERATIONS images before the result counts as valid.
        /// </summary>
        public CameraControllerCalibrationStripVM(GuiShared.Device.Hardware.Interfaces.IHardwareCommandExecuter camera, double expectedFidSpacing,
            ToolControlGUI.IDisplayManagerInfo info, bool containsStripStart, bool containsStripEnd, bool doWhiteBalance, int lastExposure,
            int? rowStart, int? rowSize, int? columnStart, int? columnSize)
            : base(camera, info, new CameraBoard.CameraCalibrationData.CameraChipConfigData
            {
                ShutterWidth = lastExposure > 0 ? lastExposure : mConfigDefaults.ShutterWidth,
                RowStartImageSpace = rowStart,
                RowSize = rowSize,
                ColumnStart = columnStart ?? mConfigDefaults.ColumnStart - WINDOW_COLUMN_EXPANSION / 2,
                ColumnSize = columnSize ?? mConfigDefaults.ColumnSize + WINDOW_COLUMN_EXPANSION
            })
        {
            mExpectedFidSpacing = expectedFidSpacing;
            mContainsStripStart = containsStripStart;
            mContainsStripEnd = containsStripEnd;
            // Without white balance the counter starts at 0, so validity depends only on the base
            // class.
            mWhiteBalanceIterations = doWhiteBalance ? WHITE_BALANCE_ITERATIONS : 0;
            // The command can always run. Before any image has been processed it does nothing,
            // because mFidSearcher is still null.
            LaunchFidSearchOvelayCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory,
                ToolControlSystem.Enums.ConditionLocations.CameraControllerCalibrationStrip_LaunchFidSearcherOverlay, GuiShared.HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => LaunchFidSearchOvelayCommandCanExecute(),
                ExecuteDelegate = x => LaunchFidSearchOvelayCommandExecute()
            };
            mButtonChoices.Add(new GuiShared.ViewModels.ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(-1, "⬤"), LaunchFidSearchOvelayCommand,
                null, true, ToolControlSystem.LocalizedText.GUIStrings.EngineeringData, ToolControlSystem.LocalizedText.GUIStrings.EngineeringData));
        }

        protected override IFinder GetFinder(CalibrationImage calImage)
        {
            return new CalibrationStripFinder(calImage, mExpectedFidSpacing, mContainsStripStart, mContainsStripEnd);
        }

        public ICommand LaunchFidSearchOvelayCommand { get; }
        private void LaunchFidSearchOvelayCommandExecute()
        {
            if (mFidSearcher != null)
            {
                new FidSearcherVM(mFidSearcher, mInfo, null).Launch();
            }
        }
        private bool LaunchFidSearchOvelayCommandCanExecute() { return true; }

        protected override bool SpecificImageProcessing(IFinder finder, bool adjustmentsAllowed)
        {
            // Kept for the overlay even when the image fails validation. A null finder leaves the
            // searcher null.
            mFidSearcher = ((CalibrationStripFinder)finder)?.FidSearcher;

            // Returns false, meaning no gains were written, when balancing is finished or the base
            // has no valid finder.
            if (mWhiteBalanceIterations == 0 || ValidFinder == null)
            {
                mWhiteBalance = null;
                return false;
            }

            // Gains are computed from the finder passed in, not from ValidFinder.
            mWhiteBalance = new CalibrationStripWhiteBalance((CalibrationStripFinder)finder);
            if (adjustmentsAllowed)
            {
                // A round is only counted when adjustments are allowed. Images without that
                // permission still refresh mWhiteBalance for the log.
                mWhiteBalanceIterations--;
                mUserInstructionsOverride = $"{ToolControlSystem.LocalizedText.GUIStrings.WhiteBalance}: ({mWhiteBalanceIterations})";
                // Gains are rounded to the nearest whole number before being stored.
                mAlteredConfigData.SetRedGain((int)Math.Round(mWhiteBalance.ColorGains.Red));
                mAlteredConfigData.SetGreenGain((int)Math.Round(mWhiteBalance.ColorGains.Green));
                mAlteredConfigData.SetBlueGain((int)Math.Round(mWhiteBalance.ColorGains.Blue));
            }
            return adjustmentsAllowed;
        }

        /// <summary>
        /// Returns an empty string when no white balance was computed for the last image.
        /// </summary>
        protected override string SpecificLogInfo()
        {
            var sb = new StringBuilder();
            if (mWhiteBalance != null)
            {
                sb.Append("mWhiteBalance: " + mWhiteBalance.LogInfo());
            }
            return sb.ToString();
        }
    }
}
