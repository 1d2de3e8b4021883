/*
 * A simulated hardware layer whose initializer brings up a mock board, followed by the web cameras
 * when the device parameters enable security cameras. SuccessfulInit is set by the board's success
 * callback; Shutdown and Dispose clear it and release the camera interface.
 */
using System;
using System.Collections.Generic;
using Common;
using GuiShared;
using ToolControlDevice.Hardware.WebCam;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware
{
    //  A simulated hardware layer: its board comes up (after a board's wait when asked), then the web cameras are found when the device uses security cameras
    public abstract class AbstractHALMockWithWebCam : NotifyPropertyChangedBase, IWebCamParent, IDisposable
    {
        protected readonly IDeviceInfoBase mDeviceInfo;
        private readonly bool mSimulateInitWithWait;

        protected AbstractHALMockWithWebCam(IDeviceInfoBase deviceInfo, bool simulateInitWithWait)
        {
            mDeviceInfo = deviceInfo;
            mSimulateInitWithWait = simulateInitWithWait;
        }

        public bool SuccessfulInit { get; private set; }

        public ISecurityCameraProvider WebCameraInterface { get; set; }

        public int DeviceId => 0;

        public IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters)
        {
            // The mock board runs first in the combined initializer; its success callback is what
            // sets SuccessfulInit.
            var initList = new List<Func<IHardwareInitializer>>() { () => new MockBoardInitializer(mSimulateInitWithWait, ConditionLocations.AutoCribInitFailed, () => SuccessfulInit = true) };
            if (deviceParameters.SecurityCamerasEnabled)
            {
                initList.Add(() => new WebCamInitializer(this));
            }
            return new HardwareInitializerCombined(initList, ConditionLocations.AutoCribInitFailed);
        }

        public void Shutdown(Action<ConditionCodes> callback)
        {
            Dispose();
            // Reports Normal once it has disposed.
            callback?.Invoke(ConditionCodes.Normal);
        }

        public virtual void Dispose()
        {
            SuccessfulInit = false;
            WebCameraInterface?.Dispose();
            WebCameraInterface = null;
        }
    }
}
