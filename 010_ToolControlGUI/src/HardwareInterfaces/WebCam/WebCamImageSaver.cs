using Database;
using Database.Update;
using GuiShared;
using System;
using System.IO;
using System.Windows.Media.Imaging;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    /// <summary>
    /// Writes captured images as JPEG files into the file-type cache folder and optionally queues
    /// them for upload.
    /// </summary>
    public static class WebCamImageSaver
    {
        /// <summary>
        /// Saves webcam image captured by user to application image cache and generates file transfer request
        /// to send webcam file back to customer service.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="timeStamp"></param>
        /// <returns>WCF file transfer object for this webcam image</returns>
        public static WcfFileTransferRequest SaveImage(BitmapSource image, string fileName, DateTime timeStamp, IDisplayManagerInfo info,
            int imageQuality = 75, BitmapMetadata metaData = null, bool generateFileTransferRequest = true)
        {
            // The request both locates the target path through FileTypesLocator and, when enabled,
            // is stored in the database so the file is queued for upload.
            WcfFileTransferRequest fileTransferRequest = new WcfFileTransferRequest()
            {
                Type = FileTypes.ArchiveImage,
                FileName = fileName,
                DownloadFromService = false,
                TimeStampTicks = timeStamp.Ticks
            };

            FileTypesLocator fileTypesLocator = new FileTypesLocator(fileTransferRequest);

            if (!Directory.Exists(fileTypesLocator.Directory))
            {
                Directory.CreateDirectory(fileTypesLocator.Directory);
            }

            // FileMode.Create overwrites an existing file with the same name.
            using (FileStream fileStream = new FileStream(fileTypesLocator.FullPath, FileMode.Create))
            {
                var jpgEncoder = new JpegBitmapEncoder();
                // Quality runs from 1 to 100; the default is 75.
                jpgEncoder.QualityLevel = imageQuality;

                BitmapFrame bitmapFrame = BitmapFrame.Create(image, null, metaData, null);

                jpgEncoder.Frames.Add(bitmapFrame);
                jpgEncoder.Save(fileStream);
            }

            if (generateFileTransferRequest)
            {
                //create a file transfer request in the instruments DB
                using (var cmd = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    cmd.Open();
                    FileTransferRequestDb dbFileTransferRequest = new FileTransferRequestDb(cmd);
                    dbFileTransferRequest.Add(fileTransferRequest);
                }
            }

            return fileTransferRequest;
        }
    }
}
