/*
 * Describes one archive image file by device serial number and time stamp, through a file transfer
 * request stored in the inherited FileInfo. The constructor and RefreshIfRequired both route
 * through RefreshFileTransferRequest.
 */
using System;
using System.Windows.Media;
using ToolControlGUI.Shared.Images;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.History
{
    public class PortalImageGetter : AbstractImageGetter
    {
        private string mSerialNumber;

        private DateTime mTimeStamp;

        protected override ImageSource DefaultImage => null;

        /// <summary>
        /// Allows for caching image getters for performance, refreshes the file transfer request and clears the cached image whenever a serial number is given
        /// </summary>
        /// <returns>True if the request was refreshed</returns>
        public bool RefreshIfRequired(string serialNumber, DateTime timeStamp)
        {
            if (serialNumber != null)
            {
                mSerialNumber = serialNumber;
                mTimeStamp = timeStamp;

                RefreshFileTransferRequest();
                ImageSource = null;
                return true;
            }

            return false;
        }

        private void RefreshFileTransferRequest()
        {
            if (mSerialNumber != null)
            {
                // The file name and the ticks both come from the same time stamp.
                FileInfo = new WcfFileTransferRequest
                {
                    Type = FileTypes.ArchiveImage,
                    FileName = ArchiveImageFileOps.GetFileName(mTimeStamp, mSerialNumber),
                    TimeStampTicks = mTimeStamp.Ticks,
                };
            }
        }

        public PortalImageGetter(string serialNumber, DateTime timeStamp, IStreamingInfo streamInfo,
            string filePathOverride = null) : base(streamInfo, filePathOverride)
        {
            // With a null serial number, FileInfo stays unset.
            RefreshIfRequired(serialNumber, timeStamp);
        }
    }
}
