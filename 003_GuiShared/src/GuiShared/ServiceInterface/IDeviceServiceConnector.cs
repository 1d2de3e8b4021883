/*
 * Abstracts how the channel factories for the device service and the file streaming service are
 * made; DeviceServiceConnector builds them over net.tcp or HTTPS.
 */
using System.ServiceModel;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    //  Makes the channel factories that reach the service
    public interface IDeviceServiceConnector
    {
        DuplexChannelFactory<IDeviceService> MakeDeviceChannelFactory(ServiceConnectionParameters parameters, IDeviceServiceCallback callback);

        ChannelFactory<IFileStreamService> MakeStreamChannelFactory(ServiceConnectionParameters parameters, int streamingPort);
    }
}
