using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.ServiceInterface.StreamHelpers
{
    /// <summary>
    /// Reads the data that the service streams back: a BinaryFormatter graph inside a GZip stream,
    /// unless the service's settings turn off one of the two (then plain BinaryFormatter, or JSON).
    /// </summary>
    public class StreamReceiver
    {
        private readonly WcfServiceInfo mServiceInfo;

        public StreamReceiver(WcfServiceInfo serviceInfo)
        {
            mServiceInfo = serviceInfo;
        }

        public T ExtractData<T>(Stream stream)
        {
            Stream source = mServiceInfo.DisableGZipStreaming ? stream : new GZipStream(stream, CompressionMode.Decompress, true);
            try
            {
                if (mServiceInfo.DisableBinaryFormatterStreaming)
                {
                    using (var reader = new JsonTextReader(new StreamReader(source)) { CloseInput = false })
                    {
                        return JsonSerializer.CreateDefault().Deserialize<T>(reader);
                    }
                }
                return (T)new BinaryFormatter().Deserialize(source);
            }
            finally
            {
                if (source != stream)
                    source.Dispose();
            }
        }
    }
}
