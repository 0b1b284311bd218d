/*
 * Provides an admin-login check and a file getter that buffers a service file transfer in memory.
 * If there is no service connection, the check reports NoServiceConnectionAvailable, through an
 * error overlay or directly. Otherwise it runs the service call behind a please-wait overlay. The
 * getter's TheStream property runs ExecuteGetter on the getter itself. It then returns the memory
 * buffer that ProcessStream fills, rewound to the start.
 */
using GuiShared;
using GuiShared.FileManagement;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static GuiShared.FileManagement.FileGetter;

namespace ToolControlGUI.ServiceInterface
{


    public static class ServiceHelper
    {
        public static void AdminLoginCheck(IDisplayManagerBase info, ConditionLocations location, Action successCallback, bool displayErrorIfNoConnection, Action<ConditionCodes> exceptionCallback = null)
        {
            // With no service interface no call can be made, so the caller learns through
            // exceptionCallback and the method returns early.
            if (info.ServiceInterface == null)
            {
                if (displayErrorIfNoConnection)
                {
                    // The exception callback is passed to the overlay as its action rather than
                    // invoked here.
                    new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.NoServiceConnectionAvailable, location), info, () => exceptionCallback?.Invoke(ConditionCodes.NoServiceConnectionAvailable), GUIStrings.ServiceConnectionRequired).Launch();
                }
                else
                {
                    exceptionCallback?.Invoke(ConditionCodes.NoServiceConnectionAvailable);
                }
                return;
            }

            // PleaseWaitVM also receives successCallback and exceptionCallback, and
            // TryServiceOp_Exception routes the login call through the display manager's service
            // wrapper.
            new PleaseWaitVM(() =>
            {
                info.ServiceWrapper.TryServiceOp_Exception(location, () => info.ServiceInterface.AdminLogInCheck());
            }, GUIStrings.PleaseWait, info, location, successCallback, exceptionCallback, true).Launch();

        }
    }

    public class ServiceStreamGetter : IFileGetter
    {
        public IStreamingInfo StreamInfo { get; }
        public WcfFileTransferRequest FileInfo { get; internal set; }

        private readonly System.IO.Stream mTheStream;

        public ServiceStreamGetter(IStreamingInfo streamInfo, WcfFileTransferRequest request)
        {
            StreamInfo = streamInfo;
            // Copied data accumulates in this in-memory buffer, which the getter owns and
            // disposes.
            mTheStream = new System.IO.MemoryStream();
            FileInfo = request;
        }

        public void Dispose()
        {
            mTheStream.Dispose();
        }

        public System.IO.Stream TheStream
        {
            get
            {
                //Trigger the download.
                ExecuteGetter(this);
                // Rewind so the caller reads from the first byte; every read of this property runs
                // ExecuteGetter again.
                mTheStream.Seek(0, System.IO.SeekOrigin.Begin);
                return mTheStream;
            }
        }

        public bool ExtractFromZip { get; } = true;

        public bool ForceServiceUpdate { get; } = true;

        public bool LocalSaveOverride { get; } = true;
        public void Cleanup()
        {
        }

        public System.IO.Stream GetStream()
        {
            return null;
        }

        public void ProcessStream(System.IO.Stream theStream)
        {
            // Rewinding first means the whole source is copied whatever its current position.
            theStream.Seek(0, System.IO.SeekOrigin.Begin);
            theStream.CopyTo(mTheStream);
        }
    }
}
