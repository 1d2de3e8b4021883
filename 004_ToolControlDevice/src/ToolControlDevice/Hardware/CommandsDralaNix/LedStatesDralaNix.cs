namespace ToolControlDevice.Hardware.CommandsDralaNix
{
    //  The state of a locker hub door's LED, as the hub's board sets it
    public enum LedStatesDralaNix
    {
        Off = 0,
        GreenSolid,
        AmberSolid,
        AmberSlowBlink,
        AmberFastBlink,
    }
}
