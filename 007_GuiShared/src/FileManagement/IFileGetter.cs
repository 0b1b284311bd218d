/*
 * Describes a file to fetch: its transfer request and stream, how the stream is processed and
 * cleaned up, and flags for zip extraction, forced service update and local save.
 */
using System.IO;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.FileManagement
{
    public interface IFileGetter
    {
        IStreamingInfo StreamInfo { get; }
        WcfFileTransferRequest FileInfo { get; }

        Stream GetStream();
        void ProcessStream(Stream theStream);

        void Cleanup();

        bool ExtractFromZip { get; }
        bool ForceServiceUpdate { get; }
        bool LocalSaveOverride { get; }
    }
}
