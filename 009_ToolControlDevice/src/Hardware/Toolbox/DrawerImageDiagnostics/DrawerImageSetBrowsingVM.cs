/*
 * Lets a user page through a fixed set of drawer images and export the whole set. Each image is
 * shown as a WPF bitmap with a drawer and open/closed caption. The constructor copies the set into
 * a list, then triggers the first display refresh. UpdateImage reads the current index kept by the
 * base browser and returns the drawer number, or -1. Saving opens a file picker whose callback
 * writes every image, with the calibration data, to the chosen directory.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using AndonLights;
using System.Windows.Threading;
using GuiShared;
using GuiShared.ViewModels;
using System.Windows.Media.Imaging;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlGUI;
using GuiShared.Device;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common;
using ToolControlSystem.LocalizedText;
using GuiShared.Device.Hardware;
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Toolbox.Camera_Calibration;
namespace ToolControlDevice.Hardware.Toolbox.DrawerImageDiagnostics
{
    public class DrawerImageSetBrowsingVM : AbstractDrawerImageBrowserVM
    {
        /// <summary>
        /// Filled once in the constructor and never null afterwards.
        /// </summary>
        private readonly List<DrawerImageData> mImageSet;
        private readonly CameraCalibrationData mCameraCalData;
        /// <summary>
        /// The title combines serial number, device name and the current UTC time in M/d/yyyy
        /// H:mm:ss form. A null imageSet counts as 0 images.
        /// </summary>
        public DrawerImageSetBrowsingVM(IDeviceInfo info, string serialNumber, string deviceName, IEnumerable<DrawerImageData> imageSet, CameraCalibrationData calData) :
            base(info, serialNumber + "/" + deviceName + " (" + DateTime.UtcNow.ToString(@"M/d/yyyy H:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + ")", imageSet?.Count() ?? 0, false, true)
        {
            mCameraCalData = calData;
            // With a count of zero the list is empty, so a null imageSet is never enumerated.
            if (mImageSetCount == 0)
            {//Defensive programming against null exceptions.
                mImageSet = new List<DrawerImageData>();
            }
            else
            {
                mImageSet = imageSet.ToList();
            }
            // Runs after mImageSet and mCameraCalData are assigned, because the refresh reads the
            // image list.
            UpdateImageAndRois();
        }
        /// <summary>
        /// Display current image and return drawer number.
        /// </summary>
        /// <returns>-1 if error, drawer number otherwise.</returns>
        protected override int UpdateImage()
        {
            // Stays -1 when the set is empty or when the error handler catches an exception.
            int result = -1;
            Info.ErrorHandlerFactory.Invoke(() =>
            {
                if (mCurrentImageIndex < 0 || mCurrentImageIndex >= mImageSetCount)
                {
                    // An empty set is a normal state and only logs. An out-of-range index on a
                    // non-empty set throws into the error handler.
                    if (mImageSetCount == 0)
                    {
                        Log.Write("Empty image set, nothing to show");
                        return;
                    }
                    else
                    {
                        Log.Write(Log.Type.Debug, $"Index out of range.  Index {mCurrentImageIndex} set count {mImageSetCount}");
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.SOFTWARE_OUT_OF_RANGE, ConditionLocations.UPDATE_TOOLBOX_DRAWER_IMAGE));
                    }
                }
                var image = mImageSet[mCurrentImageIndex];
                if (image.DecodedImage != null)
                {
                    UpdateUserText($"{GUIStrings.DrawerAbbrev} {image.Drawer} {(image.IsClosedImage ? GUIStrings.Close : GUIStrings.Open)}");
                    // The System.Drawing image is re-encoded as BMP in memory so that WPF can
                    // decode it.
                    using (var imageData = new MemoryStream())
                    {
                        image.DecodedImage.Save(imageData, ImageFormat.Bmp);
                        // Rewind so the decoder reads from the start of what Save just wrote.
                        imageData.Position = 0;
                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = imageData;
                        // OnLoad decodes during EndInit, so the stream can be disposed when the
                        // using block ends.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        // A frozen bitmap is read-only and can be used from threads other than the
                        // one that created it.
                        bitmapImage.Freeze();
                        DrawerImage = bitmapImage;
                    }
                }
                else
                {
                    // An image without decoded data shows an error caption and clears the display,
                    // but its drawer number is still returned.
                    UpdateUserText($"{GUIStrings.Error}: {GUIStrings.DrawerAbbrev} {image.Drawer} {(image.IsClosedImage ? GUIStrings.Close : GUIStrings.Open)}");
                    DrawerImage = null;
                }
                result = image.Drawer;
            }, ConditionLocations.UPDATE_TOOLBOX_DRAWER_IMAGE);
            return result;
        }
        protected override IEnumerable<WcfRoi> GetRois()
        {
            if (!mEnableDrawerRois)
            {
                // The ROI overlay is empty whenever drawer ROIs are disabled.
                return mNoRois;
            }
            return mDrawerRois;
        }
        protected override void SaveImageCommandExecute()
        {
            new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.Image, false, OnExportImagePathSelected, Info, GUIStrings.ArchiveImage)
                .Launch();
        }
        private void OnExportImagePathSelected(string path)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.SAVE_TOOLBOX_DRAWER_IMAGES, Info, () =>
            {
                Log.Write($"User selected to save {mImageSetCount} images to {path}");
                // A null path skips saving. Only the directory part of the chosen path is used,
                // and the timestamp passed is the time of saving.
                if (path != null)
                {
                    ArchiveImageSaver.SaveImageSet(mImageSet, mDeviceInfo, DateTime.UtcNow, mCameraCalData, directoryPathOverride: Path.GetDirectoryName(path));
                }
            });

        }
    }
}
