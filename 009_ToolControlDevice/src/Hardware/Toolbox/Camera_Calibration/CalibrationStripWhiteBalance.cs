using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// Computes per-channel white-balance gains from one raw Bayer image of the calibration strip.
    /// Everything runs in the constructor, so ColorGains and LogInfo are ready as soon as it
    /// returns.
    /// </summary>
    public class CalibrationStripWhiteBalance
    {
        //Same as used to find the center of the fids (avg of 1/3 and 2/3), used to calculate the color
        //gives a 2/3 margin from any fid
        private const double FID_RADIUS_PERCENT_TO_ANALYZE = 0.5;

        /// <summary>
        /// Hue is in the 0-6 sector form used by the HSL conversion below, and saturation is 0-1.
        /// Both feed LightnessToRedGreenBlue and the lightness limits in CalculateColorGains.
        /// </summary>
        private const double TARGET_HUE = 3.225;
        private const double TARGET_SAT = 0.1958;

        private CalibrationStripFinder mFinder;
        public RGB ColorGains { get; private set; }

        private StringBuilder mLogInfo = new StringBuilder();

        public CalibrationStripWhiteBalance(CalibrationStripFinder finder)
        {
            mFinder = finder;
            RGB stats = CalculateStats(finder);
            mLogInfo.Append("Stats: " + stats.LogInfo());
            ColorGains = CalculateColorGains(stats);
        }

        /// <summary>
        /// Get the average values of the pixels in the Red, Blue and 2 Green segments within the fids.
        /// </summary>
        private RGB CalculateStats(CalibrationStripFinder finder)
        {
            List<FidCandidate> fidsToAnalyze = finder.CalibrationStripSegment.SelectMany(c => c.Fids).ToList();
            // Example: with FidSpacing 30 the radius is 30 * 0.5 * (2/3) / 2 = 5 pixels around
            // each fid center.
            double radius = finder.FidSpacing * FID_RADIUS_PERCENT_TO_ANALYZE * (2.0 / 3.0) / 2;
            int redSum = 0, redCount = 0, grSum = 0, grCount = 0, blSum = 0, blCount = 0;
            foreach (FidCandidate fid in fidsToAnalyze)
            {
                int xMin = (int)Math.Floor(fid.Center.X - radius);
                int xMax = (int)Math.Ceiling(fid.Center.X + radius);
                int yMin = (int)Math.Floor(fid.Center.Y - radius);
                int yMax = (int)Math.Ceiling(fid.Center.Y + radius);
                for (int x = xMin; x <= xMax; x++)
                {
                    for (int y = yMin; y <= yMax; y++)
                    {
                        if (fid.Distance(x, y) <= radius)
                        {
                            // Row-major index into the raw buffer. The fid circles must lie fully
                            // inside the image, because this index is not bounds-checked.
                            int index = x + y * finder.Resolution.Width;
                            // Green1 and Green2 are pooled into one green average, so green gets
                            // about twice as many samples as red or blue.
                            switch (BayerIndices.GetPixelColor(y, x))
                            {
                                case BayerIndices.PixelColor.Red:
                                    redSum += finder.CalImage.ImageData_Raw[index];
                                    redCount++;
                                    break;
                                case BayerIndices.PixelColor.Green1:
                                case BayerIndices.PixelColor.Green2:
                                    grSum += finder.CalImage.ImageData_Raw[index];
                                    grCount++;
                                    break;
                                case BayerIndices.PixelColor.Blue:
                                    blSum += finder.CalImage.ImageData_Raw[index];
                                    blCount++;
                                    break;
                            }
                        }
                    }
                }
            }
            // Integer division truncates each average. If no pixel of some color falls inside any
            // fid circle, its count is zero and this throws DivideByZeroException.
            return new RGB(redSum / redCount, grSum / grCount, blSum / blCount);
        }

        private RGB CalculateColorGains(RGB stats)
        {
            // Lightness is computed the HSL way, as (max + min) / 2 of the channel averages scaled
            // to 0-1.
            double max = Math.Max(stats.Red, Math.Max(stats.Green, stats.Blue)) / 255.0;
            double min = Math.Min(stats.Red, Math.Min(stats.Green, stats.Blue)) / 255.0;
            double lightness = (max + min) / 2.0;
            //Get our target absolute values
            RGB target = LightnessToRedGreenBlue(lightness);
            //determine the facotrs to increase or decrease the stats to get them to a RGB values that maintains the Target Hue, Lightness

            //multiplied by the Gains will give us the color image values from the stats of our RAW cal strip image
            RGB gains = AdjustedRGBGainsFromAdjustedRGBValues(target, stats);
            // The first round keeps the measured lightness. The second round moves lightness so
            // the largest gain lands near the maxSensitivity cap.
            mLogInfo.Append($" Round 1: Lightness={lightness:0.00}; Target={target.LogInfo()} Gains={gains.LogInfo()}");

            //make sure our red and blue values are not affecting our lightness calc when we adjust the lightness.  We will also make sure that we scaled up
            //and down about the same.
            double maxSensitivity = 31.0;
            double goalLightness;
            // The "working color" is the channel with the largest gain. Its limits decide the goal
            // lightness, so that this channel reaches 31 and the others stay in range.
            if (gains.Red >= gains.Green && gains.Red >= gains.Blue)
            {//Red is the working color
                double adjustedRedSource = target.Red * maxSensitivity / gains.Red;
                double maxLightness = adjustedRedSource / (1.0 - TARGET_SAT);
                double minLightness = (adjustedRedSource + TARGET_SAT) / (1.0 + TARGET_SAT);

                goalLightness = Math.Min(maxLightness, minLightness);
            }
            else if (gains.Green >= gains.Blue)
            {//Green is the working color
                //What lightness will make our green access adjust to the absolute max (31) without overwhelming red or blue
                double adjustedGreenSource = target.Green * maxSensitivity / gains.Green;
                // This is the middle-channel fraction used in the HSL conversion, based on the
                // distance of TARGET_HUE from the nearest even sector.
                double sideBySideFactor = TARGET_SAT * 2.0 * (0.5 - Math.Abs(TARGET_HUE % 2.0 - 1.0));
                double maxLightness = adjustedGreenSource / (1.0 + sideBySideFactor);
                double minLightness = (adjustedGreenSource - sideBySideFactor) / (1.0 - sideBySideFactor);

                goalLightness = Math.Max(maxLightness, minLightness);
            }
            else
            {//Blue is the working color
                double adjustedBlueSource = target.Blue * maxSensitivity / gains.Blue;
                double maxLightness = adjustedBlueSource / (1.0 + TARGET_SAT);
                double minLightness = (adjustedBlueSource - TARGET_SAT) / (1.0 - TARGET_SAT);
                // Unlike the red branch and like the green branch, this branch takes the larger
                // of the two limits.
                goalLightness = Math.Max(maxLightness, minLightness);
            }

            target = LightnessToRedGreenBlue(goalLightness);
            gains = AdjustedRGBGainsFromAdjustedRGBValues(target, stats);
            mLogInfo.Append($" Round 2: Lightness={goalLightness:0.00}; Target={target.LogInfo()} Gains={gains.LogInfo()}");
            // Gains are rounded half away from zero and capped at 31. The cap only clips the top,
            // so a negative gain is not clamped here.
            return new RGB(
                (int)Math.Min(maxSensitivity, Math.Round(gains.Red, MidpointRounding.AwayFromZero)),
                (int)Math.Min(maxSensitivity, Math.Round(gains.Green, MidpointRounding.AwayFromZero)),
                (int)Math.Min(maxSensitivity, Math.Round(gains.Blue, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// Converts a lightness value (0-1) to an RGB representation of our target hue and saturation
        /// </summary>
        private RGB LightnessToRedGreenBlue(double lightness)
        {
            // This is the HSL to RGB conversion for one fixed hue sector. Hue 3.225 lies in sector
            // 3 (cyan to blue), which gives R = m, G = X + m and B = C + m.
            double chroma = (1 - Math.Abs((lightness * 2.0) - 1.0)) * TARGET_SAT;
            double temp = chroma * (1 - Math.Abs(TARGET_HUE % 2.0 - 1.0));
            double add = lightness - (chroma / 2.0);
            return new RGB(add, temp + add, chroma + add);
        }

        /// <summary>
        /// Gains scale linearly. The new gain equals the current analog gain times the ratio of the
        /// target value to the measured average, so doubling a target doubles that gain. A zero
        /// average in stats gives infinity or NaN here.
        /// </summary>
        private RGB AdjustedRGBGainsFromAdjustedRGBValues(RGB newRGB, RGB stats)
        {
            //First retrieve our stating points
            byte startingRedGain = mFinder.CalImage.RedGainAnalog;
            byte startingGreenGain = mFinder.CalImage.GreenGainAnalog;
            byte startingBlueGain = mFinder.CalImage.BlueGainAnalog;

            //We multiply the average by the gains to get targets
            //tr = ar * (sr/(sr + sg + sb)) * 3 * gr / 255
            //tg = ag * (sg/(sr + sg + sb)) * 3 * gg / 255
            //tb = ab * (sb/(sr + sg + sb)) * 3 * gb / 255
            //The factors cancel out since t is proportional to a (assuming fid locations and sensitivity does not change)
            double newRedGain = 255 * newRGB.Red / stats.Red;
            double newGreenGain = 255 * newRGB.Green / stats.Green;
            double newBlueGain = 255 * newRGB.Blue / stats.Blue;
            return new RGB(newRedGain * startingRedGain, newGreenGain * startingGreenGain, newBlueGain * startingBlueGain);
        }

        public string LogInfo()
        {
            return mLogInfo.ToString();
        }
    }

    public class RGB
    {
        public double Red, Green, Blue;
        public RGB(double r, double g, double b)
        {
            Red = r; Green = g; Blue = b;
        }
        public string LogInfo() { return $"R={Red:0.00}; G={Green:0.00}; B={Blue:0.00};"; }
    }
}
