using System;

namespace ToolControlHardware.LockBoardPi.IO_Expander
{
    //Need these datastrucures for operating pins as well as initializing ports. If the pins are out, some will be input 
    //that we will just pass over.
    //first register on MCP23017
    [Flags]
    public enum IO_5V_Pins_Port0
    {
        CameraSleep_ActiveLow     = 0b00000001,
        CameraFastBoot_ActiveLow  = 0b00000010,
        /// <summary>
        /// LockDrive (0x04) and LockDrive_ActiveLow (0x08) are separate pins.
        /// </summary>
        LockDrive                 = 0b00000100,
        LockDrive_ActiveLow       = 0b00001000,
        LockSleep_ActiveLow       = 0b00010000,
        IlluminationLedPowerEnable = 0b00100000,
        IlluminationFront         = 0b01000000,
        IlluminationRear          = 0b10000000,

        /// <summary>
        /// Zero means every pin on this port is an output.
        /// </summary>
        Inputs                    = 0b0,

        /// <summary>
        /// These two active-low outputs start high, so they are not asserted. CameraSleep_ActiveLow
        /// starts low.
        /// </summary>
        OutputDefaults            = CameraFastBoot_ActiveLow | LockDrive_ActiveLow,
    }


    // second register on the MCP23017
    [Flags]
    public enum IO_5V_Pins_Port1
    {
        Expansion0 = 0b00000001,
        Expansion1 = 0b00000010,
        Expansion2 = 0b00000100,
        Expansion3 = 0b00001000,
        Expansion4 = 0b00010000,
        Expansion5 = 0b00100000,
        Expansion6 = 0b01000000,
        Expansion7 = 0b10000000,
        
        /// <summary>
        /// All expansion pins are outputs and start low.
        /// </summary>
        Inputs = 0b0,

        OutputDefaults = 0,
    }
}
