/*
 * Owns two KSZ8895 Ethernet switch chips on SPI chip selects 0 and 1, and gives each its own
 * power-down and reset pin callbacks. Connect must run before StartSwitches or any wake, because
 * each chip opens its SPI device only inside its own Connect. Connect brings the chips up one
 * after the other, and each one blocks for its reset sequence. Only the second chip can be put to
 * sleep and woken, and those results go back through a response-code callback rather than as
 * exceptions.
 */
using System;
using System.Threading.Tasks;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.EthernetSwitch
{
    public class EnetSwitchManager : IDisposable
    {
        private const string LOG_PREFIX = "ETH";

        private KSZ8895 mSwitch1;
        private KSZ8895 mSwitch2;

        public EnetSwitchManager(Action<bool> powerDownCallback0, Action<bool> resetCallback0, Action<bool> powerDownCallback1, Action<bool> resetCallback1)
        {
            mSwitch1 = new KSZ8895(0, powerDownCallback0, resetCallback0);
            mSwitch2 = new KSZ8895(1, powerDownCallback1, resetCallback1);
        }

        public void Dispose()
        {
            if (mSwitch1 != null)
            {
                mSwitch1.Dispose();
                mSwitch1 = null;
            }

            if (mSwitch2 != null)
            {
                mSwitch2.Dispose();
                mSwitch2 = null;
            }
        }
        public async Task Connect()
        {
            // These run in sequence, so the second chip's reset starts only after the first chip
            // has finished its reset of about 1.2 s.
            await mSwitch1.Connect();
            await mSwitch2.Connect();
        }

        public void StartSwitches()
        {
            mSwitch1.StartSwitch();
            mSwitch2.StartSwitch();
        }

        public string Status1FromAllPorts()
        {
            throw new NotSupportedException("Enet Switch read not supported due to switches not being populated on some boards due to shortages.");
        }

        /// <summary>
        /// Powering down goes only through the pin callback, so no SPI traffic happens here. An
        /// exception from the callback becomes SwitchSleepFailed.
        /// </summary>
        public void SleepSwitch2(Action<HardwareResponseCodes> callback)
        {
            try
            {
                mSwitch2.IsPowerOn = false;
                DisplayLogHelper.Add(LOG_PREFIX, "Switch2 Power OFF");
                callback?.Invoke(HardwareResponseCodes.Success);
            }
            catch (Exception ex)
            {
                DisplayLogHelper.Add(LOG_PREFIX, $"SleepSwitch2: {ex.Message}");
                callback?.Invoke(HardwareResponseCodes.SwitchSleepFailed);
            }
        }

        public void WakeSwitch2(Action<HardwareResponseCodes> callback)
        {
            try
            {
                // The previous power state decides whether the chip needs restarting. If it was
                // already on, the power pin is simply driven again and Success is reported with no
                // delay and no SPI write.
                var pwrState = mSwitch2.IsPowerOn;
                mSwitch2.IsPowerOn = true;
                if (pwrState == false)
                {
                    System.Threading.Thread.Sleep(1000); //Time to startup before trying to talk to it. Otherwise SPI crashes.
                    mSwitch2.StartSwitch();
                    DisplayLogHelper.Add(LOG_PREFIX, "Switch2 Power ON");
                }

                callback?.Invoke(HardwareResponseCodes.Success);
            }
            catch (Exception ex)
            {
                DisplayLogHelper.Add(LOG_PREFIX, $"WakeSwitch2: {ex.Message}");
                callback?.Invoke(HardwareResponseCodes.SwitchWakeFailed);
            }
        }
    }
}
