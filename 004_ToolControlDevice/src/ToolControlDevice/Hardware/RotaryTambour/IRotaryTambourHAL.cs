using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.WebCam;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    //  The rotary tambour's hardware layer: its control board and its camera (set by their initializers), and the locker hub when one is attached
    public interface IRotaryTambourHAL : ILockerHubHAL, IRotaryTambourHalInitializer, IWebCamParent
    {
        bool LockerHubAttached { get; }
        IHardwareInitializer GetInitializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw);
    }
}
