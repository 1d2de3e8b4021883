using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Communication.Sockets;
using ToolControlHardware.LockBoardPi;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public class HardwareInterface : HardwareSocketInterface
    {
        //-------------------------------------------------------------------
        public HardwareInterface() : this("0.0.0.0", 50000)
        {
        }

        //-------------------------------------------------------------------
        public HardwareInterface(string ipAddress, int port)
        {
            // The created socket is handed to the base class through AtSocketCreated, and the
            // later StartConnecting call uses it as mHardwareSocket.
            AtSocketCreated(
                new HardwareSocket("PC", ipAddress, port, 65536, logTX_RX: true)
            );
        }

        //-------------------------------------------------------------------
        public override void StartConnecting()
        {
            // Skipping while connected keeps a repeated StartConnecting call from disturbing a
            // live connection.
            if (!Connected)
            {
                mHardwareSocket.StartConnecting();
            }
        }
    }
}
