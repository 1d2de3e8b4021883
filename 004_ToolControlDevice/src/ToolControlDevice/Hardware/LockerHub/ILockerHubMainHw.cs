namespace ToolControlDevice.Hardware.LockerHub
{
    //  The main hardware of a device with a locker hub: its hardware layer and the hub's module setup
    public interface ILockerHubMainHw
    {
        ILockerHubHAL HardwareLayer { get; }
        FxSetupDisplay FxSetup { get; set; }
    }
}
