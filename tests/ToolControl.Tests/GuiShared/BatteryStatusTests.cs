using System;
using System.Linq;
using System.Threading.Tasks;
using Common.EventAggregator;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.LockBoard_PI;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Validators;
using ToolControl.Tests.Database;
using ToolControl.Tests.ToolControlHardware;
using ToolControlHardware.Batteries;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;
using Xunit;
using Low = ToolControlHardware.Batteries.BatteryControlStatusFlags.BatteryControlStatusLowFlags;
using High = ToolControlHardware.Batteries.BatteryControlStatusFlags.BatteryControlStatusHighFlags;

namespace ToolControl.Tests.GuiShared
{
    /// <summary>
    /// Shares the LockBoardTests collection, so xUnit never runs these tests alongside the lock
    /// board's own.
    /// </summary>
    [Collection(nameof(LockBoardTests))]
    public class BatteryStatusTests
    {
        internal static byte[] Payload(PeripheralIds peripheral, params (PeripheralHealthCodes Code, int Value)[] values)
        {
            // Layout is the peripheral id, then per value a code byte and the value as two bytes,
            // low first; anything above 0xFFFF is dropped.
            return new[] { (byte)peripheral }.Concat(values.SelectMany(v => new[] { (byte)v.Code, (byte)v.Value, (byte)(v.Value >> 8) })).ToArray();
        }

        /// <summary>
        /// Status flags come from the battery control board as two 16-bit values, low word then
        /// high word.
        /// </summary>
        internal static byte[] Flags(Low low, High high) => Payload(PeripheralIds.BatteryControlBoard, (PeripheralHealthCodes.StatusLow, (int)low), (PeripheralHealthCodes.StatusHigh, (int)high));

        //  The device's lock-board hardware joined to the lock board (its stand-in chips) through the PC link of the board's own tests
        [Fact]
        public async Task LockBoardPiHW_ReadsTheBoardsBatteryStatus_AndSetsItsEjectMode()
        {
            using var rig = await LockBoardRig.Start();
            var pair = new CommandExchangePair();
            // Only the board's battery status replies and plain responses cross to the device
            // side, so its other traffic stays on the PC link.
            rig.Pc.MessageReceived += (command, payload) =>
            {
                if (command == HardwareCommands.BatteryControlStatusResponse || command == HardwareCommands.ResponseCmd)
                {
                    pair.RightSide.CommandSend(command, payload);
                }
            };
            pair.RightSide.MessageReceived += (command, payload) =>
            {
                // Responses from the device side are not sent on, so only its requests reach the
                // board.
                if (command != HardwareCommands.ResponseCmd)
                {
                    rig.Pc.CommandSend(command, payload);
                }
            };
            using var hw = new LockBoardPiHW(pair.LeftSide, BatteryControlConfig.WithUPS);
            var updated = new TaskCompletionSource<BatteryControlStatus>();
            hw.BatteryStatusProvider.BatteryStatusUpdated += status => updated.TrySetResult(status);

            // The request goes out on the PC link; the board's answer reaches the hardware object
            // through the bridge above.
            rig.Pc.CommandSend(HardwareCommands.RequestBatteryControlStatus, new byte[0]);
            // A lost message fails the test after 15 seconds instead of hanging it.
            var status = await updated.Task.WaitAsync(TimeSpan.FromSeconds(15));

            Assert.True(status.AC_Present);
            Assert.Equal(new[] { BatteryState.Charging, BatteryState.Idle, BatteryState.NotPresent, BatteryState.NotPresent, BatteryState.NotPresent, BatteryState.NotPresent, BatteryState.Charging, BatteryState.NotPresent },
                status.BatteryStatuses.Select(b => b.BatteryState));
            // Percentages are checked only for the occupied slots; empty slots are skipped.
            Assert.Equal(new[] { 60, 90, 80 }, status.BatteryStatuses.Where(b => b.BatteryIsPresent).Select(b => b.ChargePercentage));
            Assert.Equal(2910, status.BatteryStatuses[0].ChargeLevel);
            Assert.Equal(77.1, status.UPS_Battery.TemperatureDegF);
            Assert.All(status.BatteryStatuses.Where(b => b.BatteryIsPresent), b => Assert.Empty(WcfBatteryValidator.Validate(b)));
            Assert.Equal(3, status.BatteryStatuses.Where(b => b.BatteryIsPresent).Select(b => b.SerialNumber).Distinct().Count());

            var ejected = new TaskCompletionSource<ConditionCodes>();
            // Both flags true; the callback carries the board's condition code.
            hw.BatteryStatusProvider.SetBatteryEjectMode(true, true, result => ejected.TrySetResult(result));
            Assert.Equal(ConditionCodes.Cc_Okay, await ejected.Task.WaitAsync(TimeSpan.FromSeconds(15)));
        }

