/*
 * Brings up the lock board. It opens the GPIO pins, configures the two I/O expanders, then creates
 * the lock, camera, illumination, Ethernet switch and power managers, each given small lambdas
 * that turn its requests into expander or GPIO writes. The PC link is opened last. Start must run
 * before the managers or handlers are used, since the properties stay null until it reaches them.
 * Each PC command gets a handler from GetCommandHandler, and connection changes start or stop the
 * power health updates. Dispose takes down the PC link first and the GPIO controller it was given
 * last.
 */
using System;
using System.Device.Gpio;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.BoardHardware;
using ToolControlHardware.LockBoardPi.CameraSystem;
using ToolControlHardware.LockBoardPi.EthernetSwitch;
using ToolControlHardware.LockBoardPi.IlluminationSystem;
using ToolControlHardware.LockBoardPi.IO_Expander;
using ToolControlHardware.LockBoardPi.LockSystem;
using ToolControlHardware.LockBoardPi.PC_Communication;
using ToolControlHardware.LockBoardPi.PowerSystem;

namespace ToolControlHardware.LockBoardPi.Mediator
{
    //  The board wiring: the managers on their pins and chips, and the PC commands on their handlers
    public class LockBoardMediator : IDisposable
    {
        private const string LOG_PREFIX = "BOARD";

        private readonly LockBoardSettings mSettings;
        private readonly GpioController mGpio;
        private readonly Action mRestart;

        /// <summary>
        /// Most manager outputs are bits on Port0 or Port1 of one of these two expanders, set
        /// through Change.
        /// </summary>
        private PCAL6416A mIo5V;
        private PCAL6416A mIo3_3V;
        private EnetSwitchManager mEnetSwitch;
        private PC_CommunicationManager mPcCommunication;

        /// <summary>
        /// Set by Start: null before it runs, and null if Start fails before reaching them, which
        /// is why Dispose uses ?. on them.
        /// </summary>
        public LockManager Lock { get; private set; }
        public CameraManager Camera { get; private set; }
        public IlluminationManager Illumination { get; private set; }
        public PowerSystemManager PowerSystem { get; private set; }

        //-----------------------------------------------------------------------------------
        public LockBoardMediator(LockBoardSettings settings, GpioController gpio, Action restart)
        {
            mSettings = settings;
            mGpio = gpio;
            mRestart = restart;
        }

