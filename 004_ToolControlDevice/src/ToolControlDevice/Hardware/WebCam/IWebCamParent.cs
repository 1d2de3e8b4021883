using ToolControlGUI.HardwareInterfaces.WebCam;

namespace ToolControlDevice.Hardware.WebCam
{
    //  A hardware layer that holds a web camera, set by the camera initializer
    public interface IWebCamParent
    {
        ISecurityCameraProvider WebCameraInterface { get; set; }
    }
}
