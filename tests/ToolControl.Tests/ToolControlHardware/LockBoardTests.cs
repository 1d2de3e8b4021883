using System.Device.Gpio;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ToolBoxLockBoard;
using ToolControlHardware.Batteries;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi;
using ToolControlHardware.LockBoardPi.BoardHardware;
using ToolControlHardware.LockBoardPi.IO_Expander;
using ToolControlHardware.LockBoardPi.PowerSystem;
using Xunit;
using Low = ToolControlHardware.Batteries.BatteryControlStatusFlags.BatteryControlStatusLowFlags;
using High = ToolControlHardware.Batteries.BatteryControlStatusFlags.BatteryControlStatusHighFlags;

namespace ToolControl.Tests.ToolControlHardware
{
    /// <summary>
    /// The name links this definition to the Collection attribute on the test class. It shares no
    /// fixture.
    /// </summary>
    [CollectionDefinition(nameof(LockBoardTests), DisableParallelization = true)]
    public class LockBoardCollection
    {
    }

    //  Each test sends the PC's commands through HardwareSocketInterface to the board wired as Main wires it
    [Collection(nameof(LockBoardTests))]
    public class LockBoardTests
    {
        /// <summary>
        /// Cast once so the expected byte arrays can hold it.
        /// </summary>
        private const byte SUCCESS = (byte)HardwareResponseCodes.Success;

        [Fact]
        public async Task CameraEcho_AnswersWithThePayload()
        {
            using var rig = await LockBoardRig.Start();
            // The three data bytes come back unchanged after the id and the code.
            Assert.Equal(new byte[] { 0, SUCCESS, 1, 2, 3 }, rig.Pc.Ask(HardwareCommands.CameraEcho, 1, 2, 3));
        }

        [Fact]
        public async Task LockBox_UnlocksAndLocks_AndRequestLockStatusReportsEachState()
        {
            using var rig = await LockBoardRig.Start();
            // A fresh board reports status 0. LockBox 1 makes it 1 and drives the lock sensor pin
            // low, and LockBox 0 brings back 0.
            Assert.Equal(new byte[] { 0, SUCCESS, 0 }, rig.Pc.Ask(HardwareCommands.RequestLockStatus));

            Assert.Equal(SUCCESS, rig.Pc.Ask(HardwareCommands.LockBox, 1)[1]);
            Assert.Equal(PinValue.Low, rig.Board.Gpio[(int)GPIO_Definition.LockSensor]);
            Assert.Equal(new byte[] { 0, SUCCESS, 1 }, rig.Pc.Ask(HardwareCommands.RequestLockStatus));

            Assert.Equal(SUCCESS, rig.Pc.Ask(HardwareCommands.LockBox, 0)[1]);
            Assert.Equal(new byte[] { 0, SUCCESS, 0 }, rig.Pc.Ask(HardwareCommands.RequestLockStatus));
        }

        [Fact]
        public async Task SetLockSwitchCount_SetsTheLockDelaysFromTheLegacyCounts()
        {
            using var rig = await LockBoardRig.Start();
            // The four bytes are the legacy counts. The assertions fix the delays they must yield:
            // 100 ms to lock and 20 ms to unlock.
            Assert.Equal(SUCCESS, rig.Pc.Ask(HardwareCommands.SetLockSwitchCount, 0xDC, 0x05, 0xBC, 0x02)[1]);
            Assert.Equal(100, rig.Mediator.Lock.LockDelay_ms);
            Assert.Equal(20, rig.Mediator.Lock.UnlockDelay_ms);
        }

        [Fact]
        public async Task SetSystemLEDs_SwitchesFrontAndRearLeds()
        {
            using var rig = await LockBoardRig.Start();
            // Masks port 0's output down to the two illumination bits so other pins can't affect
            // the comparison.
            IO_5V_Pins_Port0 Leds() => (IO_5V_Pins_Port0)rig.Board.Io5V.Output(0) & (IO_5V_Pins_Port0.IlluminationFront | IO_5V_Pins_Port0.IlluminationRear);

            // The first byte picks front (1) or rear (0) and the second sets the state. As the
            // asserts show, 'A' switches a light on and '@' switches it off.
            Assert.Equal(SUCCESS, rig.Pc.Ask(HardwareCommands.SetSystemLEDs, 1, (byte)'A')[1]);
            Assert.Equal(IO_5V_Pins_Port0.IlluminationFront, Leds());
            // Switching a light on also sets the LED power enable bit.
            Assert.True(((IO_5V_Pins_Port0)rig.Board.Io5V.Output(0)).HasFlag(IO_5V_Pins_Port0.IlluminationLedPowerEnable));
            Assert.Equal(SUCCESS, rig.Pc.Ask(HardwareCommands.SetSystemLEDs, 1, (byte)'@')[1]);
            Assert.Equal(SUCCESS, rig.Pc.Ask(HardwareCommands.SetSystemLEDs, 0, (byte)'A')[1]);
            Assert.Equal(IO_5V_Pins_Port0.IlluminationRear, Leds());
        }

