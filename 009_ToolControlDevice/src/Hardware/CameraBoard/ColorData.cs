/*
 * Holds one color of a tool signature: a percent plus hue, saturation and intensity, each in byte
 * range. It is built from four payload bytes or from a comma-separated log string, and it is
 * serialised only as the compact "V" array in the order Percent, Hue, Saturation, Intensity.
 * ToBrush turns the HSL values into a frozen WPF brush.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Newtonsoft.Json;

namespace ToolControlDevice.Hardware.CameraBoard
{


    public class ColorData
    {
        /// <summary>
        /// The four fields are hidden from JSON; only Values is written, under the name "V".
        /// </summary>
        [JsonIgnore]
        public int Hue;
        /// <summary>
        /// Hue runs 0..127 and the max value is NUM_HUES - 1, so 127 maps to a full 360 degrees in
        /// ToBrush; saturation and intensity scale to 0..1 the same way.
        /// </summary>
        public const int NUM_HUES = 128;
        private const double HUE_MAX_VALUE = NUM_HUES - 1.0;

        [JsonIgnore]
        public int Saturation;
        public const int NUM_SATURATIONS = 32;
        private const double SATURATION_MAX_VALUE = NUM_SATURATIONS - 1.0;

        [JsonIgnore]
        public int Intensity;
        public const int NUM_INTENSITIES = 256;
        private const double INTENSITY_MAX_VALUE = NUM_INTENSITIES - 1.0;

        [JsonIgnore]
        public int Percent;
        public const double PERCENT_MAX_VALUE = 255.0;


        [JsonProperty("V")]
        public int[] Values
        {
            // A new array is returned on each get, so changing it leaves this object unchanged.
            get { return new int[] { Percent, Hue, Saturation, Intensity }; }
            // The setter needs at least four elements and reads them by position; a shorter array
            // throws.
            set
            {
                Percent = value[0];
                Hue = value[1];
                Saturation = value[2];
                Intensity = value[3];
            }
        }

        public static IEnumerable<ColorData> ParseSignatureColors(string signatureColors, int maxColors)
        {
            // Evaluation is lazy, so parsing and its exceptions happen when the result is
            // enumerated. An empty piece, such as one after a trailing ';', throws if it falls
            // within maxColors.
            return signatureColors.Split(new char[] {';'}).Take(maxColors).Select(c => new ColorData(c));
        }

        [JsonConstructor]
        public ColorData(byte hue, byte saturation, byte intensity, byte percent)
        {
            Hue = hue;
            Saturation = saturation;
            Intensity = intensity;
            Percent = percent;
        }

        public ColorData(string stringFromLog)
        {
            // Expects "percent,hue,saturation,intensity". Each part must parse as a byte 0..255,
            // and fewer than four parts throws.
            string[] split = stringFromLog.Split(new char[] {','});
            Hue = byte.Parse(split[1]);
            Saturation = byte.Parse(split[2]);
            Intensity = byte.Parse(split[3]);
            Percent = byte.Parse(split[0]);
        }

        /// <summary>
        /// Standard HSL-to-RGB: chroma c, second component x, and offset m added in LtoP. Example:
        /// Hue 0, Saturation 31, Intensity 128 gives h=0, s=1, l≈0.502, c≈0.996, x=0, m≈0.004,
        /// which is RGB 255, 1, 1.
        /// </summary>
        public Brush ToBrush()
        {
            // HSL
            double h = 360 * Hue / HUE_MAX_VALUE;
            double s = Saturation / SATURATION_MAX_VALUE;
            double l = Intensity / INTENSITY_MAX_VALUE;

            double c = (1 - System.Math.Abs(2.0 * l - 1)) * s;
            double x = c * (1 - System.Math.Abs((h / 60) % 2 - 1));

            // convert prime to byte
            byte LtoP(double primeValue)
            {
                double m = l - c / 2.0;
                // m is never negative here, and Min caps the rounded value at 255 before the byte
                // cast.
                return (byte) (System.Math.Min(255.0, System.Math.Round((primeValue + m)* 255)));
            }


            double redPrime, greenPrime, bluePrime;
            if (h < 60)
            {
                redPrime = c;
                greenPrime = x;
                bluePrime = 0;
            }
            else if (h < 120)
            {
                redPrime = x;
                greenPrime = c;
                bluePrime = 0;
            }
            else if (h < 180)
            {
                redPrime = 0;
                greenPrime = c;
                bluePrime = x;
            }
            else if (h < 240)
            {
                redPrime = 0;
                greenPrime = x;
                bluePrime = c;
            }
            else if (h < 300)
            {
                redPrime = x;
                greenPrime = 0;
                bluePrime = c;
            }
            else
            {
                redPrime = c;
                greenPrime = 0;
                bluePrime = x;
            }

            var fini = new SolidColorBrush(Color.FromArgb(255, LtoP(redPrime), LtoP(greenPrime), LtoP(bluePrime)));
            // Freezing makes the brush immutable, so it can be shared across threads.
            fini.Freeze();
            return fini;
        }

        public string LogInfo()
        {
            // The fields are space-separated with fixed widths and end in "; " so entries can be
            // joined; this is not the comma format that the string constructor parses.
            return $"{Percent,3} {Hue,2} {Saturation,2} {Intensity,2}; ";
        }
    }

}
