/*
 * Builds WCF channel factories from connection parameters. One is a duplex factory for the device
 * service, tied to a callback handler. The other serves the file stream service on a given net.tcp
 * streaming port.
 */
using System.ServiceModel;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    public interface IDeviceServiceConnector
    {
        DuplexChannelFactory<IDeviceService> MakeDeviceChannelFactory(ServiceConnectionParameters serviceConnectionParams, IDeviceServiceCallback callbackHandler);
        ChannelFactory<IFileStreamService> MakeStreamChannelFactory(ServiceConnectionParameters serviceConnectionParams, int netTcpStreamingPort);
    }
}
