/*
 * Turns ASCII messages from the rotary tambour board into events or command responses. Each
 * payload is decoded and trimmed, then checked against two messages the board sends on its own. A
 * door-closed notice raises DoorCloseDetected, and an override switch report raises
 * OverrideButtonStateChanged. Anything else goes to the base class's generic response processing.
 */
using ToolControlSystem.Enums;
using System;
using System.Text;
using Common;
using ToolControlHardware.Communication.Commands;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;


namespace ToolControlDevice.Hardware.RotaryTambour
{

    /// <summary>
    /// The top level control for the Rotary Tambour Control Board (CB).
    /// </summary>
    public class RotaryTambourControlBoard : AbstractHardwareCommandExecutor, IRotaryTambourController
    {
        #region - local constants -

        private const string SPONTANEOUS_DOOR_CLOSED_MESSAGE = "-FDC-OK"; // sent by board when door closed is detected

        private const string OVERRIDE_BUTTON_MESSAGE_START = "OVERRIDE SWITCH";

        #endregion - local constants -
        #region - - - - - CONSTRUCTORS - - - - -

        public RotaryTambourControlBoard(IHardwareInterface hwInterface) : base(hwInterface, "Rotary Tambour Control Board", 0, 0, false)
        {
        }

        #endregion - - - - - CONSTRUCTORS - - - - -


        #region - - - - - PROPERTIES and EVENTS  - - - - -

        public event Action DoorCloseDetected;

        public event Action<bool> OverrideButtonStateChanged;

        #endregion - - - - - PROPEERTIES and EVENTS - - - - -

        #region - - - - - OTHER EXTERNALLY ACCESSIBLE METHODS - - - - -

        protected override void OnHardwareInterfaceMessageReceivedEvent(HardwareCommands command, byte[] payload)
        {
            string message = PayloadConvertToString(payload);
            // This is an exact, case-sensitive match on the trimmed text, so surrounding
            // whitespace or the carriage-return terminator does not prevent a match.
            if (string.Equals(message, SPONTANEOUS_DOOR_CLOSED_MESSAGE, StringComparison.InvariantCulture))
            {
                DoorCloseDetected?.Invoke();
            }
            else if (message.StartsWith(OVERRIDE_BUTTON_MESSAGE_START, StringComparison.InvariantCulture))
            {
                // For example, "OVERRIDE SWITCH-ON" reports true and "OVERRIDE SWITCH-OFF" reports
                // false. An override message with any other ending is only logged and never
                // reaches ProcessResponse.
                if (message.EndsWith("-ON"))
                {
                    OverrideButtonStateChanged?.Invoke(true);
                }
                else if (message.EndsWith("-OFF"))
                {
                    OverrideButtonStateChanged?.Invoke(false);
                }
                else
                {
                    Log.Write(Log.Type.Error, "Unexpected message received: " + message);
                }

            }
            else
            {
                // if it wasn't anything special, let's continue on with the generic command processing.
                ProcessResponse(payload, false);
            }

        }

        protected override string PayloadConvertToString(byte[] payload)
        {
            // ASCII decoding is enough here because HardwareInterface masks off the top bit of
            // every byte before broadcasting the packet.
            return System.Text.Encoding.ASCII.GetString(payload).Trim();
        }

        #endregion - - - - - OTHER EXTERNALLY ACCESSIBLE METHODS - - - - -

    }


}
