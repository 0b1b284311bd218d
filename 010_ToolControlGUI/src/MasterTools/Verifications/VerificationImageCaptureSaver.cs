/*
 * Saves a captured verification image as a JPEG with embedded metadata and returns the file
 * transfer request produced by WebCamImageSaver. The file name is built from the timestamp, device
 * serial number, tool id and verification id.
 */
using System;
using System.Windows.Media.Imaging;
using System.Globalization;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    internal static class VerificationImageCaptureSaver
    {
        internal static WcfFileTransferRequest SaveImage(
            BitmapSource image, int toolId, int verificationId, IDisplayManagerInfo info, DateTime timeStamp, 
            string deviceSerialNumber, int imageQuality = 75, string title = null, bool generateFileTransferRequest = true)
        {
            // generate metadata information to be embedded in image file
            BitmapMetadata metadata = new BitmapMetadata("jpg");
            metadata.ApplicationName = deviceSerialNumber ?? "Undefined serial number";
            metadata.Title = title ?? $"Verification Image Capture: tid {toolId} vid {verificationId}";
            // The subject records when the metadata was built, as local time in a fixed invariant
            // MM/dd/yyyy HH:mm:ss format.
            metadata.Subject = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            string fileName = ArchiveImageFileOps.GetFileName(timeStamp, deviceSerialNumber, toolId, verificationId);
            return WebCamImageSaver.SaveImage(image, fileName, timeStamp, info, imageQuality, metadata, generateFileTransferRequest);
        }
    }
}
