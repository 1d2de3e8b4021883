/*
 * Creates the webcam device on a background task, reports progress through StatusUpdated and the
 * log, stores the device on the portal HAL and then hands the caller a no-error ConditionInfo.
 */
using System;
using System.Threading;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Portal
{
    public class WebCamInitializer : IHardwareInitializer
    {
        #region Private Data Members

        private readonly IPortalHAL mPortalHAL;

        #endregion

        #region Events
        public event Action<string> StatusUpdated;
        #endregion

        #region Constructors
        public WebCamInitializer(IPortalHAL hal)
        {
            mPortalHAL = hal;
        }
        #endregion

        #region Public Methods

        public void Start(Action<ConditionInfo> callback)
        {
            // The work runs on a background task, so StatusUpdated handlers and the callback are
            // invoked from that task's thread.
            ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.WebCamInitializerStart, callback, () =>
            {
                StatusUpdated?.Invoke(GUIStrings.Initializing + ": " + GUIStrings.Camera);
                var cameraDevice = WebCamCVS.CreateWebCam(true);
                Thread.Sleep(1000);
                // The camera count logged and reported here is read only after the one-second
                // pause above.
                Log.Write($"{GUIStrings.Complete}: {GUIStrings.Camera} {GUIStrings.Count}: {cameraDevice.ActiveCameraCount}");
                StatusUpdated?.Invoke($"{GUIStrings.Complete}: {GUIStrings.Camera} {GUIStrings.Count}: {cameraDevice.ActiveCameraCount}");
                // The HAL receives the device before the success callback fires, so a caller
                // reacting to it finds SecurityCameraInterface already set.
                mPortalHAL.SecurityCameraInterface = cameraDevice;
                callback?.Invoke(new ConditionInfo(ConditionCodes.None, ConditionLocations.WebCamInitializerStart));
            });
        }

        #endregion
    }
}
