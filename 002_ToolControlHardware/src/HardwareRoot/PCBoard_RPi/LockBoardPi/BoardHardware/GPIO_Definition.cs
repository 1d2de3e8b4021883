/*
 * Maps named board signals to GPIO pin numbers, and names the I2C bus addresses of the charger,
 * the battery, two IO expanders and an SMBus switch.
 */
namespace ToolControlHardware.LockBoardPi.BoardHardware
{
    /// <summary>
    /// The values are GPIO numbers, so each must stay unique; a repeated value would make two names
    /// aliases of one pin.
    /// </summary>
    public enum GPIO_Definition : int
    {
        IO_3_3V_Int_ActiveLow      = 04,   // 1-wire
        Camera1PowerEnable         = 05,
        Camera2PowerEnable         = 06,
        PowerKill_ActiveLow        = 12,
        Camera3PowerEnable         = 13,
        ExpansionPowerEnable       = 16,
        IO_3_3V_Reset_ActiveLow    = 17,
        PowerButtonPush_ActiveLow  = 18,
        Camera4PowerEnable         = 19,
        IlluminationPowerEnable    = 20,
        Camera6PowerEnable         = 21,
        IO_5V_Reset_ActiveLow      = 22,
        DrawerSensor               = 23,
        LockSensor                 = 24,
        I2C_SMB_Int_ActiveLow      = 25,    // 1-wire
        Camera5PowerEnable         = 26,
        IO_5V_Int_ActiveLow        = 27,    // 1-wire
    }

    /// https://www.i2cdevlib.com/devices
    public enum I2C_Addresses : int
    {
        /// <summary>
        /// IO_5V and IO_3_3V differ only in the low bit: 0x20 versus 0x21.
        /// </summary>
        Charger         = 0x0A,
        Battery         = 0x0B,
        IO_5V           = 0x20,
        IO_3_3V         = 0x21,
        SmbusSwitch     = 0x70,
    }
}
