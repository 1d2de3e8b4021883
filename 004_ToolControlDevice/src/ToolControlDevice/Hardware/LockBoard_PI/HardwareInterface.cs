/*
 * Client end of the lock board socket link. The constructor creates a non-server HardwareSocket
 * for the given address and port and hands it to the base class through AtSocketCreated.
 * StartConnecting asks that socket to connect only while no connection exists.
 */
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Sockets;

namespace ToolControlDevice.Hardware.LockBoard_PI
{
    //  The PC end of the lock board link: connects to the board program's socket
    public class HardwareInterface : HardwareSocketInterface, IHardwareInterface
    {
        //-------------------------------------------------------------------
        public HardwareInterface(string ipAddress, int port)
        {
            AtSocketCreated(new HardwareSocket("Lock board PI", ipAddress, port, 65536, isServer: false));
        }

        //-------------------------------------------------------------------
        public override void StartConnecting()
        {
            // A call while already connected does nothing, so repeated calls never restart a live
            // connection.
            if (!Connected)
            {
                mHardwareSocket.StartConnecting();
            }
        }
    }
}
