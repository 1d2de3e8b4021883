/*
 * Builds WCF channel factories for a duplex device service and a separate file-streaming service,
 * picking an https or a net.tcp binding and address from the connection parameters. Both methods
 * follow the same steps: pick the binding and address by UseHttps, apply the shared five-minute
 * send and receive timeout, then wrap them in a factory. The device factory uses the port from the
 * parameters, while the stream factory takes its port as an argument. The tests dispose the
 * returned factories.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    //  The service over net.tcp with transport security, or over https (the duplex channel on WebSockets) when the parameters say so.
    public class DeviceServiceConnector : IDeviceServiceConnector
    {
        public const string TCP_SERVICE_PATH = "DeviceService";
        public const string TCP_STREAMING_PATH = "FileStreamService";
        /// <summary>
        /// Used as both the send and the receive timeout on every binding built here.
        /// </summary>
        private static readonly TimeSpan OPERATION_TIMEOUT = TimeSpan.FromMinutes(5);

        /// <summary>
        /// The callback is wrapped in an InstanceContext so that calls the service makes back over
        /// the duplex channel reach it.
        /// </summary>
        public DuplexChannelFactory<IDeviceService> MakeDeviceChannelFactory(ServiceConnectionParameters parameters, IDeviceServiceCallback callback)
        {
            Binding binding;
            string address;
            if (parameters.UseHttps)
            {
                // Raising MaxReceivedMessageSize lifts the default 65,536-byte limit on replies
                // from the service.
                var httpsBinding = new NetHttpsBinding { MaxReceivedMessageSize = int.MaxValue };
                // Always makes the binding carry all traffic over WebSockets, which is the duplex
                // route the class comment describes.
                httpsBinding.WebSocketSettings.TransportUsage = WebSocketTransportUsage.Always;
                binding = httpsBinding;
                address = $"https://{parameters.ComputerName}:{parameters.Port}/{parameters.EffectiveHttpsServicePath}";
            }
            else
            {
                binding = new NetTcpBinding(SecurityMode.Transport) { MaxReceivedMessageSize = int.MaxValue };
                address = $"net.tcp://{parameters.ComputerName}:{parameters.Port}/{TCP_SERVICE_PATH}";
            }
            // The chained assignment gives both timeouts the same value on whichever binding was
            // chosen.
            binding.SendTimeout = binding.ReceiveTimeout = OPERATION_TIMEOUT;
            return new DuplexChannelFactory<IDeviceService>(new InstanceContext(callback), binding, new EndpointAddress(address));
        }

        /// <summary>
        /// The streaming port is separate from parameters.Port, so the two services can listen on
        /// different ports of the same host.
        /// </summary>
        public ChannelFactory<IFileStreamService> MakeStreamChannelFactory(ServiceConnectionParameters parameters, int streamingPort)
        {
            Binding binding;
            string address;
            if (parameters.UseHttps)
            {
                // Streamed transfer keeps large files out of memory, and this is why the limit can
                // be long.MaxValue rather than int.MaxValue.
                binding = new BasicHttpsBinding { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = long.MaxValue };
                address = $"https://{parameters.ComputerName}:{streamingPort}/{parameters.EffectiveHttpsStreamingPath}";
            }
            else
            {
                // The tcp branch keeps the same transport security as the device channel and also
                // streams.
                binding = new NetTcpBinding(SecurityMode.Transport) { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = long.MaxValue };
                address = $"net.tcp://{parameters.ComputerName}:{streamingPort}/{TCP_STREAMING_PATH}";
            }
            binding.SendTimeout = binding.ReceiveTimeout = OPERATION_TIMEOUT;
            return new ChannelFactory<IFileStreamService>(binding, new EndpointAddress(address));
        }
    }
}
