using ToolControlHardware.Communication.Commands;

using Common;

namespace GuiShared.Device.Hardware.Commands
{
    public class SetBatteryEjectModeCommand : AbstractCommandProvider
    {
        const int INITIAL_TIMEOUT = 2000;


        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="isEjectMode">true to enable battery eject mode, false to disable it</param>
        public SetBatteryEjectModeCommand(bool isEjectMode, System.Action<GuiShared.Device.Hardware.CommandResults> callback) :
            base(HardwareCommands.BATTERY_EJECT_ENABLE, callback, isExpectingResponse: true, timeoutMillseconds: INITIAL_TIMEOUT)
        {

            int state = isEjectMode ? 1 : 0;

            mPayload = new byte[] { (byte)state };

        }
    }
}
