/*
 * Builds the archive-image transfer request for a verification capture, keyed by serial number,
 * time stamp, tool id and verification id. It clears the cached ImageSource each time the keys are
 * set and leaves fetching to the AbstractImageGetter base, with no default image.
 */
using ToolControlGUI.Shared.Images;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System;
using System.Windows.Media;

namespace ToolControlGUI.History
{
    public class VerificationImageCaptureGetter : AbstractImageGetter
    {
        int mToolId;
        int mVerificationId;

        string mSerialNumber;
        DateTime mTimeStamp;

        protected override ImageSource DefaultImage => null;

        /// <summary>
        /// A null serial number keeps the previous keys and request and returns false. Any other
        /// value always rebuilds the request, even when nothing changed, and returns true.
        /// </summary>
        public bool RefreshIfRequired(string serialNumber, DateTime timeStamp, int toolId, int verificationId)
        {
            if (serialNumber != null)
            {
                mSerialNumber = serialNumber;
                mTimeStamp = timeStamp;
                mToolId = toolId;
                mVerificationId = verificationId;
                RefreshFileTransferRequest();
                ImageSource = null;
                return true;
            }
            return false;
        }

        void RefreshFileTransferRequest()
        {
            if (mSerialNumber != null)
            {
                // The time stamp is sent both inside the file name and as raw ticks.
                FileInfo = new WcfFileTransferRequest()
                {
                    Type = FileTypes.ArchiveImage,
                    FileName = ToolControlSystem.FileTransfer.ArchiveImageFileOps.GetFileName(mTimeStamp, mSerialNumber, mToolId, mVerificationId),
                    TimeStampTicks = mTimeStamp.Ticks,
                };
            }
        }

        /// <summary>
        /// If the serial number is null, the constructor sets no request of its own.
        /// </summary>
        public VerificationImageCaptureGetter(string serialNumber, DateTime timeStamp, int toolId, int verificationId, IStreamingInfo streamInfo, string filePathOverride = null) : base(streamInfo, filePathOverride)
        {
            RefreshIfRequired(serialNumber, timeStamp, toolId, verificationId);
        }
    }
}
