using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

using Common;

namespace ToolControlDevice.Hardware.Commands
{
    /// <summary>
    /// Command to unlock all door locks on the control system
    /// </summary>
    public class UnlockDoorCommand : AbstractCommandProvider
    {
        private const int INITIAL_TIMEOUT = 2000;


        /// <summary>
        /// Class constructor
        /// </summary>
        public UnlockDoorCommand(System.Action<GuiShared.Device.Hardware.CommandResults> callback) :
            base(HardwareCommands.LOCKING_RELAY_CONTROL, callback, isExpectingResponse: true, timeoutMillseconds: INITIAL_TIMEOUT)
        {

            mPayload = new byte[] { 1 };

        }
    }
}