        //-----------------------------------------------------------------------------------
        public async Task Start()
        {
            DisplayLogHelper.Add(LOG_PREFIX, "Starting", mSettings.ToString());
            // Pins must be open first, because the expander resets are written through Pin();
            // OpenPins leaves those active-low resets High, their inactive level.
            OpenPins();

            mIo5V = new PCAL6416A((byte)I2C_Addresses.IO_5V, Pin(GPIO_Definition.IO_5V_Reset_ActiveLow));
            await mIo5V.Connect();
            // Each expander gets Configure with the Inputs masks, then Output with the defaults
            // for both ports, before any manager changes a bit.
            mIo5V.Configure(PCAL6416A.Ports.Port0, (byte)IO_5V_Pins_Port0.Inputs);
            mIo5V.Configure(PCAL6416A.Ports.Port1, (byte)IO_5V_Pins_Port1.Inputs);
            mIo5V.Output(PCAL6416A.Ports.Port0, (byte)IO_5V_Pins_Port0.OutputDefaults);
            mIo5V.Output(PCAL6416A.Ports.Port1, (byte)IO_5V_Pins_Port1.OutputDefaults);

            mIo3_3V = new PCAL6416A((byte)I2C_Addresses.IO_3_3V, Pin(GPIO_Definition.IO_3_3V_Reset_ActiveLow));
            await mIo3_3V.Connect();
            mIo3_3V.Configure(PCAL6416A.Ports.Port0, (byte)IO_3_3V_Pins_Port0.Inputs);
            mIo3_3V.Configure(PCAL6416A.Ports.Port1, (byte)IO_3_3V_Pins_Port1.Inputs);
            mIo3_3V.Output(PCAL6416A.Ports.Port0, (byte)IO_3_3V_Pins_Port0.OutputDefaults);
            mIo3_3V.Output(PCAL6416A.Ports.Port1, (byte)IO_3_3V_Pins_Port1.OutputDefaults);

            // Active-low pins get the negated value, so sleep = true writes false to
            // LockSleep_ActiveLow. The sensor reads true at High, its edge callback passes true on
            // a rising edge, and PriorityDispatch is how the lock manager gets a highest-priority
            // thread.
            Lock = new LockManager(
                on => mIo5V.Change(on, PCAL6416A.Ports.Port0, (byte)IO_5V_Pins_Port0.LockDrive, (byte)IO_5V_Pins_Port0.LockDrive_ActiveLow),
                sleep => mIo5V.Change(!sleep, PCAL6416A.Ports.Port0, (byte)IO_5V_Pins_Port0.LockSleep_ActiveLow),
                on => mIo3_3V.Change(on, PCAL6416A.Ports.Port0, (byte)IO_3_3V_Pins_Port0.LockPowerEnable),
                () => mGpio.Read((int)GPIO_Definition.LockSensor) == PinValue.High,
                () => DisplayLogHelper.Add(LOG_PREFIX, mIo5V.LogInfo()),
                ReportError,
                callback => mGpio.RegisterCallbackForPinValueChangedEvent((int)GPIO_Definition.LockSensor, PinEventTypes.Rising | PinEventTypes.Falling,
                    (sender, args) => callback(args.ChangeType == PinEventTypes.Rising)),
                PriorityDispatch);

            // The six power-enable pins go in camera order 1..6. Sleep and fast boot are
            // active-low expander bits, so they are negated, and both ports come from the
            // settings.
            Camera = new CameraManager(
                sleep => mIo5V.Change(!sleep, PCAL6416A.Ports.Port0, (byte)IO_5V_Pins_Port0.CameraSleep_ActiveLow),
                new[]
                {
                    Pin(GPIO_Definition.Camera1PowerEnable),
                    Pin(GPIO_Definition.Camera2PowerEnable),
                    Pin(GPIO_Definition.Camera3PowerEnable),
                    Pin(GPIO_Definition.Camera4PowerEnable),
                    Pin(GPIO_Definition.Camera5PowerEnable),
                    Pin(GPIO_Definition.Camera6PowerEnable)
                },
                fastBoot => mIo5V.Change(!fastBoot, PCAL6416A.Ports.Port0, (byte)IO_5V_Pins_Port0.CameraFastBoot_ActiveLow))
            {
                Port = mSettings.CameraPort,
                ReplyPort = mSettings.CameraReplyPort
            };

            Illumination = new IlluminationManager(
                on => mIo5V.Change(on, PCAL6416A.Ports.Port0, (byte)IO_5V_Pins_Port0.IlluminationFront),
                on => mIo5V.Change(on, PCAL6416A.Ports.Port0, (byte)IO_5V_Pins_Port0.IlluminationRear),
                on => mIo5V.Change(on, PCAL6416A.Ports.Port0, (byte)IO_5V_Pins_Port0.IlluminationLedPowerEnable),
                Pin(GPIO_Definition.IlluminationPowerEnable));
            // Illumination power is switched on during startup, before the PC link exists.
            Illumination.PowerEnable = true;

            mEnetSwitch = new EnetSwitchManager(
                down => mIo3_3V.Change(!down, PCAL6416A.Ports.Port0, (byte)IO_3_3V_Pins_Port0.Enet1PowerDown_ActiveLow),
                reset => mIo3_3V.Change(!reset, PCAL6416A.Ports.Port0, (byte)IO_3_3V_Pins_Port0.Enet1Reset_ActiveLow),
                down => mIo3_3V.Change(!down, PCAL6416A.Ports.Port0, (byte)IO_3_3V_Pins_Port0.Enet2PowerDown_ActiveLow),
                reset => mIo3_3V.Change(!reset, PCAL6416A.Ports.Port0, (byte)IO_3_3V_Pins_Port0.Enet2Reset_ActiveLow));
            // Connect is awaited before StartSwitches. The four lambdas drive the power-down and
            // reset lines of two switch chips, all active-low, hence the negation.
            await mEnetSwitch.Connect();
            mEnetSwitch.StartSwitches();

            // Status text goes to the common log. The interrupt callback fires on a falling edge
            // of the active-low SMBus interrupt line, and the third lambda reports the interrupt
            // as asserted while that line reads Low.
            PowerSystem = new PowerSystemManager(
                status => Common.Log.Write(status),
                callback => mGpio.RegisterCallbackForPinValueChangedEvent((int)GPIO_Definition.I2C_SMB_Int_ActiveLow, PinEventTypes.Falling,
                    (sender, args) => callback(true)),
                () => mGpio.Read((int)GPIO_Definition.I2C_SMB_Int_ActiveLow) == PinValue.Low);
            // A failed connect is only logged. Startup goes on, so the lock, cameras and PC link
            // still come up, and PowerSystem stays assigned for the handlers that use it.
            try
            {
                await PowerSystem.Connect(on => mIo3_3V.Change(on, PCAL6416A.Ports.Port1, (byte)IO_3_3V_Pins_Port1.SmbusSwitchEnable));
            }
            catch (Exception ex)
            {
                DisplayLogHelper.Add(LOG_PREFIX, "Power system: " + ex.Message, "-");
            }

            // The PC link is created after every manager its handlers use. The second lambda
            // builds the HardwareInterface from the bind address and port in the settings.
            mPcCommunication = new PC_CommunicationManager(GetCommandHandler, () => new HardwareInterface(mSettings.BindAddress, mSettings.Port));
            mPcCommunication.ConnectionChangedEvent += OnPcConnectionChanged;
            // The connection handler and the camera's send path and front-LED setter are in place
            // before Init runs.
            Camera.Start(mPcCommunication.CommandSend, isOn => Illumination.FrontLeds = isOn);
            mPcCommunication.Init();
        }

