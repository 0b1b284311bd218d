/*
 * Builds the archive-image transfer request for one drawer of a WCF session, with a flag that
 * selects the closed image. It clears the cached ImageSource only when the session, location or
 * drawer changes.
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
    public class ArchiveImageGetter : AbstractImageGetter
    {
        WcfSession mSession;
        /// <summary>
        /// Starts at -1, but the null mSession is what forces the first refresh.
        /// </summary>
        int mDrawer = -1;
        bool mIsClosedImage;

        protected override ImageSource DefaultImage => null;

        public bool RefreshIfRequired(WcfSession session, int drawer, bool isClosedImage)
        {
            // A change of isClosedImage alone returns false and keeps the old request. For
            // example, if the same session moves from drawer 2 to 3, the request is rebuilt and
            // the method returns true.
            if (session != null && (mSession == null || drawer != mDrawer || mSession.SessionID != session.SessionID || mSession.LocationID != session.LocationID))
            {
                mSession = session;
                mDrawer = drawer;
                mIsClosedImage = isClosedImage;
                RefreshFileTransferRequest();
                ImageSource = null;
                return true;
            }
            return false;
        }

        void RefreshFileTransferRequest()
        {
            if (mSession != null)
            {
                var fileName = ToolControlSystem.FileTransfer.ArchiveImageFileOps.GetFileName(mSession, mDrawer, mIsClosedImage);
                FileInfo = new WcfFileTransferRequest()
                {
                    FileName = fileName,
                    Type = FileTypes.ArchiveImage
                };
            }
        }

        /// <summary>
        /// Because mSession starts null, the constructor builds a request for any non-null session.
        /// </summary>
        public ArchiveImageGetter(WcfSession session, int drawer, bool isClosedImage, IStreamingInfo streamInfo, string filePathOverride = null) : base(streamInfo, filePathOverride)
        {
            RefreshIfRequired(session, drawer, isClosedImage);
        }
    }
}
