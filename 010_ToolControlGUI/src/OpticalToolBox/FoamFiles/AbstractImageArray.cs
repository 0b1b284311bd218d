/*
 * Turns a Width × Height pixel array into a 32-bit RGB bitmap, either written to a file or decoded
 * into a frozen WPF image source. Derived classes supply the pixels by overriding GetArgbPixels.
 * Both output paths copy that array into a locked GDI+ bitmap in the same way.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    public abstract class AbstractImageArray
    {
        #region Constructor

        protected AbstractImageArray(int width, int height)
        {
            Width = width;
            Height = height;
        }

        #endregion Constructor

        #region Members

        public virtual int Width { get; }

        public virtual int Height { get; }

        #endregion Members

        #region Methods

        /// <summary>
        /// The base version returns Width * Height zero pixels, so a class that doesn't override it
        /// gets a blank image. Overrides must return at least Width * Height values, because the
        /// callers copy exactly that many.
        /// </summary>
        protected virtual int[] GetArgbPixels()
        {
            return new int[Width * Height];
        }

        #endregion Methods

        #region Saving

        public void SaveAsBitmap(string filePath)
        {
            using (var bitmap = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            {
                var bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                var pNative = bitmapData.Scan0;
                // Copies one int per pixel from Scan0 onward. This fits because each 32bpp row is
                // Width * 4 bytes, so the rows have no padding between them.
                Marshal.Copy(GetArgbPixels(), 0, pNative, Width * Height);
                bitmap.UnlockBits(bitmapData);
                bitmap.Save(filePath);
            }
        }        

        public ImageSource GetImageSource()
        {
            var image = new BitmapImage();

            // https://stackoverflow.com/questions/961446/draw-bitmap-in-memory-without-saving
            using (var ms = new MemoryStream())
            {
                using (var bitmap = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
                {
                    var bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                    var pNative = bitmapData.Scan0;
                    Marshal.Copy(GetArgbPixels(), 0, pNative, Width * Height);
                    bitmap.UnlockBits(bitmapData);
                    bitmap.Save(ms, ImageFormat.Bmp);
                }

                // https://stackoverflow.com/questions/4365923/outofmemoryexception-knowing-i-have-just-streamed-an-image
                ms.Seek(0, SeekOrigin.Begin);
                image.BeginInit();
                // OnLoad makes EndInit read the whole stream at once, which is why the stream can
                // be closed afterwards. Freeze lets the returned image be used from other threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                image.StreamSource = ms;
                image.EndInit();
                image.Freeze();

                ms.Close();
            }

            return image;
        }

        #endregion Saving
    }
}
