/*
 * Sends local files to the service. ExecutePusher logs and pushes through the pusher's streaming
 * info, turning faults into tool-control errors. GetFileStream opens a file read-only while still
 * letting others read it. ImagePusher is a BaseFilePusher whose transfer info comes from the image
 * item.
 */
using System.IO;
using Common;
using GuiShared.ServiceInterface;
using ToolControlSystem.Interfaces;

namespace GuiShared.FileManagement
{
    public static class FilePusher
    {
        public static void ExecutePusher(IFilePusher pusher)
        {
            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
            {
                Log.Write("Pushing " + pusher.FilePath + " to service for " + pusher.FileInfo.LogInfo());
                pusher.StreamInfo.PushFileToService(pusher.FileInfo, pusher.GetStream);
            });
        }

        public static Stream GetFileStream(string filePath)
        {
            return File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }

    public class ImagePusher : BaseFilePusher
    {
        public ImagePusher(IImagePusherInfo item, string filePath, IStreamingInfo streamInfo) : base(item.GetImageFileTransferInfo(), filePath, streamInfo)
        {
        }
    }
}
