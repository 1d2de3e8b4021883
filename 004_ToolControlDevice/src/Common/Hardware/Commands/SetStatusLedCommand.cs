using System;
using System.Linq;

using Common;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    /// <summary>
    /// Turns a group of system LEDs on or off. The group is either the front LEDs or the other
    /// group.
    /// </summary>
    public class SetSystemLedStateCommand : AbstractCommandProvider
    {
        const int INITIAL_TIMEOUT = 2000;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="isOn">true to turn the LEDs on, false to turn the off</param>
        public SetSystemLedStateCommand(bool isFrontLeds, bool isOn, Action<GuiShared.Device.Hardware.CommandResults> callback) :
            base(HardwareCommands.LED_STATUS, callback, isExpectingResponse: true, timeoutMillseconds: INITIAL_TIMEOUT)
        {

            byte state = (byte)(isOn ? 1 : 0);
            // The group selector is sent as ASCII 'A' (0x41) for the front LEDs and '@' (0x40)
            // otherwise.
            byte front = (byte)(isFrontLeds ? 'A' : '@');
            mPayload = new byte[] { state, front };

        }
    }

    /// <summary>
    /// Command to switch the system between its modes.
    /// </summary>
    public class SetSystemModeCommand : AbstractCommandProvider
    {
        public SystemModes CommandedMode { get;  }


        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="newMode">The desired mode</param>
        public SetSystemModeCommand(SystemModes newMode, Action<GuiShared.Device.Hardware.CommandResults> callback) :
            base(HardwareCommands.SYSTEM_MODE, callback, isExpectingResponse: true, timeoutMillseconds: 10000)
        {
            CommandedMode = newMode;

            // The enum value is cast to a single byte, so the SystemModes values used here must
            // fit in 0 to 255.
            mPayload = new byte[] { (byte)newMode };
        }



        /// <summary>
        /// Gets the loggable string that describes what the command is doing.  Override if not the default.  
        /// Intended to be specific to the command so that it can be more informative.
        /// </summary>
        /// <returns>The loggable string</returns>
        protected override string GetCommandDetailLogString()
        {
            return $"{mCommand} ({CommandedMode}) {DeviceID}";
        }

        /// <summary>
        /// Converts hardware response codes to CommandResults
        /// </summary>
        /// <param name="hwResponse">the response from the hardware</param>
        /// <returns>The command results as described</returns>
        protected override CommandResults ConvertHardwareResponseToResult(HardwareResponseCodes hwResponse)
        {
            // Two failure codes map to mode-specific results. All other codes fall back to the
            // base mapping.
            if (hwResponse == HardwareResponseCodes.COMMAND_FAILED)  // 25
            {
                return CommandResults.CurrentModeNotAllowNewMode;
            }
            else if (hwResponse == HardwareResponseCodes.INCORRECT_MODE_FOR_REQUEST)  // 27
            {
                return CommandResults.DeviceReportedIncorrectModeForRequest;
            }

            return base.ConvertHardwareResponseToResult(hwResponse);
        }

    } // end class SetSystemModeCommand
}