        //-----------------------------------------------------------------------------------
        public void Dispose()
        {
            // The PC link is disposed first, so no handler reaches a manager that is being
            // disposed; the ?. guards cover a Start that stopped partway. The GPIO controller
            // given to the constructor is disposed last, so the caller must not use it afterwards.
            mPcCommunication?.Dispose();
            Camera?.Dispose();
            Lock?.Dispose();
            PowerSystem?.Dispose();
            mEnetSwitch?.Dispose();
            mIo5V?.Dispose();
            mIo3_3V?.Dispose();
            mGpio.Dispose();
        }

        //-----------------------------------------------------------------------------------
        private ICommandHandler GetCommandHandler(HardwareCommands command)
        {
            // Each call builds a new handler object; a command not listed gets a ResponseHandler
            // carrying BadCommand.
            switch (command)
            {
                case HardwareCommands.SetSystemMode:
                    return new SetSystemModeHandler(Camera.OnSystemModeChanged);
                case HardwareCommands.LockBox:
                    return new LockBoxHandler(Lock);
                case HardwareCommands.RequestLockStatus:
                    return new RequestLockStatusHandler(Lock);
                case HardwareCommands.SetLockSwitchCount:
                    return new SetLockSwitchCountHandler(Lock);
                case HardwareCommands.SetSystemLEDs:
                    return new SetSystemLedHandler(Illumination);
                case HardwareCommands.SetCameraPowerState:
                    return new SetCameraPowerStateHandler(Camera);
                case HardwareCommands.CameraEcho:
                    return new CameraEchoHandler();
                case HardwareCommands.RequestBatteryControlStatus:
                    // The handler gets only the health polling kick, not the power system itself.
                    return new RequestBatteryControlStatusHandler(PowerSystem.HealthPollingKick);
                case HardwareCommands.BatteryEjectMode:
                    return new BatteryEjectModeHandler(PowerSystem);
                case HardwareCommands.ReadChargerRegister:
                    return new ReadChargerRegisterHandler(PowerSystem);
                case HardwareCommands.SetPowerState:
                    // Drives the active-low PowerKill pin Low, its asserted level; OpenPins
                    // started it High.
                    return new SetPowerStateHandler(() => mGpio.Write((int)GPIO_Definition.PowerKill_ActiveLow, PinValue.Low));
                case HardwareCommands.GetBootStatus:
                    // The boot status is BOOT_APP_RUNNING for every request.
                    return new GetBootStatusHandler(BootStatusResponse.BootModeStatusValues.BOOT_APP_RUNNING);
                case HardwareCommands.BootLoaderExecute:
                    return new BootLoaderExecuteHandler(mRestart);
                default:
                    return new ResponseHandler(HardwareResponseCodes.BadCommand);
            }
        }

