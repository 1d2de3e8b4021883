/*
 * Command handler that accepts only a request to switch the PC motherboard off, optionally after a
 * delay. ProcessData stores the target, the state and the delay. Respond checks them, starts a
 * background wait that ends by calling the kill-power action, and replies at once with the chosen
 * code.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.Mediator
{
    public class SetPowerStateHandler : ICommandHandler
    {
        private readonly Action mPreKillPower;
        private readonly Action mKillPower;

        private PeripheralIds mDevice;
        private bool mIsPowerOn;
        private int? mDelayInSec;

        public bool BootModeSupport => false;

        public SetPowerStateHandler(Action killPower, Action preKillPower = null)
        {
            mKillPower = killPower;
            mPreKillPower = preKillPower;
        }

        public string LogData()
        {
            return $"{nameof(mDevice)}={mDevice}; {nameof(mIsPowerOn)}={mIsPowerOn}; {nameof(mDelayInSec)}={mDelayInSec};";
        }

        public void ProcessData(byte[] data)
        {
            // Needs at least two bytes. The delay is read only when four or more bytes arrive,
            // little-endian from bytes 2 and 3; for example, 0x2C and 0x01 give 44 + 256 = 300 s.
            // With fewer bytes, mDelayInSec keeps whatever value it held before.
            mDevice = (PeripheralIds)data[0];
            mIsPowerOn = data[1] == 0x01;
            if (data.Length >= 4)
            {
                mDelayInSec = data[2] + (data[3] * 0x100);
            }
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            HardwareResponseCodes responseCode;
            // Any other device, or a power-on request, gives NotSupported. A delay of 0 returns
            // Success without killing power. Delays from 30 to 600 s are accepted. A null delay
            // fails both range comparisons, because lifted comparisons with null are false, so it
            // reaches the last branch and waits 0 s.
            if (mDevice != PeripheralIds.PC_Motherboard || (mIsPowerOn == true))
            {
                responseCode = HardwareResponseCodes.NotSupported;
            }
            else if (mDelayInSec == 0)
            {
                responseCode = HardwareResponseCodes.Success;
            }
            else if ((mDelayInSec < 30) || (mDelayInSec > 600))
            {
                responseCode = HardwareResponseCodes.BadData;
            }
            else
            {
                responseCode = HardwareResponseCodes.Success;
                // The pre-kill action runs synchronously before the reply is sent. The kill itself
                // runs on the thread pool after the wait, so the Success reply goes out first.
                mPreKillPower?.Invoke();
                Task.Run(() =>
                {
                    // Wait for PC to shutdown.
                    Thread.Sleep(mDelayInSec.GetValueOrDefault() * 1000);
                    // Kill PC.
                    mKillPower?.Invoke();
                });
            }
            new ResponseHandler(responseCode).Respond(sendMessage);
        }
    }
}
