using System;
using System.Collections.Generic;
using System.Threading;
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
            var initList = new List<Func<IHardwareInitializer>>() { () => new MockBoardInitializer(this) };
            if (deviceParameters.SecurityCamerasEnabled)
            {
                initList.Add(() => new WebCamInitializer(this));
            }
            return new HardwareInitializerCombined(initList, ConditionLocations.AutoCribInitFailed);
        }

        public void Shutdown(Action<ConditionCodes> callback)
        {
            Dispose();
            callback?.Invoke(ConditionCodes.Normal);
        }

        public virtual void Dispose()
        {
            SuccessfulInit = false;
            WebCameraInterface?.Dispose();
            WebCameraInterface = null;
        }

        private class MockBoardInitializer : IHardwareInitializer
        {
            private readonly AbstractHALMockWithWebCam mMock;

            public MockBoardInitializer(AbstractHALMockWithWebCam mock)
            {
                mMock = mock;
            }

            public event Action<string> StatusUpdated;

            public void Start(Action<ConditionInfo> callback)
            {
                StatusUpdated?.Invoke(ToolControlSystem.LocalizedText.GUIStrings.Initializing);
                if (mMock.mSimulateInitWithWait)
                {
                    Thread.Sleep(2000);
                }
                mMock.SuccessfulInit = true;
                callback?.Invoke(new ConditionInfo(ConditionCodes.Normal, ConditionLocations.AutoCribInitFailed));
            }
        }
    }
}
