/*
 * Builds a three-byte request for an SMBus register read on one charge circuit, then turns the
 * reply into an integer register value and a result code. The constructor fixes the payload.
 * ProcessResponse records the outcome and the value. Finished then reports them through whichever
 * callback is set. Finished must run after ProcessResponse, or the caller receives NO_RESPONSE and
 * a value of -1.
 */
using System;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlGUI.HwTester.Commands;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    public class GetSmbRegisterCommand : GetSmbRegister, IHardwareCommandProvider
    {
        private byte[] mPayload = null;
        private int mRegisterValue = -1;
        private CommandResults mResult = CommandResults.NO_RESPONSE;
        private readonly Action<CommandResults, int, Action<CommandResults>> mDataCallback;

        public Action<CommandResults> ResultsCallback { get; set; }
        public HardwareResponseCodes Response { get; private set; }
        public string DeviceID { get; set; }
        public int TimeoutMillisecs { get; set; } = 2000;
        
        public GetSmbRegisterCommand(bool isLegacy, ChargeCircuit circuit, SmbTargetDevices device, int command, Action<CommandResults, int, Action<CommandResults>> callback)
        {
            mDataCallback = callback;

            int intDevice = (int)device;
            int intCir = (int)circuit;
            // Legacy addressing shifts the device number by circuit: Circuit2 with a device value
            // of 1 sends 3. Top ignores the device and always sends circuit 3, device 7. Circuits
            // not listed keep their unchanged numbers.
            if (isLegacy)
            {
                //from octopus table
                switch (circuit)
                {
                    case ChargeCircuit.Circuit1:
                        intDevice = (int)device;
                        break;
                    case ChargeCircuit.Circuit2:
                        intDevice = (int)device + 2;
                        break;
                    case ChargeCircuit.Circuit3:
                        intDevice = (int)device + 4;
                        break;
                    case ChargeCircuit.Top:
                        intCir = 3;
                        intDevice = 7;
                        break;
                }
            }

            // Layout is circuit, device, register command; each cast keeps only the low byte of
            // the int.
            mPayload = new byte[]
                       {
                           (byte)intCir,
                           (byte)intDevice,
                           (byte)command
                       };
        }

        public HardwareCommands GetHardwareCommand()
        {
            return GetSmbRegister.HwCommand;
        }

        public byte[] GetCommandPayload() => mPayload;

        public void Finished()
        {
            // When a data callback exists, it receives the result, the value and ResultsCallback,
            // and ResultsCallback is not invoked here; the data callback decides whether to call
            // it.
            if (mDataCallback != null)
            {
                mDataCallback?.Invoke(mResult, mRegisterValue, ResultsCallback);
                return;
            }
         
            ResultsCallback?.Invoke(mResult);
        }

        public bool ProcessResponse(byte[] responsePayload)
        {
            // A reply shorter than four bytes is a reject, and the register value stays -1.
            if (responsePayload.Length < 4)
            {
                mResult = CommandResults.COMMAND_REJECT;
            }
            else
            {
                Response = (HardwareResponseCodes)responsePayload[1];
                if (Response == HardwareResponseCodes.Success)
                {
                    mResult = CommandResults.SUCCESS; 
                    // The value is little-endian in bytes 2 and 3: 0x34 then 0x12 gives 0x1234,
                    // which is 4660.
                    mRegisterValue = responsePayload[2] + (responsePayload[3] << 8);
                }
                else
                {
                    mResult = CommandResults.COMMAND_REJECT;
                }
            }

            // Returns true for every payload, including rejected and short ones.
            return true;
        }
    }
}
