/*
 * Base view model for overlays that show a raw pixel image, with an optional footer that refreshes
 * itself. Subclasses pass an int array of pixels and a resolution to LoadImageSource. It writes
 * the pixels into a 32bpp bitmap, encodes that to an in-memory BMP, decodes it into a frozen
 * BitmapImage and publishes it through ImageSource. ImageCommand copies the current image to the
 * clipboard unless a subclass overrides its execute or can-execute methods. When showIdAndTime is
 * true, a timer rewrites Footer every 5000 ms until OnFinished disposes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolControlSystem.LocalizedText;
using GuiShared;
using GuiShared.ViewModels;
using Common.Timers;
using ToolControlSystem.Enums;
using ToolControlOperations;
using Size = System.Drawing.Size;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace ToolControlGUI.Shared.Images
{
    public abstract class AbstractImageOverlayVM: AbstractStandardDeviceOverlayVM
    {

        /// <summary>
        /// Subclasses that assign this field directly skip the ImageSource change notification.
        /// </summary>
        protected BitmapImage mImageSource;
        public BitmapImage ImageSource
        {
            get
            {
                return mImageSource;
            }
            protected set
            {
                mImageSource = value;
                OnPropertyChanged(nameof(ImageSource));
            }
        }

        /// <summary>
        /// Created in the constructor. Its view groups the items by their "Grouping" property.
        /// </summary>
        protected ObservableCollectionRange<ScreenObjectSelectorDisplay> mButtonChoices;

        /// <summary>
        /// Set by LoadImageSource before the image is published, and it raises no change
        /// notification.
        /// </summary>
        public Size ImageSourceResolution { get; private set; }

        public ICollectionView ButtonChoicesCollectionView { get; private set; }

        public ICommand ImageCommand { get; }

        private bool mSupportsRoiSelect;
        public bool SupportsRoiSelect
        {
            get
            {
                return mSupportsRoiSelect;
            }
            set
            {
                mSupportsRoiSelect = value;
                OnPropertyChanged(nameof(SupportsRoiSelect));
            }
        }

        private string mRoiSelectMessage = String.Empty;
        public string RoiSelectMessage 
        { 
            get { return mRoiSelectMessage; }
            set 
            { 
                mRoiSelectMessage = value;
                OnPropertyChanged(nameof(RoiSelectMessage));
            }
        }

        /// <summary>
        /// The default does nothing. Subclasses that support selecting a region override it to
        /// receive the rectangle.
        /// </summary>
        public virtual void SetSelectedRoi(Rectangle roi) { }

        protected AbstractImageOverlayVM(string titleText, IDisplayManagerInfo info, bool showIdAndTime = true)
            : base(titleText, info)
        {
            // Both delegates call virtual methods, so subclasses decide what the image command
            // does and when it is enabled.
            ImageCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ExceptionOccurredAndScreenDeactivated, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = (x) => ImageCommandCanExecute(),
                ExecuteDelegate = (x) => ImageCommandExecute(),
            };

            // The collection and its grouped default view are built through the UI-thread helper,
            // because a collection view is tied to the dispatcher of the thread that creates it.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mButtonChoices = new ObservableCollectionRange<ScreenObjectSelectorDisplay>();
                ButtonChoicesCollectionView = CollectionViewSource.GetDefaultView(mButtonChoices);
                var groupDescription = new PropertyGroupDescription("Grouping");
                ButtonChoicesCollectionView.GroupDescriptions.Add(groupDescription);
            });

            if (showIdAndTime)
            {                
                // Footer is refreshed every 5000 ms from info.IdAndTimeStamp(). When showIdAndTime
                // is false the timer field stays null and Footer changes only through its setter.
                mFooterRefreshTimer = new RepeatingTimer(() => Footer = info.IdAndTimeStamp(), 5000);
                mFooterRefreshTimer.Start();
            }

        }

        protected override void OnFinished()
        {
            // The null-conditional covers overlays that never created the timer. The timer is
            // stopped before the base class finishes.
            mFooterRefreshTimer?.Dispose();
            mFooterRefreshTimer = null;
            base.OnFinished();
        }

        /// <summary>
        /// Each int is one pixel in row-major order. Format32bppRgb rows need no padding, so the
        /// stride is Width*4 bytes and the array maps straight onto the buffer. For example,
        /// 640x480 takes 307200 ints.
        /// </summary>
        protected void LoadImageSource(int[] imageData, Size resolution)
        {
            var newImageSource = new BitmapImage();
            ImageSourceResolution = resolution;

            using (var bitmapStream = new MemoryStream())
            {
                using (var bitmap = new Bitmap(resolution.Width, resolution.Height, PixelFormat.Format32bppRgb))
                {
                    var bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                    IntPtr pointer = bitmapData.Scan0;
                    Marshal.Copy(imageData, 0, pointer, imageData.Length);
                    bitmap.UnlockBits(bitmapData);

                    // The bitmap is encoded as a BMP so that WPF's BitmapImage can decode it from
                    // the stream.
                    bitmap.Save(bitmapStream, ImageFormat.Bmp);
                }

                // Save leaves the stream position at the end, so it must be rewound before
                // decoding.
                bitmapStream.Seek(0, SeekOrigin.Begin);
                newImageSource.BeginInit();
                // OnLoad reads the whole stream during EndInit, which allows the stream to be
                // closed afterwards. Freeze lets the image be used from other threads.
                newImageSource.CacheOption = BitmapCacheOption.OnLoad;
                newImageSource.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                newImageSource.StreamSource = bitmapStream;
                newImageSource.EndInit();
                newImageSource.Freeze();
                bitmapStream.Close();
            }

            // The new image is published through the error handler, under the same condition and
            // handler type as ImageCommand.
            Info.ErrorHandlerFactory.Invoke(() => { ImageSource = newImageSource; }, ConditionLocations.ExceptionOccurredAndScreenDeactivated, HandlerType.DisplayOverlay_UI);
        }

        protected virtual void ImageCommandExecute()
        {
            Clipboard.SetImage(ImageSource);
        }

        protected virtual bool ImageCommandCanExecute()
        {
            return true;
        }

        private string mDetails;
        public string Details
        {
            get
            {
                return mDetails;
            }
            set
            {
                mDetails = value;
                OnPropertyChanged(nameof(Details));
            }
        }

        private string mFooter;
        public string Footer
        {
            get
            {
                return mFooter;
            }
            set
            {
                mFooter = value;
                OnPropertyChanged(nameof(Footer));
            }
        }

        /// <summary>
        /// Created in the constructor only when showIdAndTime is true, and released in OnFinished.
        /// </summary>
        RepeatingTimer mFooterRefreshTimer;
    }
}
