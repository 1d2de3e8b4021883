/*
 * Creates the web camera provider on a background task and reports progress through StatusUpdated.
 * It stores the provider on the parent before reporting ConditionCodes.None to the callback. The
 * task body is wrapped by ErrorHandlerFactory.BackgroundTaskWithErrorCallback, which gets the same
 * callback.
 */
using System;
using System.Threading;
using Common;
using GuiShared;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.WebCam
{
    //  Finds the device's web cameras and hands them to the hardware layer that holds them
    public class WebCamInitializer : IHardwareInitializer
    {
        private readonly IWebCamParent mParent;

        public event Action<string> StatusUpdated;

        public WebCamInitializer(IWebCamParent parent)
        {
            mParent = parent;
        }

        public void Start(Action<ConditionInfo> callback)
        {
            ErrorHandlerFactory.BackgroundTaskWithErrorCallback(ConditionLocations.WebCamInitializerStart, callback, () =>
            {
                StatusUpdated?.Invoke(GUIStrings.Initializing + ": " + GUIStrings.Camera);
                var cameraDevice = WebCamCVS.CreateWebCam(false);
                Thread.Sleep(1000);
                StatusUpdated?.Invoke($"{GUIStrings.Complete}: {GUIStrings.Camera} {GUIStrings.Count}: {cameraDevice.ActiveCameraCount}");
                // The parent gets the provider after the count is reported and before the
                // callback, so WebCameraInterface is set once the callback runs.
                mParent.WebCameraInterface = cameraDevice;
                callback?.Invoke(new ConditionInfo(ConditionCodes.None, ConditionLocations.WebCamInitializerStart));
            });
        }
    }
}
