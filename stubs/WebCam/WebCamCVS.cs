// Stand-in for the web camera library behind WebCamCVS (the portal's security cameras): no camera can be had here,
// so CreateWebCam gives a provider that finds no camera and delivers no image.
using System;
using System.Windows.Media.Imaging;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    public static class WebCamCVS
    {
        public static ISecurityCameraProvider CreateWebCam(bool userAware)
        {
            return new NoCameraProvider();
        }

        private class NoCameraProvider : ISecurityCameraProvider
        {
            public event Action DebugImageUpdatedEvent { add { } remove { } }
            public bool DebugImageOutEnabled { get; set; }
            public BitmapSource DebugImage => null;
            public int ActiveCameraCount => 0;
            public int TargetImageIndex { get; set; }

            public void SetImageReadyCallback(Action<BitmapSource> imageReadyCallback)
            {
            }

            public void RescanCameras()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
