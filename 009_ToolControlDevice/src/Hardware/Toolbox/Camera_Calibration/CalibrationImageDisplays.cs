/*
 * Turns a raw Bayer-pattern calibration image into display pixels, and adds a brightness histogram
 * of a selected region for camera controllers. AbstractCalibrationImageDisplay walks the pixels
 * with a BayerIndices cursor and interpolates red, green and blue from each pixel's neighbours. It
 * hands each triple to a subclass hook, then a second hook builds the final image.
 * AbstractCalibrationImageHistogram adds ROI checks, 256-bin counting and indicator wedges painted
 * above a histogram. AbstractHistogramCameraController starts ROI selection from a toggle and
 * shows the histogram once SetSelectedRoi is called. BrightnessHistogramFinder builds either view
 * on first ImageData read and reports drawer brightness to an ExposureMonitor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// Subclasses supply the per-pixel conversion and the final image assembly. ImageData is
    /// assigned only at the end of ProcessCalibrationImage, and ImageResolution is never set by the
    /// debayer step itself.
    /// </summary>
    public abstract class AbstractCalibrationImageDisplay
    {
        public int[] ImageData { get; private set; }
        public Size ImageResolution { get; protected set; }

        /// <summary>
        /// Create debayered image from raw Bayer image.
        /// </summary>
        /// <param name="calImage"></param>
        /// <exception cref="ToolControlException"></exception>
        protected virtual void ProcessCalibrationImage(CalibrationImage calImage)
        {
            // There is one output value per raw pixel, in the same row-major layout. Entries the
            // loop never visits, which is the whole last row, stay 0.
            var tempImage = new int[calImage.Resolution.Width * calImage.Resolution.Height];
            // The cursor starts at index 0 and Advance moves it one pixel, so pixels are visited
            // in row-major order.
            BayerIndices indices = new BayerIndices(calImage.Resolution.Width, calImage.Resolution.Height);
            // This is the index of the first pixel of the last row. Stopping there keeps
            // LowerCenter and the lower diagonals inside the raw buffer. Example: a 4x3 image
            // gives 8, so indices 0..7 are visited and 8..11 are not.
            int lastIndexValue = calImage.Resolution.Width * (calImage.Resolution.Height - 1);
            while (indices.MiddleCenter < lastIndexValue)
            {//skip borders
             //Blue signal on a blue pixel
                int redValue, greenValue, blueValue;

                // Color returns Invalid for row 0 and for the first and last columns. Those pixels
                // fall to the default case, so no neighbour is read across a row edge or before
                // the buffer start. In the 4x3 example only index 5 (Red) and index 6 (Green2) are
                // interpolated.
                switch (indices.Color)
                {
                    case BayerIndices.PixelColor.Blue:
                        {
                            // In the pattern used by GetPixelColor, a blue site has green on its
                            // four edge neighbours and red on its four diagonals. Each missing
                            // channel is therefore the integer mean of four samples.
                            blueValue = calImage.ImageData_Raw[indices.MiddleCenter];
                            greenValue = (calImage.ImageData_Raw[indices.UpperCenter] + calImage.ImageData_Raw[indices.LowerCenter] + calImage.ImageData_Raw[indices.MiddleLeft] + calImage.ImageData_Raw[indices.MiddleRight]) / 4;
                            redValue = (calImage.ImageData_Raw[indices.UpperLeft] + calImage.ImageData_Raw[indices.UpperRight] + calImage.ImageData_Raw[indices.LowerLeft] + calImage.ImageData_Raw[indices.LowerRight]) / 4;
                            break;
                        }
                    case BayerIndices.PixelColor.Red:
                        {
                            // A red site mirrors the blue case: its diagonals are blue.
                            redValue = calImage.ImageData_Raw[indices.MiddleCenter];
                            greenValue = (calImage.ImageData_Raw[indices.UpperCenter] + calImage.ImageData_Raw[indices.LowerCenter] + calImage.ImageData_Raw[indices.MiddleLeft] + calImage.ImageData_Raw[indices.MiddleRight]) / 4;
                            blueValue = (calImage.ImageData_Raw[indices.UpperLeft] + calImage.ImageData_Raw[indices.UpperRight] + calImage.ImageData_Raw[indices.LowerLeft] + calImage.ImageData_Raw[indices.LowerRight]) / 4;
                            break;
                        }
                    // Green1 is on an even row between blue pixels, so blue comes from left and
                    // right, and red comes from the odd rows above and below.
                    case BayerIndices.PixelColor.Green1:
                        {
                            greenValue = calImage.ImageData_Raw[indices.MiddleCenter];
                            redValue = (calImage.ImageData_Raw[indices.UpperCenter] + calImage.ImageData_Raw[indices.LowerCenter]) / 2;
                            blueValue = (calImage.ImageData_Raw[indices.MiddleRight] + calImage.ImageData_Raw[indices.MiddleLeft]) / 2;
                            break;
                        }
                    // Green2 is on an odd row between red pixels, so red comes from left and
                    // right, and blue comes from the even rows above and below.
                    case BayerIndices.PixelColor.Green2:
                        {
                            greenValue = calImage.ImageData_Raw[indices.MiddleCenter];
                            blueValue = (calImage.ImageData_Raw[indices.UpperCenter] + calImage.ImageData_Raw[indices.LowerCenter]) / 2;
                            redValue = (calImage.ImageData_Raw[indices.MiddleRight] + calImage.ImageData_Raw[indices.MiddleLeft]) / 2;
                            break;
                        }
                    // Border pixels get (0,0,0), but they are still passed through
                    // ProcessBayerResults.
                    default:
                        {
                            redValue = 0;
                            greenValue = 0;
                            blueValue = 0;
                            break;
                        }
                }
                // The subclass decides how the RGB triple is packed or reduced into one int.
                tempImage[indices.MiddleCenter] = ProcessBayerResults(indices, redValue, greenValue, blueValue);
                indices.Advance();
            }
            // The subclass turns the intermediate array into the displayed array. ImageResolution
            // has to come from the subclass, not from this method.
            ImageData = CreateDisplayImage(tempImage, calImage.Resolution);
        }
        /// <summary>
        /// Called once per visited pixel, including border pixels with all channels at 0. The
        /// cursor is passed so an implementation can consult the position or Color.
        /// </summary>
        protected abstract int ProcessBayerResults(BayerIndices index, int red, int green, int blue);
        protected abstract int[] CreateDisplayImage(int[] intermediateImage, Size imageResolution);
    }
    /// <summary>
    /// A row-major cursor over a width x height buffer. The neighbour properties are plain offsets
    /// from MiddleCenter with no bounds checks, so callers must check Color for Invalid before
    /// reading them.
    /// </summary>
    public class BayerIndices
    {
        public int MiddleCenter { get; private set; }
        /// <summary>
        /// At the row edges, left and right run into the adjacent row, which is why Color rejects
        /// column 0 and the last column.
        /// </summary>
        public int MiddleLeft { get { return MiddleCenter - 1; } }
        public int MiddleRight { get { return MiddleCenter + 1; } }
        /// <summary>
        /// One row up is one full width back, so at row 0 this index is negative.
        /// </summary>
        public int UpperCenter { get { return MiddleCenter - mHorizontalResolution; } }
        public int UpperLeft { get { return MiddleCenter - mHorizontalResolution - 1; } }
        public int UpperRight { get { return MiddleCenter - mHorizontalResolution + 1; } }
        public int LowerCenter { get { return MiddleCenter + mHorizontalResolution; } }
        public int LowerLeft { get { return MiddleCenter + mHorizontalResolution - 1; } }
        public int LowerRight { get { return MiddleCenter + mHorizontalResolution + 1; } }
        readonly int mHorizontalResolution;
        readonly int mVerticalResolution;
        /// <summary>
        /// Possible values for a pixel in an image from the Controlled Leak calibration camera.
        /// </summary>
        public enum PixelColor
        {
            /// <summary>
            /// Pixel corresponding to blue light in RGB notation.
            /// </summary>
            Blue = 0,
            /// <summary>
            /// Pixel corresponding to red light in RGB notation.
            /// </summary>
            Red,
            /// <summary>
            /// A green pixel that is immediately below a blue pixel.
            /// </summary>
            Green1,
            /// <summary>
            /// A green pixel that is directly left of a red pixel.
            /// </summary>
            Green2,
            /// <summary>
            /// The calculated color is not a valid color.  The calculated drawer image does not compute, when invalid is returned.
            /// </summary>
            Invalid
        }
        /// <summary>
        /// The color depends only on row and column parity. An even row gives Blue on even columns
        /// and Green1 on odd ones. An odd row gives Red on odd columns and Green2 on even ones.
        /// Example: column 3, row 2 is an even row and an odd column, so Green1.
        /// </summary>
        public static PixelColor GetPixelColor(int column, int row)
        {
            //Bayer arrangement:
            //current flash camera:
            //  BGBGBGBGBG
            //  GRGRGRGRGR
            //  BGBGBGBGBG
            //  GRGRGRGRGR
            //  BGBGBGBGBG
            //  GRGRGRGRGR
            int remainder = row % 2;
            if (0 == remainder)
            {
                if (column % 2 == 0)
                {//Blue -> Blue.  Green1 -> Green.
                    return PixelColor.Blue;
                }
                return PixelColor.Green1; //green1
            }
            if (1 == column % 2)
            {
                return PixelColor.Red;
            }
            return PixelColor.Green2; // green2            
        }
        /// <summary>
        /// Get type of middle-center pixel.
        /// </summary>
        public PixelColor Color
        {
            get
            {
                // Example: with width 4, MiddleCenter 6 gives row 1, column 2, which is Green2.
                var row = MiddleCenter / mHorizontalResolution;
                var column = MiddleCenter % mHorizontalResolution;
                // A row equal to the vertical resolution is past the end of the image. The debayer
                // loop stops before the last row, so that row is never classified here.
                if (0 == row || 0 == column || row == mVerticalResolution || column == mHorizontalResolution - 1)
                {
                    return PixelColor.Invalid;
                }
                return GetPixelColor(column, row);
            }
        }
        /// <summary>
        /// There is no reset, so each pass over an image needs a new instance.
        /// </summary>
        public BayerIndices(int horizontalResolution, int verticalResolution)
        {
            mHorizontalResolution = horizontalResolution;
            mVerticalResolution = verticalResolution;
            MiddleCenter = 0;
        }
        /// <summary>
        /// Moves one pixel right, wrapping onto the next row after the last column. There is no
        /// upper bound check; the caller's loop limits it.
        /// </summary>
        public void Advance()
        {
            ++MiddleCenter;
        }
    }
    /// <summary>
    /// Adds a validated rectangular ROI, value counting and histogram indicator painting.
    /// Subclasses still provide both debayer hooks.
    /// </summary>
    public abstract class AbstractCalibrationImageHistogram : AbstractCalibrationImageDisplay
    {
        /// <summary>
        /// BuildHistogram treats these as inclusive pixel indices, iterating up to and including
        /// Right and Bottom.
        /// </summary>
        protected readonly int mLeftBoundary;
        protected readonly int mRightBoundary;
        protected readonly int mTopBoundary;
        protected readonly int mBottomBoundary;

        /// <summary>
        /// The bins cover values 0..255, so every counted pixel value must fall in that range or
        /// the bin increment throws.
        /// </summary>
        protected const int NUM_HISTOGRAM_BINS = 256; //for image with 8 bit depth.
        protected const int HIST_IMAGE_HEIGHT = 64;

        /// <summary>
        /// Colors are packed as 0xRRGGBB ints. WHITE has 255 in all three bytes (16777215), YELLOW
        /// has red and green at 250 with blue 0, and BLUE has 250 in the low byte only.
        /// </summary>
        protected const int WHITE_COLOR = ((byte.MaxValue << 16) | (byte.MaxValue << 8) | byte.MaxValue);
        protected const int YELLOW_COLOR = ((250 << 16) | (250 << 8));
        protected const int BLUE_COLOR = (250);
        protected AbstractCalibrationImageHistogram(CalibrationImage calImage, Rectangle roi)
        {
            mLeftBoundary = roi.Left;
            mRightBoundary = roi.Right;
            mTopBoundary = roi.Top;
            mBottomBoundary = roi.Bottom;
            // Right and Bottom may be at most width-1 and height-1, so inclusive iteration stays
            // inside the image. A negative origin or an inverted rectangle also throws. Example: a
            // 640x480 image accepts Right up to 639.
            if (mLeftBoundary < 0 || mRightBoundary > calImage.Resolution.Width - 1 || mRightBoundary < mLeftBoundary || mTopBoundary < 0 ||
                mBottomBoundary > calImage.Resolution.Height - 1 || mBottomBoundary < mTopBoundary)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.SOFTWARE_OUT_OF_RANGE, ConditionLocations.BUILD_HISTOGRAM, $"Invalid boundaries [" +
                    $"<{mLeftBoundary},{mTopBoundary}>, <{mRightBoundary}, {mBottomBoundary}>] for image resolution {calImage.Resolution.Width} x {calImage.Resolution.Height}," ));
            }
        }
        protected int[] BuildHistogram(int[] processedImage, Size imageResolution)
        {
            int[] histogram = new int[NUM_HISTOGRAM_BINS];
            for (int row = mTopBoundary; row <= mBottomBoundary; ++row)
            {
                // This is the start of the current ROI row in the flat image; index then just
                // increments across the row.
                int index = row * imageResolution.Width + mLeftBoundary;
                for (int column = mLeftBoundary; column <= mRightBoundary; ++column)
                {
                    // The pixel value itself is the bin index.
                    ++histogram[processedImage[index++]];
                }

            }
            return histogram;
        }
        /// <summary>
        /// Create a new image set. Add markers of horizontal lines at individual indicators.  Place indicators above original image.
        /// </summary>
        /// <param name="histogramDisplay">Original histogram.</param>
        /// <param name="wrapOffset">Indicator placement is shifted to the left, but if under 0, this value is added</param>
        /// <param name="indicators">Indicator placements.</param>
        /// <param name="histogramHeight">Height of histogram after scaling (not needed - all rows come from parameters except for scaling).</param>
        /// <param name="histogramWidth">Width of histogram.</param>
        /// <param name="indicatorHeight">Height of indicators.</param>
        /// <param name="indicatorWidth">Width of indicator markers.</param>
        /// <returns>Histogram that is indicatorHeight larger than histogramHeight, since indicators are alloted that much space along the 
        /// top row of the histogram.</returns>
        protected int[] PaintIndicatorsAtHistogramTop(int[] histogramDisplay, int wrapOffset, List<ValueTuple<int, int>> indicators, int histogramHeight, int histogramWidth, int indicatorHeight = 4, int indicatorWidth = 6)
        {
            // The marker width shrinks by 2 per row, so each indicator becomes a downward-pointing
            // wedge whose tip lies just above the histogram.
            int columnOffset = indicatorWidth;
            // indicatorHeight extra rows are prepended, and the original histogram is copied after
            // them so it sits below the markers.
            int[] finalArray = new int[histogramDisplay.Length + indicatorHeight * histogramWidth];
            Array.Copy(histogramDisplay, 0, finalArray, indicatorHeight * histogramWidth, histogramDisplay.Length);
            for (int row = 0; row < indicatorHeight; ++row)
            {
                int rowOffset = row * histogramWidth;
                foreach (var indicator in indicators)
                {
                    // The range start..end is inclusive, which is columnOffset+1 pixels around
                    // Item1. With the defaults and Item1=2, row 0 covers -1..5, row 1 covers 0..4,
                    // row 2 covers 1..3 and row 3 covers only 2.
                    int start = indicator.Item1 - columnOffset / 2, end = start + columnOffset;
                    for (int column = start; column <= end; ++column)
                    {
                        int trueColumnValue = column;
                        // Columns past either edge are shifted once by wrapOffset. Example: with
                        // wrapOffset 256, column -1 is drawn at 255.
                        if (trueColumnValue < 0)
                        {
                            trueColumnValue = trueColumnValue + wrapOffset;
                        }
                        else if (trueColumnValue > (wrapOffset - 1))
                        {
                            trueColumnValue = trueColumnValue - wrapOffset;
                        }
                        // Item2 is the packed color written into the marker pixels. Later
                        // indicators overwrite earlier ones where they overlap.
                        finalArray[rowOffset + trueColumnValue] = indicator.Item2;
                    }
                }
                columnOffset = columnOffset - 2;
                if (columnOffset < 0)
                {
                    columnOffset = 0;
                }
            }
            // The height grows by the indicator rows. histogramHeight is used only for this
            // resolution.
            ImageResolution = new Size(histogramWidth, histogramHeight + indicatorHeight);
            return finalArray;
        }
    }

    /// <summary>
    /// Abstract base class of a camera controller with an advanced command, titled with the given string, that enables region of interest selection and
    /// histogram display of the selected region of interest.
    /// </summary>
    public abstract class AbstractHistogramCameraController : CameraController
    {
        public ICommand ToggleHistogramCommand { get; }
        /// <summary>
        /// True when the histogram display should be active, false otherwise.
        /// </summary>
        protected bool mHistogramActive;
        /// <summary>
        /// Title and tooltip of the camera controller advanced command that toggles histogram display on and off.
        /// </summary>
        private readonly string mHistogramTitleAndToolTip;

        protected Rectangle mHistogramRoi;

        /// <summary>
        /// Passes a minimum shutter width of 0 and no overlay callback to the base.
        /// </summary>
        protected AbstractHistogramCameraController(IHardwareCommandExecuter camera, IDisplayManagerInfo info, CameraCalibrationData.CameraChipConfigData chipConfigDataOverride, string histogramTitleAndToolTip,
            IHardwareCommandExecuter ledController = null, TakeImageCommandDebugInfo cameraDebugInfo = null) : base(camera, info, chipConfigDataOverride, 0, null, cameraDebugInfo, ledController)
        {
            mHistogramTitleAndToolTip = histogramTitleAndToolTip;
            ToggleHistogramCommand = new ToolControlGUI.Shared.AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.UPDATE_DRAWER_HISTOGRAM_IMAGE)
            {
                CanExecuteDelegate = x => ToggleHistogramCommandCanExecute(),
                ExecuteDelegate = x => ToggleHistogramCommandExecute()
            };
            // Registers the toggle as an extra button choice, labelled with id -1 and the chart
            // symbol, with the histogram text as its tooltip.
            mButtonChoices.Add(new GuiShared.ViewModels.ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(-1, "📊"), ToggleHistogramCommand,
                null, true, GUIStrings.Options, mHistogramTitleAndToolTip));
        }
        protected abstract override IFinder GetFinder(CalibrationImage calImage);
        protected override bool SpecificImageProcessing(IFinder finder, bool adjustmentsAllowed)
        {
            // The title text follows mHistogramActive on every processed frame, so a toggle shows
            // on the next image.
            if (mHistogramActive)
            {//Convey instructions for histogram display in title bar.
                mUserInstructionsOverride = mHistogramTitleAndToolTip;
            }
            else
            {//revert to default image title.
                mUserInstructionsOverride = GUIStrings.LiveView;
            }
            return base.SpecificImageProcessing(finder, adjustmentsAllowed);
        }
        private bool ToggleHistogramCommandCanExecute()
        {
            return true;
        }
        private void ToggleHistogramCommandExecute()
        {
            // The message is logged before the state change, so "on" is logged whenever the
            // histogram was inactive, even when only a pending ROI selection is cancelled.
            WriteToLog("Histogram toggle: " + (mHistogramActive ? "off" : "on"));
            // This is a three-way toggle. A pending ROI selection is cancelled, an inactive
            // histogram starts ROI selection, and an active histogram is turned off. The histogram
            // is switched on only through SetSelectedRoi.
            if (SupportsRoiSelect)
            {
                SupportsRoiSelect = false;
            }
            else if (!mHistogramActive)
            {
                SupportsRoiSelect = true;
            }
            else
            {
                mHistogramActive = false;
            }
        }
        /// <summary>
        /// Completes the selection started by the toggle: it ends ROI mode, stores the rectangle
        /// and activates the histogram.
        /// </summary>
        public override void SetSelectedRoi(Rectangle roi)
        {            
            WriteToLog(string.Format("Selected roi set: <{0},{1}> {2} x {3}", roi.Left, roi.Top, roi.Width, roi.Height));
            SupportsRoiSelect = false;
            mHistogramRoi = roi;
            mHistogramActive = true;
        }
    }

    /// <summary>
    /// Finder implementation that returns exposure time as suggested exposure and uses the ExposureController to manage its exposures as well as to track
    /// brightness values and display detail.
    /// </summary>
    public class BrightnessHistogramFinder : IFinderExposureControl
    {
        readonly ExposureMonitor mExposureController;
        readonly CalibrationImage mCalImage;
        readonly Rectangle mRoi;
        readonly bool mShowHistogram;
        List<string> mDebugDisplay = new List<string>();
        /// <summary>
        /// Null until the first ImageData read; CreateImageData fills it together with mResolution.
        /// </summary>
        int[] mImageData;
        /// <summary>
        /// Stays the default empty size until ImageData has been read, so read ImageData before
        /// Resolution.
        /// </summary>
        Size mResolution;
        public List<string> DetailDisplays => mDebugDisplay;

        public BrightnessHistogramFinder(CalibrationImage calImage, bool showHistogram, Rectangle roi, ExposureMonitor exposureController)
        {
            mCalImage = calImage;
            mRoi = roi;
            mShowHistogram = showHistogram;
            mExposureController = exposureController;
        }
        /// <summary>
        /// Always false; this finder reports no verified result.
        /// </summary>
        public bool IsValid => false;
        public int[] ImageData
        {
            get
            {
                // The data is built once and later reads return the cached array. Each build also
                // appends lines to DetailDisplays, so this guard also keeps those lines from
                // repeating.
                if(null == mImageData)
                {
                    CreateImageData();
                }
                return mImageData;
            }
        }
        public Size Resolution => mResolution;
        public string VerifiedSummary => null;
        public string LogInfo()
        {
            return string.Empty;
        }
        private void CreateImageData()
        {
            AbstractCalibrationImageDisplay imageDisplay;
            // The histogram view uses the ROI. The debayered view covers the full image and
            // ignores mRoi.
            if (mShowHistogram)
            {
                imageDisplay = new CalibrationImageSaturationHistogram(mCalImage, mRoi);
            }
            else
            {
                imageDisplay = new CalibrationImageDebayered(mCalImage);
            }
            mResolution = imageDisplay.ImageResolution;
            mImageData = imageDisplay.ImageData;
            if (mShowHistogram)
            {
                mDebugDisplay.Add($"▯:<{mRoi.Width}x{mRoi.Height}>");
            }
            // The image's drawer number and brightness values are reported first, and the target
            // values are read after that report.
            mExposureController.ReportIntensity(mCalImage.CameraId, mCalImage.DetectedDrawerNumber, mCalImage.DetectedBrightness, mCalImage.DetectedBrightnessDarkMode);
            mDebugDisplay.Add($" ◎:{mExposureController.TargetIntensity}±{mExposureController.TargetIntensityTolerance}{(mExposureController.IsDarkMode ? " (Dark)" : string.Empty)}");
            // A drawer number of 0 or less is shown as X, with no brightness values.
            if (mCalImage.DetectedDrawerNumber > 0)
            {
                mDebugDisplay.Add($" ⍽:{mCalImage.DetectedDrawerNumber} ☼:{mCalImage.DetectedBrightness} 🌙:{mCalImage.DetectedBrightnessDarkMode}");
            }
            else
            {
                mDebugDisplay.Add($" ⍽:X");
            }
        }
        /// <summary>
        /// Ignores currentExposure and returns the monitor's current shutter width.
        /// </summary>
        public int GetSuggestedExposure(int currentExposure)
        {
            return mExposureController.CurrentShutterWidth;
        }
    }
}
