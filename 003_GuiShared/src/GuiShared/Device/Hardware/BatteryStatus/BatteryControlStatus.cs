/*
 * Builds the device's battery picture from the lock board's health payloads.
 * ExtractFromHealthPayload splits each payload into code/value pairs, then sends a battery's pairs
 * to ExtractBatteryHealth for the matching slot, or the board's status words to
 * ExtractStatusFlags, which sets AC, charger disables, power-not-good and every slot's state. Only
 * the board payload returns true, marking an update as complete. The copy constructor makes a
 * snapshot that HasLoggableChange compares against a newer status, and LogInfo writes one status
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;
using ToolControlHardware.Batteries;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;
using Low = ToolControlHardware.Batteries.BatteryControlStatusFlags.BatteryControlStatusLowFlags;
using High = ToolControlHardware.Batteries.BatteryControlStatusFlags.BatteryControlStatusHighFlags;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    //  The device's battery system as the BatteryControlStatusResponse payloads of the lock board tell it:
    //  [peripheral id, (health code, value low byte, value high byte)...], one per present battery, then the
    //  battery control board's StatusLow/StatusHigh flags for every slot
    public class BatteryControlStatus
    {
        /// <summary>
        /// Two external slots share each charger, so three chargers. In the flag words, external
        /// slot n is bit n-1 (bits 0 to 5).
        /// </summary>
        private const int EXTERNAL_SLOTS = 6;
        /// <summary>
        /// UPS slots come after the external ones in the flag words: UPS slot 1 is bit 6 and UPS
        /// slot 2 is bit 7.
        /// </summary>
        private const int UPS_SLOTS = 2;

        /// <summary>
        /// Set only by ExtractStatusFlags from Charger_UPS_PowerDown; read only through
        /// PowerNotGoodText.
        /// </summary>
        private bool mUpsPowerNotGood;
        /// <summary>
        /// Indexed by charger number minus one. It always has three entries, even when the config
        /// has no external slots.
        /// </summary>
        private bool[] mChargerPowerNotGood = new bool[EXTERNAL_SLOTS / 2];

        public BatteryControlConfig Config { get; }
        public BatteryDisplay[] BatteryStatuses { get; }
        public bool AC_Present { get; private set; }
        public BatteryControlStatusFlags.ChargerDisables ChargerDisabled { get; private set; }

        /// <summary>
        /// Only this constructor lays out the slots, and the array length stays fixed afterwards.
        /// </summary>
        public BatteryControlStatus(BatteryControlConfig config)
        {
            Config = config;
            // External slots exist for WithUPS, FixdExternalOnly and HotSwappable. UPS slots exist
            // for every config except None and FixdExternalOnly, so FixdExternalOnly gives 6
            // slots, WithUPS 8, and None an empty array.
            bool hasExternal = config == BatteryControlConfig.WithUPS || config == BatteryControlConfig.FixdExternalOnly || config == BatteryControlConfig.HotSwappable;
            bool hasUps = config != BatteryControlConfig.None && config != BatteryControlConfig.FixdExternalOnly;
            // External slots come first, numbered 1..6, then UPS slots numbered again from 1. Slot
            // alone therefore does not identify a battery; code must check UpsSlot as well.
            // Range(1, 0) is empty, so a group that is absent adds nothing.
            BatteryStatuses = Enumerable.Range(1, hasExternal ? EXTERNAL_SLOTS : 0).Select(s => new BatteryDisplay { Slot = s })
                .Concat(Enumerable.Range(1, hasUps ? UPS_SLOTS : 0).Select(s => new BatteryDisplay { Slot = s, UpsSlot = true }))
                .ToArray();
        }

        /// <summary>
        /// Each slot goes through its own Clone, and the bool array is copied, so
        /// ExtractStatusFlags on one instance never writes into the other's power-not-good array.
        /// </summary>
        public BatteryControlStatus(BatteryControlStatus other)
        {
            Config = other.Config;
            BatteryStatuses = other.BatteryStatuses.Select(b => b.Clone()).ToArray();
            AC_Present = other.AC_Present;
            ChargerDisabled = other.ChargerDisabled;
            mUpsPowerNotGood = other.mUpsPowerNotGood;
            mChargerPowerNotGood = (bool[])other.mChargerPowerNotGood.Clone();
        }

        /// <summary>
        /// The first UPS slot, or null when the config has none.
        /// </summary>
        public BatteryDisplay UPS_Battery => BatteryStatuses.FirstOrDefault(b => b.UpsSlot);

        public IEnumerable<BatteryDisplay> ValidBatteryStatuses => BatteryStatuses.Where(b => b.BatteryIsPresent && !b.HasDataError);

        public bool HasExternalBatteries => BatteryStatuses.Any(b => !b.UpsSlot && b.BatteryIsPresent);

        /// <summary>
        /// Looks at every external slot, present or not. DefaultIfEmpty gives 0 when there are no
        /// external slots, because Max on an empty sequence would throw.
        /// </summary>
        public int ExternalBatteryChargeMax => BatteryStatuses.Where(b => !b.UpsSlot).Select(b => b.UsableChargeLevel).DefaultIfEmpty().Max();

        /// <summary>
        /// Unlike ExternalBatteryChargeMax, this counts only present batteries without a data
        /// error; it is 0 when there are none.
        /// </summary>
        public int ExternalBatteryMaxChargePercentage => ValidBatteryStatuses.Where(b => !b.UpsSlot).Select(b => b.ChargePercentage).DefaultIfEmpty().Max();

        public bool BatteryHasRecoverableChargeError => ValidBatteryStatuses.Any(b => b.CanClearChargeErrorByDischarging);

        public bool ExternalBatteryHasRecoverableChargeError => ValidBatteryStatuses.Any(b => !b.UpsSlot && b.CanClearChargeErrorByDischarging);

        public bool CanClearUpsChargeErrorByDischarging()
        {
            return ValidBatteryStatuses.Any(b => b.UpsSlot && b.CanClearChargeErrorByDischarging);
        }

        //  The chargers whose input power is not good, "PNG UPS 2" when the UPS charger's and charger 2's are not
        public string PowerNotGoodText
        {
            get
            {
                // Charger numbers start at 1, so the text names chargers 1..3, not array indexes.
                var chargers = Enumerable.Range(1, mChargerPowerNotGood.Length).Where(c => mChargerPowerNotGood[c - 1]).Select(c => c.ToString());
                if (mUpsPowerNotGood)
                {
                    chargers = new[] { "UPS" }.Concat(chargers);
                }
                // Null when every charger's power is good. Two such statuses then compare equal in
                // HasLoggableChange, and LogInfo appends nothing.
                return chargers.Any() ? "PNG " + string.Join(" ", chargers) : null;
            }
        }

        //-----------------------------------------------------------------------------------
        //  true when the payload was the board's status, which follows the batteries' health and completes an update
        public bool ExtractFromHealthPayload(byte[] payload)
        {
            // A valid payload is one id byte plus whole 3-byte triples, so lengths 1, 4, 7 and so
            // on pass and a length of 5 is rejected. A length of 1 passes with no values.
            if (payload == null || payload.Length == 0 || (payload.Length - 1) % 3 != 0)
            {
                Log.Write(Log.Type.Warning, $"Battery health payload ignored: {payload?.ToHexString()}");
                return false;
            }

            var values = new Dictionary<PeripheralHealthCodes, int>();
            for (int index = 1; index < payload.Length; index += 3)
            {
                // Each value is little-endian: bytes 0x10, 0x0A give 0x0A10 = 2576. If a code
                // repeats, its last value wins.
                values[(PeripheralHealthCodes)payload[index]] = payload[index + 1] | (payload[index + 2] << 8);
            }

            var peripheral = (PeripheralIds)payload[0];
            if (peripheral == PeripheralIds.BatteryControlBoard)
            {
                // Both status words are needed. Without either one, the payload returns false and
                // the state stays as it was.
                if (!values.TryGetValue(PeripheralHealthCodes.StatusLow, out int low) || !values.TryGetValue(PeripheralHealthCodes.StatusHigh, out int high))
                {
                    Log.Write(Log.Type.Warning, $"Battery control status without its flags: {payload.ToHexString()}");
                    return false;
                }
                ExtractStatusFlags((Low)low, (High)high);
                return true;
            }

            // The slot is found by comparing PeripheralOf for each slot. A peripheral with no slot
            // in this config, such as a UPS battery under FixdExternalOnly, is dropped.
            var battery = BatteryStatuses.FirstOrDefault(b => PeripheralOf(b) == peripheral);
            if (battery != null)
            {
                ExtractBatteryHealth(battery, values);
            }
            // A battery payload never completes an update, even when its slot is found.
            return false;
        }

        //-----------------------------------------------------------------------------------
        private void ExtractBatteryHealth(BatteryDisplay battery, Dictionary<PeripheralHealthCodes, int> values)
        {
            // Capacity is read before the charge, so when both arrive in one payload the charge
            // uses the new capacity; otherwise it uses the capacity last stored.
            if (values.TryGetValue(PeripheralHealthCodes.ChargeCapacity, out int capacity))
            {
                battery.ChargeCapacity = capacity;
            }
            if (values.TryGetValue(PeripheralHealthCodes.ChargeLevel, out int relativeStateOfCharge))
            {
                // ChargeLevel is held as capacity, not percent: 80 % of 2600 mAh gives 2080.
                battery.ChargeLevel = (int)Math.Round(relativeStateOfCharge * battery.ChargeCapacity / 100.0);
            }
            if (values.TryGetValue(PeripheralHealthCodes.Temperature, out int deciKelvin))
            {
                // Tenths of a kelvin to °F, one decimal: 2981 gives 298.1 K, which is 24.95 °C and
                // then 76.91, rounded to 76.9.
                battery.TemperatureDegF = Math.Round((deciKelvin / 10.0 - 273.15) * 9 / 5 + 32, 1);
            }
            if (values.TryGetValue(PeripheralHealthCodes.SafetyStatus, out int safetyStatus))
            {
                battery.UpdateSafetyStatus(safetyStatus);
            }
            if (values.TryGetValue(PeripheralHealthCodes.ChargingStatus, out int chargingStatus))
            {
                battery.UpdateChargingStatus(chargingStatus);
            }
            //  Smart battery words: the date packs day, month and years since 1980; the serial number is made unique with it
            if (values.TryGetValue(PeripheralHealthCodes.ManufactureDate, out int date))
            {
                // The packed date is day + month*32 + (year-1980)*512. For example 22223: shifted
                // right 9 gives 43, so the year is 2023; bits 5..8 give 6; the low 5 bits give 15,
                // so 2023-06-15.
                int year = 1980 + (date >> 9);
                // The month and day are clamped, so a zero or out-of-range word still builds a
                // valid DateTime instead of throwing.
                int month = Math.Clamp((date >> 5) & 0x0F, 1, 12);
                battery.ManufacturingDate = new DateTime(year, month, Math.Clamp(date & 0x1F, 1, DateTime.DaysInMonth(year, month)));
            }
            if (values.TryGetValue(PeripheralHealthCodes.SerialNumber, out int serialNumber))
            {
                // This uses whatever ManufacturingDate holds at this point: the date from this
                // payload if it came along, otherwise the earlier one, or the default 00010101
                // after the slot was cleared. Date 2023-06-15 with serial 1234 gives
                // "202306151234".
                battery.SerialNumber = $"{battery.ManufacturingDate:yyyyMMdd}{serialNumber}";
            }
            battery.LastUpdatedTime = DateTime.UtcNow;
        }

        //-----------------------------------------------------------------------------------
        private void ExtractStatusFlags(Low low, High high)
        {
            AC_Present = high.HasFlag(High.UPS_HasAC);
            mUpsPowerNotGood = high.HasFlag(High.Charger_UPS_PowerDown);
            // The charger disables are rebuilt from scratch on each status, so a bit the board
            // clears also clears here.
            ChargerDisabled = BatteryControlStatusFlags.ChargerDisables.None;
            for (int charger = 1; charger <= mChargerPowerNotGood.Length; charger++)
            {
                // Charger n uses the charger-1 flag shifted left by n-1, so charger 3 tests
                // Charger01_PowerDownDueToFault << 2. The same pattern is used for the power-down
                // bit below.
                mChargerPowerNotGood[charger - 1] = high.HasFlag((High)((int)High.Charger01_PowerDownDueToFault << (charger - 1)));
                if (high.HasFlag((High)((int)High.Charger01_PowerDown << (charger - 1))))
                {
                    ChargerDisabled |= BatteryControlStatusFlags.ChargerFlag(charger);
                }
            }

            foreach (var battery in BatteryStatuses)
            {
                // External slot 3 uses bit 2, and UPS slot 2 uses bit 7. In Low that bit means
                // present, and bit+8 means discharging; in High that bit means charging.
                int bit = battery.UpsSlot ? EXTERNAL_SLOTS + battery.Slot - 1 : battery.Slot - 1;
                // Slots 1-2 map to charger 1, 3-4 to charger 2, and 5-6 to charger 3. For UPS
                // slots the value is computed but only read behind !UpsSlot checks.
                int charger = (battery.Slot + 1) / 2;
                if (!low.HasFlag((Low)(1 << bit)))
                {
                    // An empty slot has its identity and readings cleared, so a battery put in
                    // later does not inherit them, and the serial change shows up in
                    // HasLoggableChange.
                    battery.BatteryState = BatteryState.NotPresent;
                    battery.SerialNumber = null;
                    battery.ManufacturingDate = default;
                    battery.ChargeLevel = battery.ChargeCapacity = battery.SafetyStatus = battery.ChargingStatus = 0;
                    battery.TemperatureDegF = 0;
                }
                else if (!battery.UpsSlot && mChargerPowerNotGood[charger - 1])
                {
                    // The order of these checks sets the priority: charger power fault, then
                    // charger powered off, then charging, discharging, and finally idle. UPS slots
                    // skip the two charger checks.
                    battery.BatteryState = BatteryState.Fault_Power_Limit;
                }
                else if (!battery.UpsSlot && ChargerDisabled.IsChargerDisabled(charger))
                {
                    battery.BatteryState = BatteryState.PoweredOff;
                }
                else if (high.HasFlag((High)(1 << bit)))
                {
                    battery.BatteryState = BatteryState.Charging;
                }
                else if (low.HasFlag((Low)(1 << (bit + 8))))
                {
                    battery.BatteryState = BatteryState.Discharging;
                }
                else
                {
                    battery.BatteryState = BatteryState.Idle;
                }
                battery.LastUpdatedTime = DateTime.UtcNow;
            }
        }

        //-----------------------------------------------------------------------------------
        public static PeripheralIds PeripheralOf(BatteryDisplay battery) => battery.UpsSlot ? PeripheralIds.BatteryUPS01 + battery.Slot - 1 : PeripheralIds.Battery01 + battery.Slot - 1;

        //  A change worth a log line: power, chargers, or a battery's presence, state, identity or error bits (not its charge)
        public bool HasLoggableChange(BatteryControlStatus newStatus)
        {
            // The length check comes first because Zip stops at the shorter array. Slots are
            // paired by index, and charge level and temperature are left out, so charge drift
            // alone never counts as a change.
            return newStatus.AC_Present != AC_Present
                || newStatus.ChargerDisabled != ChargerDisabled
                || newStatus.PowerNotGoodText != PowerNotGoodText
                || newStatus.BatteryStatuses.Length != BatteryStatuses.Length
                || BatteryStatuses.Zip(newStatus.BatteryStatuses, (o, n) => o.BatteryState != n.BatteryState || o.SerialNumber != n.SerialNumber
                    || o.SafetyStatus != n.SafetyStatus || o.ChargingStatus != n.ChargingStatus).Any(changed => changed);
        }

        public string LogInfo(string eventDescription)
        {
            var info = new StringBuilder();
            // When every charger's power is good, PowerNotGoodText is null and the line ends after
            // the charger disables.
            info.AppendLine($"{eventDescription}: {nameof(Config)} = {Config}; {nameof(AC_Present)} = {AC_Present}; {nameof(ChargerDisabled)} = {ChargerDisabled}; {PowerNotGoodText}");
            foreach (var battery in BatteryStatuses)
            {
                info.AppendLine("   " + battery.LogInfo());
            }
            return info.ToString();
        }
    }
}
