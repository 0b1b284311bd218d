using System;
using System.Globalization;
using System.Windows.Media.Imaging;
using Common;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem.FileTransfer;

namespace ToolControlDevice.Hardware.Portal
{
    static class PortalImageSaver
    {
        /// <summary>
        /// Save an image to the archive directory for file transfer on next connect
        /// </summary>
        /// <param name="image">The image to save</param>
        /// <param name="deviceInfo">device info</param>
        /// <param name="timeStamp">The time for the image</param>
        /// <param name="imageQuality">Quality percentage 1 - 100 </param>
        /// <param name="title">Text for the title</param>
        /// <param name="generateFileTransferRequest">true to generate an outbound file transfer request after saving the file</param>
        internal static void SaveImage(BitmapSource image, IDeviceInfo deviceInfo, DateTime timeStamp, int imageQuality = 75, string title = null, bool generateFileTransferRequest = true)
        {

            // Subject records the save time, not timeStamp, formatted with invariant culture so it
            // is identical on any locale.
            var metaData = new BitmapMetadata("jpg")
            {
                ApplicationName = deviceInfo?.Device?.SerialNumber ?? "Undefined serial number", // The name of the application that created the image.
                Title = title ?? "Portal security camera", // The title of the image.
                Subject = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
            };
            // Unlike the metadata above, the file name reads deviceInfo.Device directly, so a null
            // deviceInfo or Device throws here.
            WebCamImageSaver.SaveImage(image, ArchiveImageFileOps.GetFileName(timeStamp, deviceInfo.Device.SerialNumber), timeStamp,
                deviceInfo, imageQuality, metaData, generateFileTransferRequest);
        }
    }
}
