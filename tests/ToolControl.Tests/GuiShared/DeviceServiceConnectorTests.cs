/*
 * Checks, for both settings of UseHttps, that the connector's two factories target the expected
 * addresses and that any net.tcp binding uses transport security. Channels are created but never
 * opened and are then aborted, so no running service is needed.
 */
using System.ServiceModel;
using GuiShared.ServiceInterface;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  The channels the connection manager opens: WCF builds both contracts on both bindings at the configured address, net.tcp with transport security
    public class DeviceServiceConnectorTests
    {
        [Theory]
        [InlineData(false, "net.tcp://localhost:59008/DeviceService", "net.tcp://localhost:59009/FileStreamService")]
        [InlineData(true, "https://localhost:59008/DeviceService", "https://localhost:59009/Streams")]
        public void Channels_AreMadeForTheServiceAndItsStreams(bool useHttps, string serviceAddress, string streamAddress)
        {
            // HttpsStreamingPath is given with a leading slash, and the expected stream address
            // still has only one slash before Streams.
            var parameters = new ServiceConnectionParameters("localhost", 59008, useHttps) { HttpsStreamingPath = "/Streams" };
            var connector = new DeviceServiceConnector();

            // The callback object only has to exist for the InstanceContext, since no service call
            // ever arrives.
            using var deviceFactory = connector.MakeDeviceChannelFactory(parameters, new ServiceCallbacks(null, null, null));
            var service = deviceFactory.CreateChannel();
            Assert.Equal(serviceAddress, deviceFactory.Endpoint.Address.Uri.ToString());
            // The pattern passes for https bindings and checks the security mode only when the
            // binding is a NetTcpBinding.
            Assert.True(deviceFactory.Endpoint.Binding is not NetTcpBinding tcp || tcp.Security.Mode == SecurityMode.Transport);
            ((ICommunicationObject)service).Abort();

            using var streamFactory = connector.MakeStreamChannelFactory(parameters, 59009);
            var streams = streamFactory.CreateChannel();
            Assert.Equal(streamAddress, streamFactory.Endpoint.Address.Uri.ToString());
            Assert.True(streamFactory.Endpoint.Binding is not NetTcpBinding streamTcp || streamTcp.Security.Mode == SecurityMode.Transport);
            ((ICommunicationObject)streams).Abort();
        }
    }
}
