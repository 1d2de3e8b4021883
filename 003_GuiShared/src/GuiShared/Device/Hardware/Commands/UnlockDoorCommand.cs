using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

using Common;

namespace GuiShared.Device.Hardware.Commands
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
        public UnlockDoorCommand(System.Action<GuiShared.Device.Hardware.CommandResults> callback, int timeoutMillisecs = INITIAL_TIMEOUT) :
            base(HardwareCommands.LOCKING_RELAY_CONTROL, callback, isExpectingResponse: true, timeoutMillseconds: timeoutMillisecs)
        {

            mPayload = new byte[] { 1 };

        }
    }
}
