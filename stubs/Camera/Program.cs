// Stand-in for the smart toolbox's cameras, devices beside the lock board that this repository does not hold. Run beside
// the lock board program with the same NAME=VALUE arguments (CameraPort, CameraReplyPort), it polls the board on this
// machine as a camera does (RequestMode on CameraPort, the answer on CameraReplyPort), echoes a system mode the board
// has pending so that the board confirms it, and reports drawer N opened or closed when "open N" or "close N" is typed.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ToolBoxLockBoard;
using ToolControlHardware.LockBoardPi;

namespace CameraStandIn
{
    public static class Program
    {
        private const int POLL_MILLISECONDS = 250;
        private const byte MODE_PENDING = 0x80;
        private const byte GOOD_SCAN = 1;

        //-----------------------------------------------------------------------------------
        public static void Main(string[] args)
        {
            var settings = LockBoardSettings.Load(args);
            var board = new IPEndPoint(IPAddress.Loopback, settings.CameraPort);
            using (var udpClient = new UdpClient(settings.CameraReplyPort))
            {
                Task.Run(() => AnswerBoard(udpClient, board));
                Task.Run(async () =>
                {
                    while (true)
                    {
                        Send(udpClient, board, (byte)CameraCommands.RequestMode);
                        await Task.Delay(POLL_MILLISECONDS);
                    }
                });
                Console.WriteLine($"Camera stand-in polling the lock board on {board}, answers on {settings.CameraReplyPort}; type open N or close N");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 2 && (words[0] == "open" || words[0] == "close") && int.TryParse(words[1], out var drawer) && drawer > 0)
                    {
                        var command = words[0] == "open" ? CameraCommands.DrawerOpened : CameraCommands.DrawersClosed;
                        Send(udpClient, board, (byte)command, (byte)(drawer - 1), GOOD_SCAN, 0, 0);
                        Console.WriteLine($"{command} {drawer} sent");
                    }
                    else
                    {
                        Console.WriteLine("open N or close N (N the drawer, from 1)");
                    }
                }
                Thread.Sleep(Timeout.Infinite);
            }
        }

        //-----------------------------------------------------------------------------------
        //  The board answers each message with its mode, the high bit set while the mode waits for the cameras
        private static void AnswerBoard(UdpClient udpClient, IPEndPoint board)
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                var answer = udpClient.Receive(ref from)[0];
                if ((answer & MODE_PENDING) != 0)
                {
                    var mode = (CameraCommands)(answer & ~MODE_PENDING);
                    Send(udpClient, board, (byte)mode);
                    Console.WriteLine($"{mode} pending: echoed");
                }
            }
        }

        //-----------------------------------------------------------------------------------
        private static void Send(UdpClient udpClient, IPEndPoint board, params byte[] message)
        {
            udpClient.Send(message, message.Length, board);
        }
    }
}
