using ToolControlDevice.Hardware.LockerHub;
using ToolControlGUI.HardwareInterfaces.WebCam;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    //  The rotary tambour's hardware layer: its control board, its camera, and the locker hub when one is attached
    public interface IRotaryTambourHAL : ILockerHubHAL
    {
        bool LockerHubAttached { get; }
        IRotaryTambourController RotaryControlInterface { get; }
        IWebCameraProvider WebCameraInterface { get; }
        IHardwareInitializer GetInitializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw);
    }
}
