/*
 * Drives a camera calibration screen where the hue transitions between colour tags can be nudged
 * one step at a time. The controller adds a decrease and an increase button for every
 * ColorTagBinDisplay in the list it is given. It reads each bin's effective value through
 * GetNewBinValue when it builds the histogram finder or the debug image settings, so edits show up
 * in the next image. ColorTagBinDisplay holds one transition as editable text and falls back to
 * the last good value when that text is invalid. It checks the value against its own range and,
 * once the caller links LeftNeighbor and RightNeighbor, against the spacing to those neighbours,
 * wrapping around at the first and last bin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;
using Common;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration.ColorTagConfig
{
    public class CameraControllerColorBinAdjust : CameraControllerHueHistogram
    {
        /// <summary>
        /// These are the same objects the caller holds, so a command run on a bin changes the
        /// values this controller reads for later images.
        /// </summary>
        private readonly List<ColorTagBinDisplay> mColorTagLiveValues;
        
        public CameraControllerColorBinAdjust(
            GuiShared.Device.Hardware.Interfaces.IHardwareCommandExecuter camera,
            ToolControlGUI.IDisplayManagerInfo info,
            CameraCalibrationData camCalData,
            List<ColorTagBinDisplay> colorTagLiveValues,
            GuiShared.Device.Hardware.Interfaces.IHardwareCommandExecuter ledController = null)
            : base(camera,info, null, camCalData, null, ledController)
        {
            mColorTagLiveValues = colorTagLiveValues;
            foreach (ColorTagBinDisplay bin in colorTagLiveValues)
            {
                // Takes the first character of each localized colour name, so names starting with
                // A and B give the label "A/B".
                string combinedBins = $"{bin.LowValueColorText.First()}/{bin.HighValueColorText.First()}";
                // Interpolating the strings themselves gives the full colour names, which are used
                // in the longer description text.
                string combinedLength = $"{bin.LowValueColorText} / {bin.HighValueColorText}";

                mButtonChoices.Add(new GuiShared.ViewModels.ScreenObjectSelectorDisplay(new NameId(-1, $"{combinedBins} {"<="}"), bin.DecreaseCommand, null, true, ToolControlSystem.LocalizedText.GUIStrings.ColorIdTag, $"{combinedLength}: {GUIStrings.Decrease}"));
                mButtonChoices.Add(new GuiShared.ViewModels.ScreenObjectSelectorDisplay(new NameId(-1, $"{combinedBins} {"=>"}"), bin.IncreaseCommand, null, true, ToolControlSystem.LocalizedText.GUIStrings.ColorIdTag, $"{combinedLength}: {GUIStrings.Increase}"));
            }
        }

        private bool mFirstConfigChangeLogged;
        /// <summary>
        /// Returns true only on the first read and false after that, so the base class logs just
        /// one configuration snapshot.
        /// </summary>
        protected override bool LogConfigDataChanges
        {
            get
            {
                if (!mFirstConfigChangeLogged)
                {
                    mFirstConfigChangeLogged = true; // Only want to save a snapshot of the configuration on initial display.
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// While the histogram is active, every image gets a finder built from the current
        /// transitions of all bins. That way the markers follow unsaved edits. Otherwise a plain
        /// camera view is used.
        /// </summary>
        protected override IFinder GetFinder(Commands.CalibrationImage calImage)
        {
            if (mHistogramActive)
            {
                // GetNewBinValue gives the typed value only when it parses and is in range, so
                // half-typed text leaves the marker at the last good position.
                int[] transitions =
                    mColorTagLiveValues.Select(b => b.GetNewBinValue()).ToArray();
                return new HueHistogramFinder(calImage, mHistogramRoi, transitions,
                    CalibrationImageHueHistogram.IndicatorModes.BinTransitionMarkers);
            }

            return new CameraViewFinder( calImage);
        }

        protected override Commands.TakeImageCommandDebugInfo GetImageDebugSettings()
        {
            // When the mouse is over a color-tag, we can override the settings
            if (mCurrentImageDebugInfo?.IsColorTagMode() == true)
            {
                // In colour-tag debug mode, the live boundaries are converted into the camera's
                // bin format, so the camera applies the edited values rather than the stored ones.
                return new Commands.TakeImageCommandDebugInfo(ColorTagBinEditorVM.ConvertColorTransitionBoundariesToCameraZoomIdBins(
                    mColorTagLiveValues.Select(b => b.GetNewBinValue()).ToArray()));
            }

            return base.GetImageDebugSettings();
        }
    }







    /// <summary>
    /// View model for one colour transition boundary. It exposes the value as text for binding,
    /// provides step commands that are limited by range and neighbour spacing, and reports
    /// validation through IDataErrorInfo.
    /// </summary>
    public class ColorTagBinDisplay : NotifyPropertyChangedBase, System.ComponentModel.IDataErrorInfo, IDisposable
    {
        public ColorTagBinDisplay(int binIndex,
            int[] colorTransitionLimits,
            TagColors lowValueColor,
            TagColors highValueColor,
            IDeviceInfo deviceInfo,
            int[] defaultTransitionLimits)
        {
            System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(TagColors));


            BinIndex = binIndex;
            // BinIndex is assigned before this check, but the exception stops construction, so an
            // out-of-range index never produces an object.
            if (binIndex < 0 ||
                binIndex >= ColorTagBinEditorVM.NUM_BINS)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.OutOfRange, ConditionLocations.ColorBinViewModel_ColorBinViewModel,
                    $"{nameof(binIndex)} {binIndex} outside expected range"));
            }

            // With DESIRED_BIN_WIDTH written as W, bin 2 has an ideal boundary of 2W, a MinValue
            // of W and a MaxValue of 4W-1. Bin 0 therefore gets a MinValue of -W.
            int idealBoundary = (binIndex) * ColorTagBinEditorVM.DESIRED_BIN_WIDTH;

            MinValue = idealBoundary - ColorTagBinEditorVM.DESIRED_BIN_WIDTH;
            MaxValue = idealBoundary + (ColorTagBinEditorVM.DESIRED_BIN_WIDTH * 2) - 1;
            // defaultTransitionLimits must contain an entry at BinIndex, or indexing throws.
            DefaultValue = defaultTransitionLimits[BinIndex];

            LowValueColor = ToolControlGUI.Tools.TagValueToColorConverter.GetColorBrush(lowValueColor);
            LowValueColorText = converter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, lowValueColor);
            HighValueColor = ToolControlGUI.Tools.TagValueToColorConverter.GetColorBrush(highValueColor);
            HighValueColorText = converter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, highValueColor);

            // This must run after MinValue, MaxValue and DefaultValue are set, because IsValid
            // reads them. Neighbours are still null here, so only the bin's own range is checked.
            UpdateDisplayFromLimits(colorTransitionLimits);

            // Command bodies run through the device's error handler factory. CanExecute is
            // evaluated again whenever the UI requeries, so the buttons follow the current
            // spacing.
            DecreaseCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.ColorBinViewModel_CanDecreaseBinExecute)
            {
                CanExecuteDelegate = x => DecreaseCommandCanExecute(),
                ExecuteDelegate = x =>
                {
                    DecreaseCommandExecute();
                }
            };

            IncreaseCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.ColorBinViewModel_CanIncreaseBinExecute)
            {
                CanExecuteDelegate = x => IncreaseCommandCanExecute(),
                ExecuteDelegate = x =>
                {
                    IncreaseCommandExecute();
                }
            };
        }

        /// <summary>
        /// Clears the links between bins. Spacing checks on this bin then behave as if it had no
        /// neighbours.
        /// </summary>
        public void Dispose()
        {
            LeftNeighbor = null;
            RightNeighbor = null;
        }

        private void UpdateDisplayFromLimits(int[] colorTransitionValues)
        {
            // A camera value outside MinValue..MaxValue, or one that does not parse, is replaced
            // by DefaultValue. That result also becomes the fallback GetNewBinValue returns while
            // the text is invalid.
            PreviousCameraValue = colorTransitionValues[BinIndex];
            CameraValueString = PreviousCameraValue.ToString();
            ValidationError temp;
            if (!IsValid(out temp)) //If the detected value is invalid, use the bin value instead.
            {
                PreviousCameraValue = DefaultValue;
                CameraValueString = PreviousCameraValue.ToString();
            }
        }

        public int MaxValue { get; }
        public int MinValue { get; }

        public ColorTagBinDisplay LeftNeighbor { get; set; } = null;
        public ColorTagBinDisplay RightNeighbor { get; set; } = null;

        public System.Windows.Media.Brush LowValueColor { get; }
        public string LowValueColorText { get; }

        public System.Windows.Media.Brush HighValueColor { get; }
        public string HighValueColorText { get; }

        public int BinIndex { get; }

        private string mCameraValueString;

        public string CameraValueString
        {
            get => mCameraValueString;
            // Raising the change notification also makes the binding query the indexer, so
            // validation runs again on every edit.
            set
            {
                mCameraValueString = value; // The GUI needs to show something
                OnPropertyChanged(nameof(CameraValueString));
            }
        }

        // This was done this way because if we need need to reread the camera data we will want to keep the updated data. But if we don't we will need the data to reset to the state from the camera. This variable also keeps track of what the thumbwheels decrease value was before the current value
        private int mPreviousCameraValue;

        public int PreviousCameraValue
        {
            get => mPreviousCameraValue;
            set
            {
                mPreviousCameraValue = value;
                OnPropertyChanged(nameof(PreviousCameraValue));
            }
        }

        public int DefaultValue { get; }

        // ----Decrease command -----

        #region DecreaseCommand

        public System.Windows.Input.ICommand DecreaseCommand { get; }

        /// <summary>
        /// The check uses a strict greater-than, so one decrement can lower the spacing to at most
        /// MIN_BIN_TO_BIN_DISTANCE and never below it. A bin with no left neighbour can always
        /// step.
        /// </summary>
        private bool DecreaseCommandCanExecute()
        {
            // The edge bins can't be adjusted.
            return LeftNeighbor == null ||
                   (SpacingToLeftNeighbor() > ColorTagBinEditorVM.MIN_BIN_TO_BIN_DISTANCE);
        }

        /// <summary>
        /// Execute the command to move the color tag to the left.
        /// The value is not moved below MinValue.
        /// </summary>
        private void DecreaseCommandExecute()
        {
            // Stepping starts from the effective value, so if the text is invalid the step is
            // taken from the last good value instead.
            int newNumber = GetNewBinValue();

            if (newNumber > MinValue)
            {
                newNumber -= 1;
            }
            // Only the text is changed. PreviousCameraValue keeps the value read from the camera
            // as the fallback.
            CameraValueString = newNumber.ToString();
        }

        #endregion DecreaseCommand


        // ---- Increase Command -----

        #region IncreaseCommand

        public System.Windows.Input.ICommand IncreaseCommand { get; }

        private bool IncreaseCommandCanExecute()
        {
            // The edge bins can't be adjusted.
            return RightNeighbor == null ||
                   (SpacingToRightNeighbor() > ColorTagBinEditorVM.MIN_BIN_TO_BIN_DISTANCE);
        }

        /// <summary>
        /// Execute the command to move the color tag to the right.
        /// The value is not moved above MaxValue.
        /// </summary>
        private void IncreaseCommandExecute()
        {
            // This mirrors the decrease path: one step up from the effective value, held at
            // MaxValue.
            int newNumber = GetNewBinValue();
           
            if (newNumber < MaxValue)
            {
                newNumber += 1;
            }
            CameraValueString = newNumber.ToString();
        }

        #endregion IncreaseCommand

        /// <summary>
        /// Bin 0's left neighbour is the last bin, which lies near the top of the scale.
        /// Subtracting the full span S = NUM_BINS * W moves it below zero. For example, a left
        /// value of S-5 becomes -5, and this value of 3 then gives a spacing of 8.
        /// </summary>
        private int SpacingToLeftNeighbor()
        {
            int thisValue = GetNewBinValue();
            int leftValue = LeftNeighbor.GetNewBinValue();
            if (BinIndex == 0) //Special case the first bin to wrap around.
            {
                leftValue -= ColorTagBinEditorVM.NUM_BINS * ColorTagBinEditorVM.DESIRED_BIN_WIDTH;
            }

            return thisValue - leftValue;
        }

        //This is not the opposite of the above function and should not be used as such.
        private int SpacingToRightNeighbor()
        {
            int thisValue = GetNewBinValue();
            int rightValue = RightNeighbor.GetNewBinValue();
            // The last bin's right neighbour is bin 0, so it is shifted up by the full span. Bin 0
            // at 2 with span S becomes S+2.
            if (BinIndex == (ColorTagBinEditorVM.NUM_BINS - 1)) //Special case the last bin to wrap around.
            {
                rightValue += ColorTagBinEditorVM.NUM_BINS * ColorTagBinEditorVM.DESIRED_BIN_WIDTH;
            }

            return rightValue - thisValue;
        }

        /// <summary>
        /// Checks run in order: parse, then range, then spacing, and only when validateNeighbors is
        /// set. Neighbour values come through GetNewBinValue, which calls IsValid without neighbour
        /// checks, so the validation cannot recurse between bins.
        /// </summary>
        public bool IsValid(out ValidationError error, bool validateNeighbors = false)
        {
            // Builds a message that names the two bins' tags (each index plus one, cast to
            // TagColors), gives their text values, and shows the minimum and the actual spacing.
            ValidationError CreateBinRangeValidationError(ColorTagBinDisplay leftBin, ColorTagBinDisplay rightBin,  int width)
            {
                System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(TagColors));

                return new ValidationError(BinIndex + 1, ValidationErrorTypes.OutOfRange, FieldTypes.IntegerNumber,
                    CameraValueString,
                    $"{converter.ConvertToString((TagColors)(leftBin.BinIndex + 1))} ({leftBin.CameraValueString}) - {converter.ConvertToString((TagColors)(rightBin.BinIndex + 1))} ({rightBin.CameraValueString}) {GUIStrings.Width}: {GUIStrings.Min} = {ColorTagBinEditorVM.MIN_BIN_TO_BIN_DISTANCE}, {GUIStrings.Current} = {width}");
            }

            error = null;
            // Empty, null or non-numeric text fails here.
            if (!int.TryParse(mCameraValueString, out int result))
            {
                error = new ValidationError(BinIndex, ValidationErrorTypes.InvalidInput, FieldTypes.InvalidValue,
                    mCameraValueString);

            }
            else if (result < MinValue ||
                     result > MaxValue)
            {
                error = new ValidationError(BinIndex, ValidationErrorTypes.OutOfRange, FieldTypes.InvalidValue,
                    mCameraValueString, $"{MinValue} - {MaxValue}");
            }
            else if (validateNeighbors)
            {
                //A color bin can't be inside the bin to the left. Alos make sure the new value is at least 4 greater than the lower value.
                if (LeftNeighbor != null)
                {
                    int widthLeft = SpacingToLeftNeighbor();
                    if (widthLeft < ColorTagBinEditorVM.MIN_BIN_TO_BIN_DISTANCE)
                    {
                        error = CreateBinRangeValidationError(LeftNeighbor, this, widthLeft);
                    }
                }

                //A color bin can't be inside the bin to the right. Alos make sure the new value is at least 4 greater than the lower value.
                if (RightNeighbor != null)
                {
                    int widthRight = SpacingToRightNeighbor();
                    if (widthRight < ColorTagBinEditorVM.MIN_BIN_TO_BIN_DISTANCE)
                    {
                        // If both spacings are too small, the right-side error replaces the
                        // left-side one.
                        error = CreateBinRangeValidationError(this, RightNeighbor, widthRight);
                    }
                }
            }

            return (error == null);
        }

        /// <summary>
        /// For example, text "12a" or a value above MaxValue returns mPreviousCameraValue instead.
        /// </summary>
        public int GetNewBinValue()
        {
            return IsValid(out ValidationError _)
                ? int.Parse(mCameraValueString)
                : mPreviousCameraValue;
        }

        #region IDataErrorInfo stuff

        public string Error { get; set; }

        /// <summary>
        /// Binding validation only applies to CameraValueString, and includes the neighbour
        /// spacing. Whichever check fails, the text returned is the allowed range.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(CameraValueString))
                {
                    ValidationError error;
                    if (!IsValid(out error, true))
                    {
                        Error = $"{MinValue} - {MaxValue}";
                    }
                    else
                    {
                        Error = null;
                    }

                    return Error;
                }

                return null;
            }
        }

        #endregion
    }
}
