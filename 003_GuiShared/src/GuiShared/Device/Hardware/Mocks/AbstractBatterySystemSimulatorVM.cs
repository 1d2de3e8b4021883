/*
 * The constructor builds one simulated battery per battery status and starts a timer. Each timer
 * tick refreshes with charge levels moving, while AC and eject-mode changes refresh without moving
 * them. A refresh holds the lock while the subclass updates its own state and a new
 * BatteryControlStatus reads each present battery's health payload, then the flags payload. The
 * finished status is handed to TestBatteryStatusUpdated outside the lock.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Timers;
using GuiShared.Device.Hardware.BatteryStatus;
using ToolControlHardware.Batteries;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;
using High = ToolControlHardware.Batteries.BatteryControlStatusFlags.BatteryControlStatusHighFlags;

namespace GuiShared.Device.Hardware.Mocks
{
    //  A battery system without hardware: the simulated batteries charge on AC and run down without it, and every few
    //  seconds their health and the board's status flags go out as the board sends them
    public abstract class AbstractBatterySystemSimulatorVM : BaseBatteryStatusProviderMock
    {
        /// <summary>
        /// Charge levels only change on these ticks, so each battery moves at most one percent per
        /// 5 seconds.
        /// </summary>
        private const int UPDATE_INTERVAL_MSEC = 5000;

        protected readonly IDeviceInfoBase mInfo;
        private readonly BatteryControlConfig mConfig;
        private readonly object mLockObject = new object();
        private PeriodicTimer mUpdateTimer;
        /// <summary>
        /// The simulation starts on AC, so batteries charge rather than run down.
        /// </summary>
        private bool mAcPluggedIn = true;

        protected BatteryControlStatusFlags.ChargerDisables mBatteryChargerDisabledFlags;
        //  The UPS charger's, then the external chargers'
        protected readonly bool[] mPwrNotGood = new bool[4];
        protected bool mBatteryEjectModeActive;

        public List<BatterySimulatorVM> Batteries { get; }

        protected abstract bool ReportPowerNotGoodBits { get; }

        protected abstract void UpdateBatteryStatus_SpecificHardware(bool updateChargeLevels);

        protected AbstractBatterySystemSimulatorVM(IDeviceInfoBase info, BatteryControlConfig initialConfig, bool supportsBatterySystemReset)
            : base(supportsBatterySystemReset)
        {
            mInfo = info;
            mConfig = initialConfig;
            // The simulated batteries follow the order and slots of a status built from the
            // initial configuration.
            Batteries = new BatteryControlStatus(initialConfig).BatteryStatuses.Select(b => new BatterySimulatorVM(b)).ToList();
            BatteryEjectModeUpdated += OnBatteryEjectModeUpdated;
            // The timer passes true so that charge levels step. Setters and eject-mode changes
            // pass false, which only restates flags and states.
            mUpdateTimer = new PeriodicTimer(() => UpdateBatteryStatus(true), UPDATE_INTERVAL_MSEC);
            mUpdateTimer.Start();
        }

        public override void Dispose()
        {
            // Unsubscribing before the timer goes stops a late eject-mode change from starting a
            // refresh during teardown.
            BatteryEjectModeUpdated -= OnBatteryEjectModeUpdated;
            mUpdateTimer?.Dispose();
            mUpdateTimer = null;
            base.Dispose();
        }

        public bool AC_PluggedIn
        {
            get => mAcPluggedIn;
            set
            {
                mAcPluggedIn = value;
                // Every set refreshes at once, even when the value did not change.
                UpdateBatteryStatus(false);
            }
        }

        public bool HasExternalBatteries => Batteries.Any(b => !b.Battery.UpsSlot && b.IsPresent);

        /// <summary>
        /// The UPS battery maps to index 0. An external slot s maps to (s + 1) / 2 in integer math,
        /// so slots 1 and 2 give 1, slots 3 and 4 give 2, and slots 5 and 6 give 3.
        /// </summary>
        protected bool GetPowerNotGoodBitForBattery(BatteryDisplay battery) => mPwrNotGood[battery.UpsSlot ? 0 : (battery.Slot + 1) / 2];

        private void OnBatteryEjectModeUpdated(bool isEjectMode)
        {
            mBatteryEjectModeActive = isEjectMode;
            UpdateBatteryStatus(false);
        }

        public void UpdateBatteryStatus(bool updateChargeLevels)
        {
            BatteryControlStatus status;
            lock (mLockObject)
            {
                // The subclass runs first and inside the lock, so the payloads below already carry
                // its changes.
                UpdateBatteryStatus_SpecificHardware(updateChargeLevels);
                status = new BatteryControlStatus(mConfig);
                foreach (var battery in Batteries.Where(b => b.IsPresent))
                {
                    status.ExtractFromHealthPayload(battery.HealthPayload());
                }
                // The board's flags are read after all battery payloads.
                status.ExtractFromHealthPayload(StatusFlagsPayload());
            }
            // Raised outside the lock, so handlers that call back into this class cannot block on
            // it.
            TestBatteryStatusUpdated(status);
        }

        private byte[] StatusFlagsPayload()
        {
            int low = 0;
            int high = AC_PluggedIn ? (int)High.UPS_HasAC : 0;
            foreach (var battery in Batteries.Where(b => b.IsPresent))
            {
                // An external slot s uses bit s - 1, and a UPS slot s uses bit 5 + s. For example,
                // external slot 2 uses bit 1 and UPS slot 1 uses bit 6.
                int bit = battery.Battery.UpsSlot ? 6 + battery.Battery.Slot - 1 : battery.Battery.Slot - 1;
                low |= 1 << bit;
                // The discharging bit sits 8 above the presence bit. For example, external slot 2
                // sets bit 1 for present and bit 9 for discharging.
                low |= battery.Battery.BatteryState == BatteryState.Discharging ? 1 << (bit + 8) : 0;
                // A charging battery sets the same bit position in the high word.
                high |= battery.Battery.BatteryState == BatteryState.Charging ? 1 << bit : 0;
            }
            for (int charger = 1; charger <= 3; charger++)
            {
                // Charger n shifts the charger-1 flag by n - 1, so charger 3 gives the charger-1
                // flag shifted by 2. Its power-not-good entry is mPwrNotGood[n].
                high |= mBatteryChargerDisabledFlags.IsChargerDisabled(charger) ? (int)High.Charger01_PowerDown << (charger - 1) : 0;
                high |= ReportPowerNotGoodBits && mPwrNotGood[charger] ? (int)High.Charger01_PowerDownDueToFault << (charger - 1) : 0;
            }
            high |= ReportPowerNotGoodBits && mPwrNotGood[0] ? (int)High.Charger_UPS_PowerDown : 0;
            // Seven bytes in this order: board id, StatusLow code, low word with its low byte
            // first, StatusHigh code, then high word with its low byte first.
            return new byte[] { (byte)PeripheralIds.BatteryControlBoard, (byte)PeripheralHealthCodes.StatusLow, (byte)low, (byte)(low >> 8),
                (byte)PeripheralHealthCodes.StatusHigh, (byte)high, (byte)(high >> 8) };
        }
    }
}
