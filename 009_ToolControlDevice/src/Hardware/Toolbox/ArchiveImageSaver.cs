/*
 * Saves a set of drawer camera images as JPEG archive files and registers each saved file for
 * transfer. For each image with decoded data, SaveImageSet builds a transfer request and takes the
 * target file name and directory from it. It then stamps description and calibration tags onto the
 * image through AttachMetaDataToImage and writes the JPEG. It records the request in the database
 * unless a directory override is given. Images without decoded data are logged as errors and
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using GuiShared;
using Common;
using Database;
using Database.Update;

namespace ToolControlDevice.Hardware.Toolbox
{
    public static class ArchiveImageSaver
    {
        /// <summary>
        /// PropertyItem has no public constructor, so one uninitialized instance is created and
        /// reused as a template. Every tag block below sets Id, Type, Value and Len before calling
        /// SetPropertyItem, so nothing from a previous tag carries over.
        /// </summary>
        static readonly PropertyItem mPropertyItemTemplate
            = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));


        /// <summary>
        /// imageQualityOverride is typically only used for testing (range: 1-100)
        /// </summary>
        /// <returns>the number of image files that were successfully saved</returns>
        public static int SaveImageSet(IEnumerable<DrawerImageData> imageSet, IDeviceInfo deviceInfo, DateTime timeStamp,
            CameraCalibrationData calData, int? imageQualityOverride = null, string directoryPathOverride = null)
        {
            var encoderParameters = new EncoderParameters(1);
            // A non-null override takes precedence over the configured ArchiveImageQuality.
            var requestedJpegQuality = imageQualityOverride ?? deviceInfo.DeviceConfig.ArchiveImageQuality;
            encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, requestedJpegQuality);

            // First throws if the system has no JPEG encoder, which aborts the whole set before
            // any file is written.
            var imageCodecInfo = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);

            var okCount = 0;
            foreach (var image in imageSet)
            {
                if (image.DecodedImage != null)
                {
                    var request = new WcfFileTransferRequest
                    {
                        Type = FileTypes.ArchiveImage,
                        FileName = ArchiveImageFileOps.GetFileName(timeStamp, deviceInfo.Device.SerialNumber, image.Drawer, image.IsClosedImage),
                        DownloadFromService = false,
                        TimeStampTicks = timeStamp.Ticks
                    };
                    var locator = new FileTypesLocator(request, null, false);
                    // The override replaces only the directory; the file name still comes from the
                    // locator.
                    var dirPath = directoryPathOverride ?? locator.Directory;

                    if (!Directory.Exists(dirPath))
                        Directory.CreateDirectory(dirPath);

                    // Metadata must be attached before Save so the tags end up in the written
                    // JPEG.
                    AttachMetaDataToImage(image, deviceInfo, calData);

                    image.DecodedImage.Save(Path.Combine(dirPath, locator.FileName), imageCodecInfo, encoderParameters);

                    // With a directory override, the file is written but no transfer request is
                    // stored.
                    if (directoryPathOverride == null)
                    {
                        using (var connection = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
                        {
                            connection.Open();
                            var fileTransferDb = new FileTransferRequestDb(connection);
                            fileTransferDb.Add(request);
                        }
                    }

                    ++okCount;
                }
                else
                {
                    // Null images are not counted; they are reported both to the database event
                    // log and to the local log.
                    var msg = $"Failed to save {(image.IsClosedImage ? "closed" : "open")} image for drawer {image.Drawer}" +
                              ": decodedImage was null";
                    deviceInfo.SaveEventLogToDatabase(
                        SystemLogBuilder.DeviceError(deviceInfo.EventInfo, msg));
                    Log.Write(Log.Type.Error, msg);
                }
            }
            // For example, four images with one null DecodedImage return 3.
            return okCount;
        }

        private static void AttachMetaDataToImage(DrawerImageData image, IDeviceInfo deviceInfo, CameraCalibrationData calData)
        {
            mPropertyItemTemplate.Id = 0x010e;                       //Exif.Photo.ImageDescription
            // Type 2 is an ASCII string; the trailing \0 terminator is counted in Len, so serial
            // A1, drawer 3, closed gives "A1 drawer 3 closed\0" with Len 19.
            mPropertyItemTemplate.Type = 2;
            mPropertyItemTemplate.Value
                = Encoding.UTF8.GetBytes(String.Format("{0} drawer {1} {2}\0", deviceInfo.Device.SerialNumber,
                    image.Drawer, image.IsClosedImage ? "closed" : "open"));
            mPropertyItemTemplate.Len = mPropertyItemTemplate.Value.Length;
            image.DecodedImage.SetPropertyItem(mPropertyItemTemplate);

            if (calData != null)
            {
                // Drawers are numbered from 1, so drawer 1 reads index 0.
                var fid = calData.DrawerCalData[image.Drawer - 1].FidSpacingInPixels;
                var fidf = fid;
                mPropertyItemTemplate.Id = 0x9286;
                mPropertyItemTemplate.Type = 2;
                // The value is formatted with three decimals in the current culture, so 12.3456
                // becomes "12.346\0", 7 bytes.
                mPropertyItemTemplate.Value = Encoding.UTF8.GetBytes(String.Format("{0:0.000}\0", fidf));
                mPropertyItemTemplate.Len = mPropertyItemTemplate.Value.Length;
                image.DecodedImage.SetPropertyItem(mPropertyItemTemplate);

                mPropertyItemTemplate.Id = 0x0002;
                // Type 1 stores the raw bytes from BitConverter rather than text.
                mPropertyItemTemplate.Type = 1;
                mPropertyItemTemplate.Value = BitConverter.GetBytes(fid);
                mPropertyItemTemplate.Len = mPropertyItemTemplate.Value.Length;
                image.DecodedImage.SetPropertyItem(mPropertyItemTemplate);
            }
        }
    }

}
