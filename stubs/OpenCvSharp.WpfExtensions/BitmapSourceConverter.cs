// Stand-in for OpenCvSharp.WpfExtensions.BitmapSourceConverter (called members only): copies an
// 8-bit Mat (gray, BGR or BGRA) into a WPF BitmapSource.
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenCvSharp.WpfExtensions
{
    public static class BitmapSourceConverter
    {
        public static BitmapSource ToBitmapSource(this Mat src)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            if (src.Depth() != MatType.CV_8U)
                throw new ArgumentException("Only 8-bit images are supported", nameof(src));

            PixelFormat format;
            switch (src.Channels())
            {
                case 1: format = PixelFormats.Gray8; break;
                case 3: format = PixelFormats.Bgr24; break;
                case 4: format = PixelFormats.Bgra32; break;
                default: throw new ArgumentException("Unsupported number of channels: " + src.Channels(), nameof(src));
            }

            int stride = (int)src.Step();
            return BitmapSource.Create(src.Width, src.Height, 96, 96, format, null, src.Data, stride * src.Height, stride);
        }
    }
}
