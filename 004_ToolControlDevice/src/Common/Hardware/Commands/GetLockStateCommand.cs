using System;
using System.Linq;
using ToolControlHardware.Communication.Commands;
using GuiShared.Device.Hardware.Interfaces;
using Common;

namespace ToolControlDevice.Hardware.Commands
{
    /// <summary>
    /// Reads the locking relay state. The result and the lock flag go to the data callback when one
    /// was supplied; otherwise only the result goes to ResultsCallback.
    /// </summary>
    public class GetLockStateCommand : IHardwareCommandProvider, GuiShared.Device.Hardware.Interfaces.IGenericCommandProvider<HardwareCommands>
    {
        private const int INITIAL_TIMEOUT = 2000;

        private Action<GuiShared.Device.Hardware.CommandResults, bool, Action<GuiShared.Device.Hardware.CommandResults>> mDataCallback;
        private bool mIsLocked;

        public Action<GuiShared.Device.Hardware.CommandResults> ResultsCallback { get; set; }  // required by IGenericCommandProvider
        public ToolControlHardware.Communication.Commands.HardwareResponseCodes Response { get; private set; }

        // required by IGenericCommandProvider IHardwareDevice, IGenericDevice
        public string DeviceID { get; set; }
        private GuiShared.Device.Hardware.CommandResults mResult = GuiShared.Device.Hardware.CommandResults.None;

        public int TimeoutMillisecs {get;set;} = INITIAL_TIMEOUT;

        public GetLockStateCommand(Action<GuiShared.Device.Hardware.CommandResults, bool, Action<GuiShared.Device.Hardware.CommandResults>> callback)
        {
            mDataCallback = callback;
        }

        /// <summary>
        /// Gets the hardware command code used in communications.
        /// </summary>
        /// <returns>ToolControlHardware.Communication.Commands.HardwareCommands</returns>
        public ToolControlHardware.Communication.Commands.HardwareCommands GetHardwareCommand()
        {
            return ToolControlHardware.Communication.Commands.HardwareCommands.LOCKING_RELAY_MANUAL_CONTROL;
        }

        /// <summary>
        /// Gets the 0..N byte command payload.
        /// </summary>
        /// <returns>byte[]</returns>
        public byte[] GetCommandPayload()
        {
            byte[] data = new byte[] { }; // empty instance because this command does not need a payload

            return data;
        } // GetCommandPayload()


        /// <summary>
        /// Called by CommPort parent to process the device's response.
        /// </summary>
        /// <param name="responsePayload">byte[], the bytes sent back from the device</param>
        /// <returns>bool, true if this command is now completed</returns>
        public bool ProcessResponse(byte[] responsePayload)
        {
            // Byte 1 is the response code and byte 2 is the state. With fewer than 3 bytes there
            // is no state byte, so the result is HoardwareError.
            if (responsePayload.Length < 3)
            {
                mResult = GuiShared.Device.Hardware.CommandResults.HoardwareError;
            }
            else
            {
                Response = (HardwareResponseCodes)responsePayload[1];
                if (Response == HardwareResponseCodes.COMMAND_SUCCESS)
                {
                    mResult = GuiShared.Device.Hardware.CommandResults.Success;
                    mIsLocked = responsePayload[2] == 0;  // State is 0 for locked and 1 for unlocked
                }
                else
                {
                    mResult = GuiShared.Device.Hardware.CommandResults.HoardwareError;
                }
            }

            if (mResult != GuiShared.Device.Hardware.CommandResults.Success)
            {
                LogResult(responsePayload);
            }

            // Always true, so a single response completes the command even when it reports an
            // error.
            return true;
        }

        private void LogResult(byte[] responsePayload)
        {
            // mIsLocked stays false unless a successful response set it.
            Log.Write($"{HardwareCommands.LOCKING_RELAY_MANUAL_CONTROL}: {mResult} {mIsLocked} (payload {responsePayload.ToHexString()})");
        }

        /// <summary>
        /// Called by the communication system to finalize the command transaction
        /// </summary>
        public void Finished()
        {
            // The data callback is handed ResultsCallback so it can pass on the final result
            // itself. Both callbacks are cleared, so a second Finished call does nothing.
            if (mDataCallback != null)
            {
                mDataCallback?.Invoke(mResult, mIsLocked, ResultsCallback);
                mDataCallback = null;
            }
            else
            {
                ResultsCallback?.Invoke(mResult);
            }
            ResultsCallback = null;
        }

    } // end class

} // end namespace
