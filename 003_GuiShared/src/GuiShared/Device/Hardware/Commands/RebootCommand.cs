using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;


namespace GuiShared.Device.Hardware.Commands
{
    /// <summary>
    /// Command to reboot the electronic control system.
    /// </summary>
    public class RebootCommand : AbstractCommandProvider
    {
        private const int INITIAL_TIMEOUT = 2000;  // No response, it is just to wait for reboot


        /// <summary>
        /// Class constructor
        /// </summary>
        public RebootCommand(System.Action<GuiShared.Device.Hardware.CommandResults> callback) :
            base(ToolControlHardware.Communication.Commands.HardwareCommands.RESET_ARM, callback, isExpectingResponse: false, timeoutMillseconds: INITIAL_TIMEOUT)
        {

            mPayload = new byte[] { 0xA3 };
        }


    }
}
