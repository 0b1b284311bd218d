/*
 * Builds the archive-image transfer request for an image keyed by serial number, time stamp, tool
 * id and a file prefix that each subclass supplies. The constructor and RefreshIfRequired store
 * these keys, rebuild FileInfo through ArchiveImageFileOps.GetFileName and clear ImageSource.
 * Fetching and showing the image is left to the AbstractImageGetter base, and there is no default
 * image.
 */
using System;
using ToolControlGUI.Shared.Images;
using ToolControlSystem.Wcf;
using System.Windows.Media;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.History
{
    public abstract class AbstractTambourImageGetter : AbstractImageGetter
    {
        string mSerialNumber;
        DateTime mTimeStamp;
        int mToolId;

        /// <summary>
        /// The base constructor reads this through RefreshIfRequired before the subclass
        /// constructor body runs, so it must not depend on subclass fields set there.
        /// </summary>
        protected abstract string FilePrefix { get; }

        protected AbstractTambourImageGetter(string serialNumber, DateTime timeStamp, int toolId, IStreamingInfo streamInfo, string filePathOverride = null) : base(streamInfo, filePathOverride)
        {
            RefreshIfRequired(serialNumber, timeStamp, toolId);
        }

        protected override ImageSource DefaultImage => null;

        /// <summary>
        /// A null serial number leaves all state untouched and returns false. Any other value
        /// always rebuilds the request, even when the keys are unchanged, and returns true.
        /// </summary>
        public bool RefreshIfRequired(string serialNumber, DateTime timeStamp, int toolId)
        {
            if (serialNumber != null)
            {
                mSerialNumber = serialNumber;
                mTimeStamp = timeStamp;
                mToolId = toolId;
                RefreshFileTransferRequest();
                // Discards any image loaded for the previous keys.
                ImageSource = null;
                return true;
            }
            return false;
        }

        void RefreshFileTransferRequest()
        {
            if (mSerialNumber != null)
            {
                FileInfo = new WcfFileTransferRequest()
                {
                    Type = FileTypes.ArchiveImage,
                    FileName = ToolControlSystem.FileTransfer.ArchiveImageFileOps.GetFileName(mTimeStamp, mSerialNumber, mToolId, FilePrefix),
                    TimeStampTicks = mTimeStamp.Ticks,
                };
            }
        }
    }
}
