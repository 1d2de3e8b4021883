/*
 * Describes the two 8-bit ports of a 3.3V IO expander as flag sets with one bit per pin, plus an
 * Inputs mask and an OutputDefaults mask for each port.
 */
using System;

namespace ToolControlHardware.LockBoardPi.IO_Expander
{
    // First register on PCA9555
    [Flags]
    public enum IO_3_3V_Pins_Port0
    {
        ExpansionPowerEnable          = 0b00000001,
        Enet1PowerDown_ActiveLow      = 0b00000010,
        Enet2PowerDown_ActiveLow      = 0b00000100,
        Enet1Reset_ActiveLow          = 0b00001000,
        Enet2Reset_ActiveLow          = 0b00010000,
        Enet1Interrupt_ActiveLow      = 0b00100000,
        Enet2Interrupt_ActiveLow      = 0b01000000,
        LockPowerEnable               = 0b10000000,

        /// <summary>
        /// Inputs is 0b01100000, the two Ethernet interrupt bits combined.
        /// </summary>
        Inputs                        = Enet1Interrupt_ActiveLow | Enet2Interrupt_ActiveLow,

        /// <summary>
        /// OutputDefaults is 0b00000110, the two Ethernet power-down bits.
        /// </summary>
        OutputDefaults                = Enet1PowerDown_ActiveLow | Enet2PowerDown_ActiveLow,
    }

    // Second register on the PCA9555
    [Flags]
    public enum IO_3_3V_Pins_Port1
    {
        CameraSyncIn                  = 0b00000001,
        CameraSyncOut                 = 0b00000010,
        IlluminationOpenLed_ActiveLow = 0b00000100,
        UpsReset                      = 0b00001000,
        PcLightLoad_ActiveLow         = 0b00010000,
        SmbusSwitchEnable             = 0b00100000,
        StatusLedRed                  = 0b01000000,
        StatusLedGreen                = 0b10000000,

        /// <summary>
        /// Inputs is 0b00010111: both camera sync bits, the illumination LED bit and the light-load
        /// bit.
        /// </summary>
        Inputs                        = CameraSyncIn | CameraSyncOut | IlluminationOpenLed_ActiveLow | PcLightLoad_ActiveLow,

        /// <summary>
        /// OutputDefaults holds only SmbusSwitchEnable, 0b00100000.
        /// </summary>
        OutputDefaults                = SmbusSwitchEnable,
    }
}
