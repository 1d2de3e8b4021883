using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Communication.Sockets;
using ToolControlHardware.LockBoardPi;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public class HardwareInterface : HardwareSocketInterface
    {
        //-------------------------------------------------------------------
        public HardwareInterface()
        {
            AtSocketCreated(
                new HardwareSocket("PC", "0.0.0.0", 50000, 65536, logTX_RX: true)
            );
        }

        //-------------------------------------------------------------------
        public override void StartConnecting()
        {
            if (!Connected)
            {
                mHardwareSocket.StartConnecting();
            }
        }
    }
}
