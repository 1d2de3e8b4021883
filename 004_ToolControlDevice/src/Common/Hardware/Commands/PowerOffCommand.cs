using System.Linq;

using Common;
using GuiShared.Device.Hardware.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    /// <summary>
    /// Command to turn off the power
    /// </summary>
    public class PowerOffCommand : AbstractCommandProvider
    {
        private const int INITIAL_TIMEOUT = 2000;


        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="shutdownDelaySeconds">The desired shutdown delay in seconds</param>
        public PowerOffCommand(int shutdownDelaySeconds, System.Action<GuiShared.Device.Hardware.CommandResults> callback) :
            base(ToolControlHardware.Communication.Commands.HardwareCommands.SHUTDOWN, callback, isExpectingResponse: true, timeoutMillseconds: INITIAL_TIMEOUT)
        {

            // The payload is the fixed bytes 48 and 0, followed by two bytes of the delay taken
            // with GetByte. Only those two bytes of the int are sent.
            mPayload = new byte[] { 48, 0, shutdownDelaySeconds.GetByte(Common.ExtensionMethods.ByteOffset.First), shutdownDelaySeconds.GetByte(Common.ExtensionMethods.ByteOffset.Second) };

        }


    }
}
