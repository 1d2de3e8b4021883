namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    //  A device's web camera: the security camera's members
    public interface IWebCameraProvider : ISecurityCameraProvider
    {
    }
}