        //-----------------------------------------------------------------------------------
        private void OnPcConnectionChanged(bool isConnected)
        {
            // On connect, health updates start on the new send path and the lock is checked for an
            // unlock that happened while no PC was connected; on disconnect the updates stop.
            if (isConnected)
            {
                PowerSystem.HealthSendUpdatesStart(mPcCommunication.CommandSend);
                Lock.CheckForUnexpectedUnlock();
            }
            else
            {
                PowerSystem.HealthSendUpdatesStop();
            }
        }

        //-----------------------------------------------------------------------------------
        private void ReportError(ReportErrorStateErrors error, byte[] data)
        {
            // The payload is the error byte followed by data, so error e with data {0x01, 0x02}
            // sends {e, 0x01, 0x02}; null data sends e alone, and before the link exists nothing
            // is sent.
            mPcCommunication?.CommandSend(HardwareCommands.ReportErrorState, new[] { (byte)error }.Concat(data ?? new byte[0]).ToArray());
        }

        //-----------------------------------------------------------------------------------
        private static void PriorityDispatch(Action action)
        {
            // Each call starts a new background thread at highest priority, so a pending action
            // does not keep the process alive at exit.
            new Thread(() => action()) { Priority = ThreadPriority.Highest, IsBackground = true }.Start();
        }

        //-----------------------------------------------------------------------------------
        private void OpenPins()
        {
            foreach (var output in new[] { GPIO_Definition.Camera1PowerEnable, GPIO_Definition.Camera2PowerEnable, GPIO_Definition.Camera3PowerEnable,
                GPIO_Definition.Camera4PowerEnable, GPIO_Definition.Camera5PowerEnable, GPIO_Definition.Camera6PowerEnable, GPIO_Definition.IlluminationPowerEnable })
            {
                // Camera and illumination power enables start Low, off, until a manager switches
                // them.
                mGpio.OpenPin((int)output, PinMode.Output, PinValue.Low);
            }
            foreach (var output in new[] { GPIO_Definition.PowerKill_ActiveLow, GPIO_Definition.IO_3_3V_Reset_ActiveLow, GPIO_Definition.IO_5V_Reset_ActiveLow })
            {
                // These three are active-low, so opening them High keeps the power kill and both
                // expander resets inactive.
                mGpio.OpenPin((int)output, PinMode.Output, PinValue.High);
            }
            mGpio.OpenPin((int)GPIO_Definition.LockSensor, PinMode.Input);
            // The SMBus interrupt is active-low; the pull-up holds it High while nothing drives
            // it.
            mGpio.OpenPin((int)GPIO_Definition.I2C_SMB_Int_ActiveLow, PinMode.InputPullUp);
        }

        //-----------------------------------------------------------------------------------
        private Action<bool> Pin(GPIO_Definition pin) => isHigh => mGpio.Write((int)pin, isHigh ? PinValue.High : PinValue.Low);
    }
}