        [Fact]
        public void StatusFlags_GiveEachSlotsState_TheChargersHeldOff_AndThePowerNotGood()
        {
            var status = new BatteryControlStatus(BatteryControlConfig.WithUPS);
            // A battery's values alone return false; only the flags payload below returns true.
            // ManufactureDate packs year from 1980 in bits 9 up, month in 5-8 and day in 0-4: 21,
            // 3, 14 give 2001-03-14.
            Assert.False(status.ExtractFromHealthPayload(Payload(PeripheralIds.Battery03, (PeripheralHealthCodes.ChargeCapacity, 4000), (PeripheralHealthCodes.ChargeLevel, 50),
                (PeripheralHealthCodes.ManufactureDate, (21 << 9) | (3 << 5) | 14), (PeripheralHealthCodes.SerialNumber, 1234))));
            Assert.True(status.ExtractFromHealthPayload(Flags(Low.Charger01Slot1Present | Low.Charger01Slot1PoweredByBattery | Low.Charger02Slot1Present | Low.Charger03Slot1Present,
                High.Charger02_PowerDown | High.Charger03_PowerDownDueToFault)));

            Assert.False(status.AC_Present);
            // Charger n's slot 1 is index 2(n-1): charger 1 is on battery, charger 2 powered down,
            // charger 3 faulted. Without UPS_HasAC there is no AC.
            Assert.Equal(new[] { BatteryState.Discharging, BatteryState.NotPresent, BatteryState.PoweredOff, BatteryState.NotPresent, BatteryState.Fault_Power_Limit },
                status.BatteryStatuses.Take(5).Select(b => b.BatteryState));
            Assert.True(status.ChargerDisabled.IsChargerDisabled(2));
            Assert.Equal("PNG 3", status.PowerNotGoodText);
            // ChargeLevel 50 of capacity 4000 gives 2000, and the serial is the date as yyyyMMdd
            // followed by the serial number.
            Assert.Equal((2000, "20010314" + "1234", new DateTime(2001, 3, 14)), (status.BatteryStatuses[2].ChargeLevel, status.BatteryStatuses[2].SerialNumber, status.BatteryStatuses[2].ManufacturingDate));

            // Later flags without charger 2's slot present clear what that slot held.
            Assert.True(status.ExtractFromHealthPayload(Flags(Low.Charger01Slot1Present, High.UPS_HasAC)));
            Assert.Null(status.BatteryStatuses[2].SerialNumber);
            // A payload cut short after one byte of a value is refused.
            Assert.False(status.ExtractFromHealthPayload(new byte[] { (byte)PeripheralIds.Battery01, 1 }));
        }

        //  Each status the battery monitor logs is the device's batteries: those present are kept, with a pending update that reports them to the service
        [Fact]
        public void StatusLogged_KeepsThePresentBatteriesOnTheDevice_ForTheService()
        {
            using var rig = new UpdateRig("LK000042");
            void Log(Low present, params PeripheralIds[] batteries)
            {
                var status = new BatteryControlStatus(BatteryControlConfig.WithUPS);
                foreach (var battery in batteries)
                {
                    status.ExtractFromHealthPayload(Payload(battery, (PeripheralHealthCodes.ChargeCapacity, 4000), (PeripheralHealthCodes.ChargeLevel, 50),
                        (PeripheralHealthCodes.ManufactureDate, (21 << 9) | (3 << 5) | 14), (PeripheralHealthCodes.SerialNumber, (int)battery)));
                }
                status.ExtractFromHealthPayload(Flags(present, High.UPS_HasAC));
                // Each call logs a fresh status, so the second replaces what the first stored.
                new BatteryStatusDeviceUpdater(status, rig.DeviceEventInfo).ManageUpdate(new LogInfo(rig.ConnectionString, -1, DateTime.UtcNow), new EventManager(), true);
            }

            Log(Low.Charger01Slot1Present | Low.Charger02Slot1Present, PeripheralIds.Battery01, PeripheralIds.Battery03);
            // Chargers 1 and 2 slot 1 are slots 1 and 3, numbered from 1.
            Assert.Equal("1/3", rig.Scalar("SELECT group_concat(Slot, '/') FROM (SELECT Slot FROM Batteries ORDER BY Slot)"));
            Log(Low.Charger01Slot1Present, PeripheralIds.Battery01);

            // Battery 3's row is gone after the second log; battery 1 keeps its serial and its
            // 2000 charge.
            Assert.Equal($"1/20010314{(int)PeripheralIds.Battery01}/2000", rig.Scalar("SELECT group_concat(Slot || '/' || SerialNumber || '/' || ChargeLevel) FROM Batteries"));
            // Two logs still leave a single pending battery update for location 2.
            Assert.Equal(1L, rig.Scalar($"SELECT COUNT(*) FROM PendingUpdates WHERE UpdateType = {(int)PendingUpdateTypes.BatteryStateChange} AND LocationID = 2"));
        }

