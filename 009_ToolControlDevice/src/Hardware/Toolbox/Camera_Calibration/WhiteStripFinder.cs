/*
 * Locates the white calibration strip in a raw camera image during construction. It averages each
 * row together with the row below it and splits the image into runs that stay within the
 * configured average bounds and change only slightly from row to row. It keeps the longest run
 * that passes the hardware-specific acceptance test. The strip is valid once it spans at least a
 * minimum row count derived from the fiducial spacing. On non-legacy hardware, a strip with more
 * than the warning margin of spare rows is trimmed evenly from both ends. LoadSettings builds the
 * Settings, taking values from an optional XML override file and the hardware mode from the serial
 * number.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// This algorithm looks for the white sticker in the image
    /// </summary>
    public class WhiteStripFinder: IFinderExposureControl
    {
        public const int WHITE_STRIP_MARGIN = 8;
        /// <summary>
        /// Added to the current exposure by GetSuggestedExposure.
        /// </summary>
        private const int WHITE_STRIP_EXPOSURE_STEP = 8;

        /// <summary>
        /// This class is serializable so it can be read from the XML override file. Any member
        /// missing from the file keeps the default shown here.
        /// </summary>
        [Serializable]
        public class Settings: ILoggable
        {
            public double MinNumFids = 5;

            public int NumRowsMax { get; set; } = 320;

            public int RowDifferenceMax { get; set; } = 4;
            public int RowAvgMin { get; set; } = 100;
            /// <summary>
            /// Rows averaging above this value end a run, as do rows averaging below RowAvgMin.
            /// </summary>
            public int RowAvgMax { get; set; } = 200 + 40; // 240;

            /// <summary>
            /// This is a fraction of the minimum row count, so 0.06 means 6% extra rows.
            /// </summary>
            public decimal WarningMargin { get; set; } = 0.06m;

            /// <summary>
            /// Null means "decide from the serial number" in LoadSettings. The constructor treats a
            /// null left here as non-legacy.
            /// </summary>
            public bool? IsLegacyHardware { get; set; } = null;

            /// <summary>
            /// This is the most rows the non-legacy trim may remove in total.
            /// </summary>
            public int NumEdgeRowsToCut { get; set; } = 64;

            /// <summary>
            /// On non-legacy hardware, the brightest row average in a run must exceed this for the
            /// run to be accepted.
            /// </summary>
            public int MinimumMaximumFeatureAverage { get; set; } = 200;

            public string LogInfo()
            {
                StringBuilder logInfo = new StringBuilder();
                logInfo.Append($"{nameof(MinNumFids)}={MinNumFids};");
                logInfo.Append($"{nameof(NumRowsMax)}={NumRowsMax};");
                logInfo.Append($"{nameof(RowDifferenceMax)}={RowDifferenceMax};");
                logInfo.Append($"{nameof(RowAvgMin)}={RowAvgMin};");
                logInfo.Append($"{nameof(RowAvgMax)}={RowAvgMax};");
                logInfo.Append($"{nameof(WarningMargin)}={WarningMargin};");
                logInfo.Append($"{nameof(IsLegacyHardware)}={IsLegacyHardware};");
                logInfo.Append($"{nameof(NumEdgeRowsToCut)}={NumEdgeRowsToCut};");
                logInfo.Append($"{nameof(MinimumMaximumFeatureAverage)}={MinimumMaximumFeatureAverage};");
                return logInfo.ToString();
            }
        }

        public int CameraId => CalImage.CameraId;
        public Commands.CalibrationImage CalImage;
        public double ApproximateFidSpacing { get; }
        public int DrawerPosition { get; }

        public int TopRowInRawCalibrationSpace { get; private set; }
        public int NumRows { get; private set; }
        /// <summary>
        /// This bound is inclusive: a top row of 10 with 5 rows gives a bottom row of 14.
        /// </summary>
        public int BottomRowInRawCalibrationSpace => TopRowInRawCalibrationSpace + NumRows - 1;

        private readonly int mNumRowsMin;

        /// <summary>
        /// Looks through the image data to find what is classified as a white sticker.
        /// </summary>
        public WhiteStripFinder(Commands.CalibrationImage calImage, int drawerPosition, Settings whiteStripSettings)
        {
            // A null argument gives defaults whose IsLegacyHardware is null, so the non-legacy
            // path is used.
            mSettings = whiteStripSettings ?? new Settings();
            CalImage = calImage;
            DrawerPosition = drawerPosition;
            ApproximateFidSpacing = CalibrationConstants.Fid.GetApproximatePixelSpacing(drawerPosition);
            // This has to be set before FindWhiteFeature, which compares run lengths against it.
            mNumRowsMin = GetMinNumRows(ApproximateFidSpacing);
            FindWhiteFeature();
        }

        private int GetMinNumRows(double fidSpacing)
        {
            // With the default of 5 fiducials and a spacing of 20 pixels, this gives 100 + 16 =
            // 116 rows.
            return (int)(mSettings.MinNumFids * fidSpacing) + WHITE_STRIP_MARGIN * 2;
        }

        private void FindWhiteFeature()
        {
            Func<(int NumRows, double AverageScore), bool> acceptanceTest;
            Action onSuccess;
            if (mSettings.IsLegacyHardware ?? false)
            {
                // On legacy drawers we keep the largest feature below NumRowsMax
                acceptanceTest = x =>
                {
                    // A strictly greater count is required, so among runs of equal length the
                    // first one found is kept.
                    return x.NumRows > NumRows && x.NumRows < mSettings.NumRowsMax;
                };
                onSuccess = null;
            }
            else
            {
                // On non-legacy drawers we keep the largest feature below NumRowsMax with high enough intensities
                acceptanceTest = x =>
                {
                    return x.NumRows > NumRows &&
                           x.NumRows < mSettings.NumRowsMax &&
                           x.AverageScore > mSettings.MinimumMaximumFeatureAverage;
                };
                onSuccess = () =>
                {
                    // With a minimum of 116 rows and a margin of 0.06, desiredRows = ceil(122.96)
                    // = 123. A 200-row strip gives cut = min(64, 77) = 64, so the top moves down
                    // 32 and 136 rows remain.
                    int desiredRows = (int)Math.Ceiling(mNumRowsMin * (1 + mSettings.WarningMargin));
                    Log.Write($"BEFORE CHOP ... FEATURE START ={TopRowInRawCalibrationSpace}; NUMROWS = {NumRows}; mNumRowsMin = {mNumRowsMin}");
                    // This only runs when NumRows exceeds mNumRowsMin * (1 + WarningMargin), so
                    // NumRows is at least desiredRows and the cut is never negative. An odd cut
                    // such as 5 takes 3 rows from the top and 2 from the bottom.
                    int cutNumRows = Math.Min(mSettings.NumEdgeRowsToCut, NumRows - desiredRows);
                    TopRowInRawCalibrationSpace = TopRowInRawCalibrationSpace + (int)Math.Ceiling((decimal)cutNumRows / 2);
                    NumRows = NumRows - cutNumRows;
                    Log.Write($"AFTER CHOP ... FEATURE START ={TopRowInRawCalibrationSpace}; NUMROWS = {NumRows}; mNumRowsMin = {mNumRowsMin}");
                };
            }

            // Find first row
            double previousRowAverage = 0;

            // The first row of the run currently being measured.
            int begin = 0;
            double maximumAverage = 0;

            VerifiedSummary = null;

            // do it row-bye-row
            for (int currentRow = 0; currentRow < Resolution.Height - 1; currentRow++)
            {
                // Holds this row and the next one. Stopping the loop at Height-1 keeps the second
                // row inside the image data.
                int[] rowAndNeighbor = new int[Resolution.Width * 2];

                // find average intensity of this row and neighbor
                Array.Copy(CalImage.ImageData_Raw, currentRow * Resolution.Width, rowAndNeighbor, 0,
                    Resolution.Width * 2);
                double rowAverage = rowAndNeighbor.Average();

                // The first row is compared against 0, so it breaks the run unless its average is
                // within RowDifferenceMax of zero.
                double rowDifference = Math.Abs(rowAverage - previousRowAverage);
                previousRowAverage = rowAverage;

                // Feature ends when the row difference or the row average leaves the accepted range
                if (rowDifference > mSettings.RowDifferenceMax || rowAverage < mSettings.RowAvgMin || rowAverage > mSettings.RowAvgMax)
                {
                    // The run length excludes the row that broke it, and that row becomes the
                    // first row of the next run.
                    int currentNumRows = currentRow - begin;

                    if (acceptanceTest((currentNumRows, maximumAverage)))
                    {
                        TopRowInRawCalibrationSpace = begin;
                        NumRows = currentNumRows;
                    }

                    begin = currentRow;
                    maximumAverage = 0;
                }

                // This update happens after the reset, so the breaking row's average counts toward
                // the new run.
                maximumAverage = Math.Max(maximumAverage, rowAverage);
            }

            // When no run reaches the minimum, NumRows keeps the largest accepted length (or 0)
            // and VerifiedSummary stays null.
            if (IsValid)
            {
                // For example, 120 rows against a minimum of 116 gives 0.0345. That is within
                // 0.06, so the summary reads 3.4%.
                var widthMargin = (decimal)NumRows / mNumRowsMin - 1;
                if (widthMargin <= mSettings.WarningMargin)
                {
                    VerifiedSummary = GUIStrings.WhiteStripMargin + "=" + (widthMargin * 100).ToString("F1", CultureInfo.InvariantCulture) + "%";
                }
                else
                {
                    // A strip with more than the margin of spare rows is trimmed on non-legacy
                    // hardware and gets no summary.
                    onSuccess?.Invoke();
                    return;
                }
            }
        }

        // --------------------------------------------------

        public bool IsValid => NumRows >= mNumRowsMin;
        // --------------------------------------------------
        public Size Resolution => CalImage.Resolution;

        // --------------------------------------------------
        private int[] mImageData;
        private readonly Settings mSettings;

        /// <summary>
        /// The debug image is built once, on first read. Top and NumRows are fixed after
        /// construction, so the cached image stays consistent with them.
        /// </summary>
        public int[] ImageData
        {
            get
            {
                if (mImageData == null)
                {
                    CreateImageData();
                }

                return mImageData;
            }
        }

        private void CreateImageData()
        {
            mImageData = new CalibrationImageDebayered(CalImage).ImageData;

            if (NumRows > 0)
            {
                int from = TopRowInRawCalibrationSpace * Resolution.Width;
                for (int i = from; i < from + NumRows * Resolution.Width; i++)
                {
                    // Keeps only bits 8 to 15 of every pixel in the strip rows, so the detected
                    // strip stands out in the debug image.
                    mImageData[i] = mImageData[i] & 0xFF00;
                }
            }
        }

        /// <summary>
        /// Shows the rows found against the rows required.
        /// </summary>
        public List<string> DetailDisplays => new List<string> {$"📏{NumRows}/{mNumRowsMin}"};

        public string VerifiedSummary { get; private set; }

        // --------------------------------------------------
        public string LogInfo()
        {
            StringBuilder exportData = new StringBuilder();
            
            exportData.Append($"{nameof(TopRowInRawCalibrationSpace)}: {TopRowInRawCalibrationSpace};");
            exportData.Append($"{nameof(NumRows)}: {NumRows};");
            exportData.Append($"{nameof(mNumRowsMin)}: {mNumRowsMin};");
            exportData.Append($"{nameof(IsValid)}: {IsValid};");
            exportData.Append($"CalImage: {CalImage.LogInfo()};");

            return exportData.ToString();
        }

        /// <summary>
        /// This is a relative path, so the file is looked up in the process's working directory.
        /// </summary>
        private const string SETTINGS_FILENAME = "WhiteStripFinderSettingsOverride.xml";

        public static Settings LoadSettings(string serialNumber)
        {
            bool IsSerialNumberLegacyHardware()
            {
                try
                {
                    ToolControlSystem.DeviceInfo.HardwareVersionTypes hardwareVersion =
                        SerialNumberValidator.GetDeviceInfoFromSerialNumber(serialNumber).HardwareVersion;

                    switch (hardwareVersion)
                    {
                        // The hardware versions listed here count as legacy and every other
                        // version as non-legacy. If the serial number lookup throws, the method
                        // falls back to non-legacy and logs a warning.
                        case ToolControlSystem.DeviceInfo.HardwareVersionTypes.Gen1:
                        case ToolControlSystem.DeviceInfo.HardwareVersionTypes.Hybrid_Gen1_Gen2:
                        case ToolControlSystem.DeviceInfo.HardwareVersionTypes.Gen2:
                        case ToolControlSystem.DeviceInfo.HardwareVersionTypes.Gen3:
                        case ToolControlSystem.DeviceInfo.HardwareVersionTypes.Gen3b:
                            return true;
                        default:
                            return false;
                    }
                }
                catch (Exception e)
                {
                    Log.Write(Log.Type.Warning, $"Unexpectedly failed picking hardware type ... assuming non-legacy: {e}");
                    return false;
                }
            }

            Settings whiteStripSettings = null;

            if (File.Exists(SETTINGS_FILENAME))
            {
                try
                {
                    whiteStripSettings = XmlReaderSafe.ReadFromXmlFile<Settings>(SETTINGS_FILENAME);
                }
                catch (Exception e)
                {
                    // A file that exists but cannot be read aborts loading with a wrapped
                    // exception rather than falling back to defaults.
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.ReadXmlException,
                            ConditionLocations.WhiteStripFinder_LoadSettings,
                            e.Message),
                        null);
                }
            }

            bool isLegacyHardware = IsSerialNumberLegacyHardware();

            if (whiteStripSettings == null)
            {
                whiteStripSettings = new Settings {IsLegacyHardware = isLegacyHardware};

                Log.Write("Using default settings: " + whiteStripSettings.LogInfo());
            }
            else
            {
                Log.Write("Settings Override File Detected: " + whiteStripSettings.LogInfo());

                // An IsLegacyHardware value in the override file wins. Only a null value is filled
                // in from the serial number, and an error is logged when the two disagree.
                whiteStripSettings.IsLegacyHardware = whiteStripSettings.IsLegacyHardware ?? isLegacyHardware;
                if (!(whiteStripSettings.IsLegacyHardware == isLegacyHardware))
                {
                    Log.Write(Log.Type.Error, $"Overriding serial number hardware mode: {nameof(Settings.IsLegacyHardware)} = {whiteStripSettings.IsLegacyHardware}");
                }
            }

            return whiteStripSettings;
        }

        public int GetSuggestedExposure(int currentExposure)
        {
            // For example, an exposure of 100 becomes 108.
            return currentExposure + WHITE_STRIP_EXPOSURE_STEP;
        }
    }
}
