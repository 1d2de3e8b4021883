/*
 * Drives one KSZ8895 switch chip through an SPI device and two pin callbacks, one for power-down
 * and one for reset. Connect opens the SPI device on bus 0, using the channel as chip select, and
 * then runs the blocking reset sequence. StartSwitch can only follow Connect, because Write uses
 * the device opened there. The power state is cached in a field and mirrored to the power-down
 * pin, whose level is the inverse of IsPowerOn. Writes go out as three-byte frames of command,
 * register and value.
 */
using System;
using System.Threading.Tasks;
using System.Device.Spi;

namespace ToolControlHardware.LockBoardPi.EthernetSwitch
{
    public class KSZ8895 : IDisposable
    {
        const int POWER_DOWN_MS = 100;
        const int RESET_WIDTH_MS = 100;
        //See Datasheet "SYSTEM RESET" for reset method timing. Currently takes up to 149ms, could be up to 200 for chip 2. Add in SPI response time. Just wait a second.
        const int RESET_RECOVERY_MS = 1000;

        private readonly byte mChannel;
        private SpiDevice mDevice;
        private readonly Action<bool> mPowerDownController;
        private readonly Action<bool> mResetController;

        /// <summary>
        /// Every instance uses this static factory to open its SPI device. Replacing it changes how
        /// all chips get their device, for example to supply a substitute device.
        /// </summary>
        public static Func<SpiConnectionSettings, SpiDevice> CreateDevice { get; set; } = SpiDevice.Create;

        public KSZ8895(byte channel, Action<bool> powerDownController, Action<bool> resetController)
        {
            mChannel = channel;
            mPowerDownController = powerDownController;
            mResetController = resetController;
        }

        public void Dispose()
        {
            if (mDevice != null)
            {
                mDevice.Dispose();
                mDevice = null;
            }
        }

        /// <summary>
        /// Power is cut and reset is asserted together. Power comes back after 100 ms while reset
        /// stays asserted, reset is released 100 ms later, and a further 1000 ms lets the chip
        /// recover. The calling thread blocks for about 1.2 s in total.
        /// </summary>
        public void Reset()
        {
            IsPowerOn = false;
            mResetController(true);

            Task.Delay(POWER_DOWN_MS).Wait();
            IsPowerOn = true;

            Task.Delay(POWER_DOWN_MS).Wait();
            mResetController(false);

            Task.Delay(RESET_RECOVERY_MS).Wait();
        }


        private bool mIsPowerOn;

        public bool IsPowerOn
        {
            get => mIsPowerOn;
            set
            {
                mIsPowerOn = value;
                // True means power down, so setting IsPowerOn to false passes true to the
                // callback. The field is set before the callback runs, so a callback that throws
                // still leaves the new value cached.
                mPowerDownController(!mIsPowerOn);
            }
        }

        public async Task Connect()
        {
            var settings = new SpiConnectionSettings(0, mChannel)
            {
                ClockFrequency = 6_250_000,
                Mode = SpiMode.Mode3
            };

            // Device creation runs on the thread pool so the caller's thread is not held while the
            // device opens. Reset then runs synchronously.
            mDevice = await Task.Run(() => { return CreateDevice(settings); });

            Reset();
        }

        public void StartSwitch()
        {
            // Sets bit 0 of register 0x01 and writes zero to every other bit of that register.
            Write(Registers.ChipId1_StartSwitch, (byte)ChipId0_StartSwitchFlags.StartSwitch);
        }

        enum Commands
        {
            Write = 0x02,
            Read = 0x03
        }

        private void Write(Registers register, byte data)
        {
            try
            {
                // The frame is the write command byte 0x02, then the register address, then the
                // data byte.
                mDevice.Write(new byte[] { (byte)Commands.Write, (byte)register, data });
            }
            catch (Exception)
            {
                throw;
            }
        }

        public byte Read(Registers register)
        {
            throw new NotSupportedException("Enet Switch read not supported due to switches not being populated on some boards due to shortages.");
        }

        public Port_Status1Flags GetPortStatus1(int port)
        {
            throw new NotSupportedException("Enet Switch read not supported due to switches not being populated on some boards due to shortages.");
        }

        public enum Registers //SEE Datasheet will all the registers
        {
            ChipId0 = 0x0,

            ChipId1_StartSwitch = 0x01,

            Port1Status0 = 0x19,
            Port1Status1 = 0x1E,

            Port2Status0 = 0x29,
            Port2Status1 = 0x2E,

            Port3Status0 = 0x39,
            Port3Status1 = 0x3E,

            Port4Status0 = 0x49,
            Port4Status1 = 0x4E,

            Port5Status0 = 0x59,
            Port5Status1 = 0x5E
        }

        [Flags]
        enum ChipId0_StartSwitchFlags
        {
            StartSwitch = 1 << 0
        }

        /// <summary>
        /// Bit layout of each port's second status register, from bit 7 down to bit 0.
        /// </summary>
        [Flags]
        public enum Port_Status1Flags
        {
            MDI = 1 << 7,
            AN_Done = 1 << 6,
            LinkGood = 1 << 5,
            FlowControlCapable = 1 << 4,
            FullDuplex100BTCapable = 1 << 3,
            HalfDuplex100BTCapable = 1 << 2,
            FullDuplex10BTCapable = 1 << 1,
            HalfDuplex10BTCapable = 1 << 0,
        }
    }
}
