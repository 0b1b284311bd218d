using System;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    //RGB Values define the color in terms of the intensity of the three colors
    //      red       green      blue
    //color r         g          b   (read from a 32 bit ARGB int)
    
    // Hue,Chroma,Intensity Values Define the color in a 3 dimentional color space
    // Ref: https://en.wikipedia.org/wiki/HCL_color_space
    //      hue (0 to 255)    chroma                    intensity
    //color e                 d (0 to MAX based on i)   f (0-255, white = 255)
    //colorValidity (True or false base on the color values and rgb space.)
    public struct PixelHCI
    {
        public const int FULL_RANGE_HUE = 256;
        public bool IsValid;
        public byte Hue, Chroma, Intensity;

        public PixelHCI(byte hue, byte chroma, byte intensity, bool isValid)
        {
            Hue = hue;
            Chroma = chroma; 
            Intensity = intensity; 
            IsValid = isValid;
        }

        /// <summary>
        /// Channels are taken from bits 16-23, 8-15 and 0-7, so the alpha byte is ignored.
        /// </summary>
        public PixelHCI(int argbPixel)
        {
            
            int r, g, b;
            r = (argbPixel & 0x00ff0000) >> 16;
            g = (argbPixel & 0x0000ff00) >> 8;
            b = (argbPixel & 0x000000ff);
            byte d, e, f;
            bool isValid;
            // A pixel with any channel at zero is marked invalid and gets all-zero values, so pure
            // black and fully saturated primaries never reach the hue statistics.
            if (r > 0 && g > 0 && b > 0)
            {
                isValid = true;
                if (r >= Math.Max(g, b))
                {
                    // Chroma is max minus min channel, e.g. r=200, g=100, b=50 gives 150.
                    d = (byte)(r - Math.Min(g, b));
                    if (d > 0)
                    {
                        // Hue is scaled to 0..255 rather than degrees; each sixth of the wheel
                        // spans about 42.7 units. For r=200, g=100, b=50: (50/150)*256/6 = 14.
                        int huePreAdjust = (int)((g - b)/ (double)d * FULL_RANGE_HUE / 6);
                        if(huePreAdjust >= 0)
                        {
                            e = (byte)(huePreAdjust);
                        }else
                        {
                            // Red-dominant pixels with b > g give a negative hue, which is wrapped
                            // up by 256 so the result stays within a byte.
                            e = (byte)(huePreAdjust + FULL_RANGE_HUE);
                        }
                    }
                    else
                    {
                        d = e = 0;
                    }
                }
                else if (g >= Math.Max(r, b))
                {
                    d = (byte)(g - Math.Min(r, b));
                    if (d > 0)
                    {
                        // The +2 offset places green-dominant hues in the second third of the
                        // 0..255 range, around 85.
                        e = (byte)((((double)b - r)/d + 2) * FULL_RANGE_HUE / 6);
                    }
                    else
                    {
                        d = e = 0;
                    }
                }
                else if (b >= Math.Max(r, g))
                {
                    d = (byte)(b - Math.Min(r, g));
                    if (d > 0)
                    {
                        // The +4 offset places blue-dominant hues around 170. A value of exactly 6
                        // sixths would be 256 and wrap to 0 in the byte cast.
                        e = (byte)((((double)r - g) / d + 4) * FULL_RANGE_HUE / 6);
                    }
                    else
                    {
                        d = e = 0;
                    }
                }
                else
                {
                    d = e = 0;
                }
                // Intensity is the plain channel mean, e.g. (200+100+50)/3 = 116.
                f = (byte)((r + g + b) / 3);
            }
            else
            {
                isValid = false;
                d = e = f = 0;
            }

            Hue = e;
            Chroma = d;
            Intensity = f;
            IsValid = isValid;
        }
    }

}
