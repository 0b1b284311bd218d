/*
 * Shows a foam-file match failure as an overlay. It takes the foam file's image, the captured
 * drawer bitmap and the error boundary rectangle from the exception, and exposes them as read-only
 * properties for binding. The drawer bitmap is copied into a frozen WPF BitmapSource before it is
 * exposed. ScaleFactor and OverlayOpacity are the only settable display values, starting at 1.0
 * and 0.5.
 */
using System;
using System.Drawing;
using ToolControlGUI;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlSystem.Enums;

namespace ToolControlDevice.OverlayControls
{
    public class FoamAlignmentErrorOverlayVM : ToolControlGUI.Shared.AbstractStandardDeviceOverlayVM
    {
        public FoamAlignmentErrorOverlayVM(
            FoamAlignmentException errorInfo,
            IDeviceInfo info
            )
            : base(
                  ToolControlSystem.LocalizedText.GUIStrings.FoamFileMatchError,
                  info)
        {
            // The cast throws InvalidCastException if the exception's FoamFile is not an
            // AbstractImageArray.
            this.FoamFileImage = ((AbstractImageArray)errorInfo.FoamFile)
                                    .GetImageSource();

            this.DrawerImage = Convert(errorInfo.DrawerImage);

            this.TargetOutline = errorInfo.ErrorBoundary;
        }

        private System.Windows.Media.Imaging.BitmapSource Convert(Bitmap bitmap)
        {
            // Pixels are read converted to 32-bit ARGB, whose memory layout matches WPF's Bgra32,
            // and handed over with the same stride.
            System.Drawing.Imaging.BitmapData data = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // Create must run before UnlockBits because Scan0 points into the locked bits. The
            // buffer length is stride times height: a 100×50 image at 4 bytes per pixel has a
            // stride of 400, so 20000 bytes.
            var image = System.Windows.Media.Imaging.BitmapSource.Create(
                data.Width,
                data.Height,
                bitmap.HorizontalResolution,
                bitmap.VerticalResolution,
                System.Windows.Media.PixelFormats.Bgra32,
                null,
                data.Scan0,
                data.Stride * data.Height,
                data.Stride);
            bitmap.UnlockBits(data);
            // Freezing makes the source immutable, so a view can use it from a thread other than
            // the one that built it.
            image.Freeze();

            return image;
        }

        #region Properties

        public System.Windows.Media.ImageSource FoamFileImage
        {
            get;
        }
        public System.Windows.Media.ImageSource DrawerImage
        {
            get;
        }
        /// <summary>
        /// System.Drawing.Rectangle is a struct, so this holds its own copy of the exception's
        /// ErrorBoundary.
        /// </summary>
        public Rectangle TargetOutline
        {
            get;
        }

        /// <summary>
        /// Change notification is raised on every set, even when the value is unchanged.
        /// </summary>
        public double ScaleFactor
        {
            get
            {
                return this.mScaleFactor;
            }
            set
            {
                this.mScaleFactor = value;
                this.OnPropertyChanged(nameof(ScaleFactor));
            }
        }
        public double OverlayOpacity
        {
            get
            {
                return this.mOverlayOpacity;
            }
            set
            {
                this.mOverlayOpacity = value;
                this.OnPropertyChanged(nameof(OverlayOpacity));
            }
        }
        #endregion Properties

        #region Fields
        private double mScaleFactor = 1.0;
        private double mOverlayOpacity = 0.5;
        #endregion Fields
    }
}
