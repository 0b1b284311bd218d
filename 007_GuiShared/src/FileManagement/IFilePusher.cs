/*
 * Describes a file to send: its path, transfer request and stream, plus a Push call that sends it.
 */
using System.IO;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.FileManagement
{
    public interface IFilePusher
    {
        string FilePath { get; }
        IStreamingInfo StreamInfo { get; }
        WcfFileTransferRequest FileInfo { get; }
        Stream GetStream();
        void Push();
    }
}