        [Fact]
        public async Task SetCameraPowerState_SwitchesOneCameraOrAll_AndRefusesAnUnknownCamera()
        {
            using var rig = await LockBoardRig.Start();
            var cameraPins = new[] { GPIO_Definition.Camera1PowerEnable, GPIO_Definition.Camera2PowerEnable, GPIO_Definition.Camera3PowerEnable,
                GPIO_Definition.Camera4PowerEnable, GPIO_Definition.Camera5PowerEnable, GPIO_Definition.Camera6PowerEnable };

            // The second byte picks the camera. 3 powers only Camera3's pin, 255 switches all six,
            // and 7 is refused with BadData. The first byte, 2 or 3, sets the state as the asserts
            // show.
            Assert.Equal(SUCCESS, rig.Pc.Ask(HardwareCommands.SetCameraPowerState, 2, 3)[1]);
            Assert.Equal(new[] { false, false, true, false, false, false }, cameraPins.Select(p => rig.Board.Gpio[(int)p] == PinValue.High));
            Assert.Equal(SUCCESS, rig.Pc.Ask(HardwareCommands.SetCameraPowerState, 3, 255)[1]);
            Assert.All(cameraPins, p => Assert.Equal(PinValue.Low, rig.Board.Gpio[(int)p]));
            Assert.Equal((byte)HardwareResponseCodes.BadData, rig.Pc.Ask(HardwareCommands.SetCameraPowerState, 2, 7)[1]);
        }

        [Fact]
        public async Task SetSystemMode_IsConfirmedWhenACameraPollsAndEchoesTheMode()
        {
            using var rig = await LockBoardRig.Start();
            var board = new IPEndPoint(IPAddress.Loopback, rig.Settings.CameraPort);
            var mode = (byte)SystemModes.MaintenanceUnlocked;
            // This is sent without Ask, because the success answer comes only after a camera
            // confirms the mode.
            rig.Pc.CommandSend(HardwareCommands.SetSystemMode, new[] { mode });

            byte reply = 0;
            var deadline = System.DateTime.UtcNow.AddSeconds(10);
            // Polls every 20 ms for up to 10 s until the board answers RequestMode with the new
            // mode and bit 0x80 set.
            while (reply != (mode | 0x80) && System.DateTime.UtcNow < deadline)
            {
                await Task.Delay(20);
                rig.Camera.Send(new[] { (byte)CameraCommands.RequestMode }, 1, board);
                IPEndPoint from = null;
                reply = rig.Camera.Receive(ref from)[0];
            }
            Assert.Equal(mode | 0x80, reply);
            // Echoing the bare mode confirms it, and only then does the success response arrive.
            rig.Camera.Send(new[] { mode }, 1, board);
            Assert.Equal(SUCCESS, rig.Pc.Next(HardwareCommands.ResponseCmd)[1]);
        }

        [Fact]
        public async Task GetBootStatus_ReportsVersionAndChecksums()
        {
            using var rig = await LockBoardRig.Start();
            rig.Pc.CommandSend(HardwareCommands.GetBootStatus, new byte[0]);
            // Boot status comes as its own ReportBootStatus message, not as a ResponseCmd.
            var status = new BootStatusResponse(rig.Pc.Next(HardwareCommands.ReportBootStatus));
            Assert.Equal(BootStatusResponse.BootModeStatusValues.BOOT_APP_RUNNING, status.BootModeStatus);
            Assert.Equal(FirmwareConsts.LockBoardPiVersion, status.Version);
            Assert.Equal(FirmwareConsts.LockBoardPiCheckSum, status.CalculatedChecksum);
            Assert.Equal(FirmwareConsts.LockBoardPiCheckSum, status.StoredChecksum);
        }

        [Fact]
        public async Task RequestBatteryControlStatus_IsAnswered_ThenTheStatusFromTheChargersAndBatteriesFollows()
        {
            using var rig = await LockBoardRig.Start();
            // The request is answered with success and no data. The status messages follow
            // separately.
            Assert.Equal(new byte[] { 0, SUCCESS }, rig.Pc.Ask(HardwareCommands.RequestBatteryControlStatus));

            // Several BatteryControlStatusResponse messages arrive, so they are told apart by the
            // first byte, the peripheral id.
            var status = rig.Pc.Next(HardwareCommands.BatteryControlStatusResponse, p => p[0] == (byte)PeripheralIds.BatteryControlBoard);
            Assert.Equal((byte)PeripheralHealthCodes.StatusLow, status[1]);
            // Bytes 2 and 3 hold the low flags, low byte first: charger 01's two slots and UPS
            // slot 1 are present.
            Assert.Equal(Low.Charger01Slot1Present | Low.Charger01Slot2Present | Low.Charger_UPS_Slot1Present, (Low)(status[2] | status[3] << 8));
            Assert.Equal((byte)PeripheralHealthCodes.StatusHigh, status[4]);
            // Bytes 5 and 6 hold the high flags, where UPS_HasAC shows the board running on AC.
            Assert.Equal(High.Charger01Slot1Charging | High.Charger_UPS_Slot1Charging | High.UPS_HasAC, (High)(status[5] | status[6] << 8));

            var battery = rig.Pc.Next(HardwareCommands.BatteryControlStatusResponse, p => p[0] == (byte)PeripheralIds.Battery02);
            // In battery 02's message, bytes 4 to 6 are the ChargeLevel code followed by 90 and 0.
            Assert.Equal(new byte[] { (byte)PeripheralHealthCodes.ChargeLevel, 90, 0 }, battery.Skip(4).Take(3));
        }

