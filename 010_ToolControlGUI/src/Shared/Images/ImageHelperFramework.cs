/*
 * Static helpers that decode a stream into a frozen BitmapImage, or read only an image's pixel
 * dimensions.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using GuiShared;
using ToolControlGUI.WpfResources.Converters;

namespace ToolControlGUI.Shared.Images
{
    public class ImageHelperFramework
    {
        /// <summary>
        /// A decode size of 0 leaves that dimension unset, so the image decodes at its native size.
        /// Setting only one dimension keeps the aspect ratio.
        /// </summary>
        public static BitmapImage StreamToBitmap(Stream theStream, int decodeWidthOverride = default(int), int decodeHeightOverride = default(int))
        {
            // Rewinding needs a seekable stream. OnLoad reads the stream fully during EndInit.
            theStream.Seek(0, SeekOrigin.Begin);
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.DecodePixelWidth = decodeWidthOverride;
            bi.DecodePixelHeight = decodeHeightOverride;
            bi.StreamSource = theStream;
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            bi.EndInit();
            bi.Freeze();
            return bi;
        }

        public static (int Width, int Height) GetImageSizeWithoutFullLoad(Stream theStream)
        {
            // DelayCreation reads only the header to get the size. The stream position is not
            // restored.
            var decoder = BitmapFrame.Create(theStream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            return (decoder.PixelWidth, decoder.PixelHeight);
        }
    }
}
