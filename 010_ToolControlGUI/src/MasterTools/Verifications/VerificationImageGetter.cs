/*
 * Supplies a verification's image through the streaming file transfer service, with no placeholder
 * image when none can be shown.
 */
using System;
using ToolControlGUI.Shared.Images;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationImageGetter : AbstractImageGetter
    {
        protected override System.Windows.Media.ImageSource DefaultImage => null;

        public VerificationImageGetter(WcfVerification verification, IStreamingInfo streamInfo, string filePathOverride = null)
            : base(streamInfo, filePathOverride, 0)
        {
            // set up the FileTransferRequest information expected from the FileTransferService
            if (verification != null && (verification.ImageUpdated != null || filePathOverride != null))
            {
                // FileInfo is set only for a non-null verification that has an image update time
                // or an explicit file path; the timestamp is 0 ticks when only the path override
                // is given.
                FileInfo = new WcfFileTransferRequest
                {
                    Type = FileTypes.VerificationImage,
                    TypeIndex = verification.Id,
                    TimeStampTicks = verification.ImageUpdated == null ? 0 : verification.ImageUpdated.Value.Ticks
                };
            }
        }
    }
}
