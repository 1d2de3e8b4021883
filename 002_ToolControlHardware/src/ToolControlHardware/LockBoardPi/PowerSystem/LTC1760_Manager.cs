/*
 * Keeps one LTC1760 charger's three status registers cached and turns them into flags; mSelect
 * routes the shared bus to this charger before each access it makes. UpdateHealth refreshes the
 * cache, and the getters read only the cache. Each setter changes one bit in its cached register
 * and writes the whole word back, so the other bits written are those read by the last
 * UpdateHealth. Per-battery flags use the slot-A bit as it is for slot 1 and shifted one place
 * left for slot 2.
 */
using System;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
    //  One LTC1760 behind the SMBus switch: its state and the routing to its two batteries
    public class LTC1760_Manager
    {
        private readonly LTC1760 mCharger;
        private readonly Action mSelect;
        private readonly string mName;

        /// <summary>
        /// Register words cached by UpdateHealth; the setters below also update their own copy
        /// before writing it.
        /// </summary>
        private int mSystemState;
        private int mSystemStateCont;
        private int mLtc;

        //-----------------------------------------------------------------------------------
        public LTC1760_Manager(LTC1760 charger, Action select, string name)
        {
            mCharger = charger;
            mSelect = select;
            mName = name;
        }

        //-----------------------------------------------------------------------------------
        public bool AC_Present => IsSet(mSystemStateCont, (int)LTC1760.BatterySystemStateContFlags.AcPresent);

        public bool PowerNotGood => IsSet(mSystemStateCont, (int)LTC1760.BatterySystemStateContFlags.PowerNotGood);

        public bool ChargerPoweredOff
        {
            get => IsSet(mLtc, (int)LTC1760.LtcFlags.PowerOff);
            set
            {
                mLtc = Change(mLtc, (int)LTC1760.LtcFlags.PowerOff, value);
                Write(LTC1760.Commands.LTC, mLtc);
            }
        }

        public bool ChargingInhibit
        {
            get => IsSet(mSystemStateCont, (int)LTC1760.BatterySystemStateContFlags.ChargingInhibit);
            set
            {
                mSystemStateCont = Change(mSystemStateCont, (int)LTC1760.BatterySystemStateContFlags.ChargingInhibit, value);
                Write(LTC1760.Commands.BatterySystemStateCont, mSystemStateCont);
            }
        }

        //-----------------------------------------------------------------------------------
        public bool IsBatteryPresent(int slot) => IsSlotSet(LTC1760.BatterySystemStateFlags.PresentA, slot);

        public bool IsPoweredByBattery(int slot) => IsSlotSet(LTC1760.BatterySystemStateFlags.PoweredByA, slot);

        public bool IsBatteryCharging(int slot) => IsSlotSet(LTC1760.BatterySystemStateFlags.ChargeA, slot);

        //-----------------------------------------------------------------------------------
        public void UpdateHealth()
        {
            // Only this first read goes through ReadWord and so calls mSelect; the next two reads
            // go straight to the charger and rely on that selection still being in place.
            mSystemState = ReadWord((byte)LTC1760.Commands.BatterySystemState);
            mSystemStateCont = mCharger.ReadWord((byte)LTC1760.Commands.BatterySystemStateCont);
            mLtc = mCharger.ReadWord((byte)LTC1760.Commands.LTC);
        }

        //-----------------------------------------------------------------------------------
        public string LogInfo() => $"{mName}: STATE={mSystemState:X4}; CONT={mSystemStateCont:X4}; LTC={mLtc:X4};";

        //-----------------------------------------------------------------------------------
        //  slot 1 or 2
        public void SelectBatteryChannel(int slot)
        {
            // Slot 1 writes the SmbA bit and slot 2 the bit one above it; the word written has
            // only that one bit set.
            Write(LTC1760.Commands.BatterySystemState, (int)LTC1760.BatterySystemStateFlags.SmbA << (slot - 1));
        }

        //-----------------------------------------------------------------------------------
        public int ReadWord(byte command)
        {
            mSelect();
            return mCharger.ReadWord(command);
        }

        //-----------------------------------------------------------------------------------
        private void Write(LTC1760.Commands command, int value)
        {
            mSelect();
            mCharger.WriteWord(command, value);
        }

        /// <summary>
        /// Slot 1 tests slotAFlag as it is, and slot 2 tests it shifted left by one.
        /// </summary>
        private bool IsSlotSet(LTC1760.BatterySystemStateFlags slotAFlag, int slot) => IsSet(mSystemState, (int)slotAFlag << (slot - 1));

        private static bool IsSet(int value, int flag) => (value & flag) != 0;

        /// <summary>
        /// Example: value 0x0005 with flag 0x0004 and set false gives 0x0001; set true with flag
        /// 0x0002 gives 0x0007.
        /// </summary>
        private static int Change(int value, int flag, bool set) => set ? (value | flag) : (value & ~flag);
    }
}
