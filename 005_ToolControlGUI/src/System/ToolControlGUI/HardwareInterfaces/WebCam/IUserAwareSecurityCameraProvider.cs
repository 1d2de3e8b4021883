/*
 * Contract for a disposable camera source that hands frames to a registered callback, offers an
 * optional debug image with a change event, and can rescan cameras.
 */
using System;
using System.Windows.Media.Imaging;

namespace ToolControlGUI.HardwareInterfaces.WebCam;

public interface ISecurityCameraProvider : IDisposable
{
    event Action? DebugImageUpdatedEvent;
    bool DebugImageOutEnabled { get; set; }
    BitmapSource? DebugImage { get; }
    void SetImageReadyCallback(Action<BitmapSource> imageReadyCallback);
    int ActiveCameraCount { get; }
    int TargetImageIndex { get; set; }
    void RescanCameras();
}