        [Fact]
        public async Task BatteryEjectMode_PowersOnTheChargersHeldOffOnBatteryPower()
        {
            using var rig = await LockBoardRig.Start();
            // Without AC the board holds chargers 02 and 03 off. The test waits for a status
            // message that shows this.
            rig.Board.SetAcPresent(false);
            rig.Pc.Ask(HardwareCommands.RequestBatteryControlStatus);
            var held = rig.Pc.Next(HardwareCommands.BatteryControlStatusResponse, p => p[0] == (byte)PeripheralIds.BatteryControlBoard && ((High)(p[5] | p[6] << 8)).HasFlag(High.Charger02_PowerDown));
            Assert.Equal(High.Charger02_PowerDown | High.Charger03_PowerDown, (High)(held[5] | held[6] << 8));

            // Eject mode answers success and must power every charger back on.
            Assert.Equal(new byte[] { 0, SUCCESS }, rig.Pc.Ask(HardwareCommands.BatteryEjectMode, 1));
            Assert.All(rig.Board.Chargers, c => Assert.False(c.PowerOff));
        }

        [Fact]
        public async Task ReadChargerRegister_ReadsABatteryOrTheChargerBehindTheSwitch()
        {
            using var rig = await LockBoardRig.Start();
            // Each read answers with two data bytes, low byte first. The battery register read
            // gives 60, and the charger behind the switch gives 1.
            Assert.Equal(new byte[] { 0, SUCCESS, 60, 0 }, rig.Pc.Ask(HardwareCommands.ReadChargerRegister, 1, 0, (byte)ATC_Batt_2_04850A.Commands.RelativeStateOfCharge));
            Assert.Equal(new byte[] { 0, SUCCESS, 1, 0 }, rig.Pc.Ask(HardwareCommands.ReadChargerRegister, 0, 2, (byte)LTC1760.Commands.BatterySystemStateCont));
        }

        [Fact]
        public async Task SetPowerState_AcceptsAShutdownDelay_AndRefusesOneOutOfRange()
        {
            using var rig = await LockBoardRig.Start();
            // A delay byte of 10 is refused with BadData and 30 is accepted. The other bytes are
            // the same in both calls.
            Assert.Equal((byte)HardwareResponseCodes.BadData, rig.Pc.Ask(HardwareCommands.SetPowerState, (byte)PeripheralIds.PC_Motherboard, 0, 10, 0)[1]);
            Assert.Equal(SUCCESS, rig.Pc.Ask(HardwareCommands.SetPowerState, (byte)PeripheralIds.PC_Motherboard, 0, 30, 0)[1]);
            // The pin is active low, so High means the power was not cut at once.
            Assert.Equal(PinValue.High, rig.Board.Gpio[(int)GPIO_Definition.PowerKill_ActiveLow]);
        }

        //  TCP may end a read inside a frame's header: the rest of the frame comes with the next read
        [Fact]
        public async Task AFrameSplitInItsHeader_IsReceivedWhole()
        {
            // A bare listener plays the board so the test controls exactly how the frame is split.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using var pc = new PcLink(((IPEndPoint)listener.LocalEndpoint).Port);
            pc.StartConnecting();
            using var board = await listener.AcceptTcpClientAsync();
            listener.Stop();
            // NoDelay turns off Nagle's algorithm, so the small first write goes out on its own.
            board.NoDelay = true;
            var frame = EE_CommandWrapper.CreateEECommand(HardwareCommands.ResponseCmd, new byte[] { 0, SUCCESS });
            // Sends only the first 3 bytes of the header, then pauses so the link reads them apart
            // from the rest.
            await board.GetStream().WriteAsync(frame, 0, 3);
            await Task.Delay(200);
            await board.GetStream().WriteAsync(frame, 3, frame.Length - 3);
            // The two data bytes arrive as a single message.
            Assert.Equal(new byte[] { 0, SUCCESS }, pc.Next(HardwareCommands.ResponseCmd));
        }

        [Fact]
        public async Task UnknownCommand_AnswersBadCommand_AndShortData_AnswersBadData()
        {
            using var rig = await LockBoardRig.Start();
            // TakeImage is not handled by this board, so it gets BadCommand. LockBox without its
            // data byte gets BadData.
            Assert.Equal(new byte[] { 0, (byte)HardwareResponseCodes.BadCommand }, rig.Pc.Ask(HardwareCommands.TakeImage));
            Assert.Equal(new byte[] { 0, (byte)HardwareResponseCodes.BadData }, rig.Pc.Ask(HardwareCommands.LockBox));
        }
    }
}
