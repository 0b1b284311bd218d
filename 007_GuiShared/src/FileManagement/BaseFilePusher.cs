/*
 * Describes one file upload. It holds the transfer request, the local file path and the streaming
 * info, hands itself to FilePusher.ExecutePusher to push, and opens its local file when asked
 * through FilePusher.GetFileStream.
 */
using System.IO;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.FileManagement
{
    public class BaseFilePusher : IFilePusher
    {
        public string FilePath { get; }

        public IStreamingInfo StreamInfo { get; }

        public WcfFileTransferRequest FileInfo { get; }        

        public BaseFilePusher(WcfFileTransferRequest fileInfo, string filePath, IStreamingInfo streamInfo)
        {            
            StreamInfo = streamInfo;
            FilePath = filePath;
            FileInfo = fileInfo;
        }

        public void Push()
        {
            FilePusher.ExecutePusher(this);
        }

        public Stream GetStream()
        {
            return FilePusher.GetFileStream(FilePath);
        }
    }
}
