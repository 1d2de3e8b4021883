using ToolControlGUI.HardwareInterfaces.WebCam;

namespace ToolControlDevice.Hardware.Portal
{
    //  The portal's hardware layer as its initializers fill it
    public interface IPortalHAL
    {
        ISecurityCameraProvider SecurityCameraInterface { get; set; }
    }
}
