/*
 * Tags a tambour camera image with JPEG metadata and passes it to WebCamImageSaver under an
 * archive file name built from the time stamp, serial number, tool id and mode.
 */
using System;
using System.Windows.Media.Imaging;
using GuiShared;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    internal static class TambourImageSaver
    {
        internal static void SaveImage(BitmapSource image, int toolId, TambourImageModes mode, IDeviceInfo deviceInfo, DateTime timeStamp, 
            int imageQuality = 75, string title = null, bool generateFileTransferRequest = true)
        {
            var metadata = new BitmapMetadata("jpg");
            // A missing device or serial number only affects this tag; the file name below
            // dereferences deviceInfo.Device directly.
            metadata.ApplicationName = deviceInfo?.Device?.SerialNumber ?? "Undefined serial number";
            metadata.Title = title ?? "Tambour camera";
            // Subject records the moment of saving, while timeStamp drives the file name and the
            // save call.
            metadata.Subject = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            // Stores both the numeric and named mode, as "Mode = (n) Name".
            metadata.Comment = $"Mode = ({(int)mode}) {mode}";

            var filename = ArchiveImageFileOps.GetFileName(timeStamp, deviceInfo.Device.SerialNumber, toolId, mode);
            WebCamImageSaver.SaveImage(image, filename, timeStamp, deviceInfo, imageQuality, metadata, generateFileTransferRequest);
        }   
    }
}
