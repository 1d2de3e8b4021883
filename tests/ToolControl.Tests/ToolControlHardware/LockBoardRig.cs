using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Communication.Sockets;
using ToolControlHardware.LockBoardPi;
using ToolControlHardware.LockBoardPi.Mediator;
using ToolControlHardware.Stubs;
using Xunit;

namespace ToolControl.Tests.ToolControlHardware
{
    //  The PC end: the shared socket interface on a client socket
    internal sealed class PcLink : HardwareSocketInterface
    {
        /// <summary>
        /// The MessageReceived handler fills this and Next drains it, so messages that arrive
        /// before a test waits for them are kept in order.
        /// </summary>
        private readonly BlockingCollection<(HardwareCommands Command, byte[] Payload)> mReceived = new BlockingCollection<(HardwareCommands, byte[])>();

        public PcLink(int port)
        {
            // This is a client socket, so the board must already be listening on port when
            // StartConnecting runs.
            AtSocketCreated(new HardwareSocket("PC", "127.0.0.1", port, 65536, isServer: false));
            MessageReceived += (command, payload) => mReceived.Add((command, payload));
        }

        public override void StartConnecting() => mHardwareSocket.StartConnecting();

        /// <summary>
        /// Waits up to 15 s for each message and drops any that is not the wanted command or fails
        /// match. It throws once a single wait runs out. Dropped messages are gone for later calls.
        /// </summary>
        public byte[] Next(HardwareCommands command, Func<byte[], bool> match = null)
        {
            while (mReceived.TryTake(out var message, 15000))
            {
                if (message.Command == command && (match == null || match(message.Payload)))
                {
                    return message.Payload;
                }
            }
            throw new TimeoutException($"No {command}");
        }

        //  The answer: board id, response code, data
        public byte[] Ask(HardwareCommands command, params byte[] data)
        {
            // Takes the next ResponseCmd in the queue, so an earlier unread answer would be
            // returned instead of this one.
            CommandSend(command, data);
            return Next(HardwareCommands.ResponseCmd);
        }
    }

    //  The board as Main wires it, on the stand-in devices and free loopback ports, with a PC link and a camera socket
    internal sealed class LockBoardRig : IDisposable
    {
        public StandInLockBoard Board { get; } = new StandInLockBoard();
        public LockBoardSettings Settings { get; }
        public LockBoardMediator Mediator { get; }
        public UdpClient Camera { get; } = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        public PcLink Pc { get; private set; }

        private LockBoardRig()
        {
            // Port 0 lets the system choose a free port. The listener and the UDP client only pick
            // the numbers and are released before the mediator binds them.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var udp = new UdpClient(0);
            Settings = new LockBoardSettings
            {
                BindAddress = "127.0.0.1",
                Port = ((IPEndPoint)listener.LocalEndpoint).Port,
                CameraPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port,
                CameraReplyPort = ((IPEndPoint)Camera.Client.LocalEndPoint).Port
            };
            listener.Stop();
            udp.Dispose();
            // Bounds Receive so that a camera test fails instead of hanging when the board stays
            // silent.
            Camera.Client.ReceiveTimeout = 15000;
            Mediator = new LockBoardMediator(Settings, Board.Install(), () => { });
        }

        public static async Task<LockBoardRig> Start()
        {
            var rig = new LockBoardRig();
            // The mediator starts first so that its listener exists before the link connects.
            await rig.Mediator.Start();
            var connected = new TaskCompletionSource<bool>();
            rig.Pc = new PcLink(rig.Settings.Port);
            // TrySetResult keeps later connection changes from throwing once the task is done.
            rig.Pc.ConnectionChangedEvent += (link, isConnected) => connected.TrySetResult(isConnected);
            rig.Pc.StartConnecting();
            // The rig fails unless a connected event arrives within 15 s.
            Assert.True(await connected.Task.WaitAsync(TimeSpan.FromSeconds(15)));
            return rig;
        }

        public void Dispose()
        {
            // The PC end closes first so the board sees its peer go away.
            Pc?.Dispose();
            //  Let the board's receive callback close its end first: the socket's Dispose and that callback race otherwise
            System.Threading.Thread.Sleep(250);
            Mediator.Dispose();
            Camera.Dispose();
        }
    }
}
