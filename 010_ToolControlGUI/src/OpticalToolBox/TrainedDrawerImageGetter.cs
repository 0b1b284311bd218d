using System.Windows.Media;
using ToolControlGUI.Shared.Images;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.OpticalToolBox
{
    /// <summary>
    /// This class represents an image viewer for a drawer that retrieves the image from the ToolControlService instance or a file on disk.
    /// </summary>
    public class TrainedDrawerImageGetter : AbstractImageGetter
    {
        /// <summary>
        /// Starts at -1 and an empty serial number so that the first RefreshIfRequired call from
        /// the constructor always builds a request.
        /// </summary>
        private int mDrawer = -1;
        private string mSerialNumber = string.Empty;

        /// <summary>
        /// Class Constructor. 
        /// </summary>
        /// <param name="drawer">The drawer to display</param>
        /// <param name="serialNumber">The serial number of the machine that is requesting the file.</param>
        /// <param name="streamInfo">Wrapper for data used when streaming files</param>
        /// <param name="filePathOverride">Sets a directory path that the class will use instead of the path found in the ControlGUIDefaults.xml</param>
        public TrainedDrawerImageGetter(int drawer,string serialNumber, IStreamingInfo streamInfo, string filePathOverride = null) : base(streamInfo, filePathOverride, 0/*Not required for this type*/)
        {
            RefreshIfRequired(drawer, serialNumber);
        }

        protected override ImageSource DefaultImage { get; }

        /// <summary>
        /// Returns true when the drawer or the serial number changed. The cached image is then
        /// cleared so the new drawer's image gets loaded. If nothing changed, it returns false and
        /// keeps the current image.
        /// </summary>
        public bool RefreshIfRequired(int drawer, string serialNumber)
        {
            if (drawer != mDrawer || serialNumber != mSerialNumber)
            {
                mDrawer = drawer;
                mSerialNumber = serialNumber;
                RefreshFileTransferRequest();
                ImageSource = null;
                return true;
            }
            return false;
        }

        private void RefreshFileTransferRequest()
        {
            // Asks for the XVR file, using the drawer number as the type index.
            FileInfo = new WcfFileTransferRequest
            {
                Type = FileTypes.TrainedDrawerImage,
                TypeIndex = mDrawer,
                SerialNumber = mSerialNumber
            };
        }
    }
}
