using System.Windows.Media.Imaging;
using Common;
using ToolControlGUI.HardwareInterfaces.WebCam;

namespace ToolControlDevice.Hardware.WebCam
{
    //  The device's web cameras in a diagnostics screen: how many are found and the image they debug out
    public class DeviceWebCameraDiagnosticsVM : NotifyPropertyChangedBase
    {
        private readonly ISecurityCameraProvider mCamera;

        public DeviceWebCameraDiagnosticsVM(IDeviceInfo deviceInfo, ISecurityCameraProvider camera)
        {
            mCamera = camera;
            if (mCamera != null)
            {
                mCamera.DebugImageOutEnabled = true;
                mCamera.DebugImageUpdatedEvent += () => OnPropertyChanged(nameof(DebugImage));
            }
        }

        public int ActiveCameraCount => mCamera?.ActiveCameraCount ?? 0;

        public BitmapSource DebugImage => mCamera?.DebugImage;
    }
}
