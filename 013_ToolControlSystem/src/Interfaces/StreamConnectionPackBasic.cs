/*
 * Extension methods that stamp the holder's stream token onto a file transfer request, then pull
 * or push the file through the holder's IFileStreamService. StreamingInfoBasic simply holds that
 * service and token.
 */
using System;
using System.IO;
using System.ServiceModel;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    public static class IStreamingInfoExtensions
    {
        public static Stream PullFileFromService(this IStreamingInfo streamInfo, WcfFileTransferRequest fileInfo)
        {
            fileInfo.StreamToken = streamInfo.StreamToken;
            return streamInfo.StreamInterface.PullFile(fileInfo);
        }

        public static void PushFileToService(this IStreamingInfo streamInfo, WcfFileTransferRequest fileInfo, Func<Stream> streamGetter)
        {
            fileInfo.StreamToken = streamInfo.StreamToken;
            var streamingInterface = streamInfo.StreamInterface;
            // The scope makes the service channel's operation context current, and the request is
            // placed in GenericContext.Current inside it so that it goes with the PushFile call.
            // The cast throws if the service object is not an IContextChannel.
            using (new OperationContextScope((IContextChannel)streamingInterface))
            {
                GenericContext<WcfFileTransferRequest>.Current = new GenericContext<WcfFileTransferRequest>(fileInfo);
                // The stream from streamGetter is disposed once PushFile returns.
                using (var outgoingStream = streamGetter())
                {
                    streamingInterface.PushFile(outgoingStream);
                }
            }
        }
    }

    public class StreamingInfoBasic : IStreamingInfo
    {
        public StreamingInfoBasic(IFileStreamService streamService, string streamToken)
        {
            StreamInterface = streamService;
            StreamToken = streamToken;
        }

        public IFileStreamService StreamInterface { get; }
        /// <summary>
        /// The token is settable, and each pull or push reads the current value.
        /// </summary>
        public string StreamToken { get; set; }
    }
}