        [Fact]
        public void ShutdownCheck_OnBatteryPower_ShutsDownWhenNoUsableBatteryHoldsCharge_AsDamagedWhenChargeIsLeftInFailedOnes()
        {
            var status = new BatteryControlStatus(BatteryControlConfig.FixedUpsOnly);
            status.ExtractFromHealthPayload(Payload(PeripheralIds.BatteryUPS01, (PeripheralHealthCodes.ChargeCapacity, 4000), (PeripheralHealthCodes.ChargeLevel, 40),
                (PeripheralHealthCodes.ManufactureDate, (21 << 9) | (3 << 5) | 14), (PeripheralHealthCodes.SerialNumber, 1)));
            status.ExtractFromHealthPayload(Flags(Low.Charger_UPS_Slot1Present, High.UPS_HasAC));
            // The pair reads (shut down, as damaged); with AC present nothing shuts down.
            Assert.Equal((false, false), BatteryShutdownConstants.ShutdownCheck(status));

            status.ExtractFromHealthPayload(Flags(Low.Charger_UPS_Slot1Present | Low.Charger_UPS_Slot1PoweredByBattery, 0));
            // On battery power, 40% left in a usable battery keeps the device running.
            Assert.Equal((false, false), BatteryShutdownConstants.ShutdownCheck(status));

            // SafetyStatus bit 12 marks the battery failed; charge left in it means a damaged
            // shutdown.
            status.ExtractFromHealthPayload(Payload(PeripheralIds.BatteryUPS01, (PeripheralHealthCodes.SafetyStatus, 1 << 12)));
            Assert.True(status.UPS_Battery.HasFailedError);
            Assert.Equal((true, true), BatteryShutdownConstants.ShutdownCheck(status));

            // Bit 1 alone at 5% can be cleared by discharging, so the shutdown is not counted as
            // damaged.
            status.ExtractFromHealthPayload(Payload(PeripheralIds.BatteryUPS01, (PeripheralHealthCodes.SafetyStatus, 1 << 1), (PeripheralHealthCodes.ChargeLevel, 5)));
            Assert.True(status.CanClearUpsChargeErrorByDischarging());
            Assert.Equal((true, false), BatteryShutdownConstants.ShutdownCheck(status));

            // Bit 12 with bit 1 still counts as failed, so 40% of charge again makes the shutdown
            // damaged.
            status.ExtractFromHealthPayload(Payload(PeripheralIds.BatteryUPS01, (PeripheralHealthCodes.SafetyStatus, (1 << 1) | (1 << 12)), (PeripheralHealthCodes.ChargeLevel, 40)));
            Assert.True(status.UPS_Battery.HasFailedError);
            Assert.Equal((true, true), BatteryShutdownConstants.ShutdownCheck(status));
        }

        //  Without AC, an external battery's over-voltage held off by its disabled charger starts eject mode to discharge it, with no UPS slot
        [Fact]
        public async Task ExternalOnly_OnBatteryPower_StartsEjectModeForAnOverVoltageBattery()
        {
            var status = new BatteryControlStatus(BatteryControlConfig.FixdExternalOnly);
            status.ExtractFromHealthPayload(Payload(PeripheralIds.Battery01, (PeripheralHealthCodes.ChargeCapacity, 4000), (PeripheralHealthCodes.ChargeLevel, 50),
                (PeripheralHealthCodes.ManufactureDate, (21 << 9) | (3 << 5) | 14), (PeripheralHealthCodes.SerialNumber, 1), (PeripheralHealthCodes.SafetyStatus, 1 << 1)));
            // Charger 1 powered down with no UPS_HasAC: on battery power with the over-voltage
            // held off.
            status.ExtractFromHealthPayload(Flags(Low.Charger01Slot1Present, High.Charger01_PowerDown));
            var provider = new global::GuiShared.Device.Hardware.BatteryControlBoard.BatteryStatusProviderMock();
            var ejectMode = new TaskCompletionSource<bool>();
            provider.BatteryEjectModeUpdated += isEjectMode => ejectMode.TrySetResult(isEjectMode);
            try
            {
                provider.TestBatteryStatusUpdated(status);
                Assert.True(await ejectMode.Task.WaitAsync(TimeSpan.FromSeconds(15)));
            }
            finally
            {
                // Disposed even when the wait times out.
                provider.Dispose();
            }
        }
    }
}
