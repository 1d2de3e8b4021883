// Stand-in for the lock board's devices, used when the machine has no /dev/i2c-1, /dev/spidev0.*, /dev/gpiochip0:
// the GPIO pins, I2C bus 1 (two PCAL6416A expanders, the TCA9544 SMBus switch, an LTC1760 charger on each
// switch channel with its smart batteries) and the two KSZ8895 switches on SPI0. The lock sensor follows
// the lock motor: a motor run turns the lock over and the sensor changes.
using System;
using System.Device.Gpio;
using System.Threading.Tasks;
using ToolControlHardware.LockBoardPi.BoardHardware;
using ToolControlHardware.LockBoardPi.EthernetSwitch;
using ToolControlHardware.LockBoardPi.IO_Expander;

namespace ToolControlHardware.Stubs
{
    public class StandInLockBoard
    {
        private const int LOCK_TRAVEL_MS = 400;

        private bool mMotorRunning;

        public StandInGpioDriver Gpio { get; } = new StandInGpioDriver();
        public StandInPcal6416a Io5V { get; }
        public StandInPcal6416a Io3_3V { get; }
        public StandInTca9544 SmbusSwitch { get; } = new StandInTca9544();

        //  On switch channels 0 (UPS) to 3
        public StandInLtc1760[] Chargers { get; } = { new StandInLtc1760(), new StandInLtc1760(), new StandInLtc1760(), new StandInLtc1760() };

        //-----------------------------------------------------------------------------------
        public StandInLockBoard()
        {
            Io5V = new StandInPcal6416a(OnOutputChanged);
            Io3_3V = new StandInPcal6416a(OnOutputChanged);
            Chargers[0].Batteries[0] = new StandInSmartBattery(80, 101);
            Chargers[1].Batteries[0] = new StandInSmartBattery(60, 102);
            Chargers[1].Batteries[1] = new StandInSmartBattery(90, 103);
            Gpio.Set((int)GPIO_Definition.LockSensor, PinValue.High);
        }

        //-----------------------------------------------------------------------------------
        //  Hands the stand-in buses to the code and returns the GPIO controller on the stand-in pins
        public GpioController Install()
        {
            AbstractI2cDeviceManager.UseBus(new StandInI2cBus(this));
            KSZ8895.CreateDevice = settings => new StandInKsz8895(settings);
            return new GpioController(Gpio);
        }

        //-----------------------------------------------------------------------------------
        public void SetAcPresent(bool isPresent)
        {
            foreach (var charger in Chargers)
            {
                charger.AcPresent = isPresent;
            }
        }

        //-----------------------------------------------------------------------------------
        public StandInI2cChip ChipAt(int address)
        {
            switch ((I2C_Addresses)address)
            {
                case I2C_Addresses.IO_5V:
                    return Io5V;
                case I2C_Addresses.IO_3_3V:
                    return Io3_3V;
                case I2C_Addresses.SmbusSwitch:
                    return SmbusSwitch;
                case I2C_Addresses.Charger:
                    return SelectedCharger();
                case I2C_Addresses.Battery:
                    return SelectedCharger()?.SelectedBattery;
                default:
                    return null;
            }
        }

        //-----------------------------------------------------------------------------------
        private StandInLtc1760 SelectedCharger() => SmbusSwitch.Channel is int channel ? Chargers[channel] : null;

        //-----------------------------------------------------------------------------------
        private bool IsMotorRunning()
        {
            var io5V = (IO_5V_Pins_Port0)Io5V.Output(0);
            var io3_3V = (IO_3_3V_Pins_Port0)Io3_3V.Output(0);
            return io5V.HasFlag(IO_5V_Pins_Port0.LockDrive) && !io5V.HasFlag(IO_5V_Pins_Port0.LockDrive_ActiveLow) &&
                   io5V.HasFlag(IO_5V_Pins_Port0.LockSleep_ActiveLow) && io3_3V.HasFlag(IO_3_3V_Pins_Port0.LockPowerEnable);
        }

        //-----------------------------------------------------------------------------------
        private void OnOutputChanged()
        {
            var isRunning = IsMotorRunning();
            if (isRunning && !mMotorRunning)
            {
                Task.Delay(LOCK_TRAVEL_MS).ContinueWith(t =>
                {
                    if (IsMotorRunning())
                    {
                        var sensor = (int)GPIO_Definition.LockSensor;
                        Gpio.Set(sensor, Gpio[sensor] == PinValue.High ? PinValue.Low : PinValue.High);
                    }
                });
            }
            mMotorRunning = isRunning;
        }
    }
}
