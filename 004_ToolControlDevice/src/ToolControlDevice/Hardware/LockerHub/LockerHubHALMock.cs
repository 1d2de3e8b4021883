using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Common;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.DropChute;
using ToolControlGUI;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub
{
    //  The simulated locker hub board: its module setup is read as on a device, its door control answers every command with OK
    public class LockerHubHALMock : NotifyPropertyChangedBase, ILockerHubHAL, IHardwareCommandExecuter, IDropChuteDoors, IDropChuteScanner, IFxDoorStateChangeProvider
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly bool mSimulateInitWithWait;
        private bool mSuccessfulInit;

        public LockerHubHALMock(IDeviceInfo deviceInfo, bool simulateInitWithWait)
        {
            mDeviceInfo = deviceInfo;
            mSimulateInitWithWait = simulateInitWithWait;
        }

        public string CbiVersion { get; set; } = "Cbi Emulator";

        public int DeviceId => 0;

        public event Action ConnectionLostEvent;

        public IHardwareCommandExecuter DoorControlInterface
        {
            get { return mSuccessfulInit ? this : null; }
            set { throw new NotSupportedException(); }
        }

        public IDropChuteDoors DropChuteDoorInterface => mSuccessfulInit ? this : null;

        public IDropChuteScanner DropChuteScannerInterface => mSuccessfulInit ? this : null;

        public IFxDoorStateChangeProvider DoorStateChangeInterface => mSuccessfulInit ? this : null;

        public IHardwareInitializer GetInitializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw)
        {
            return new HardwareInitializerCombined(new List<Func<IHardwareInitializer>>()
                {
                    () => new InitializerFxSetup(deviceInfo, hw),
                    () => new MockBoardInitializer(this)
                }, ConditionLocations.LockerHubFxInit);
        }

        public IHardwareInitializer GetDoorControlRecoveryInitializer(FxSetupDisplay setupInfo, bool bypassOpenDoorCheck)
        {
            return new MockBoardInitializer(this);
        }

        public void SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider)
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                var payload = Encoding.ASCII.GetString(provider.GetCommandPayload());
                Log.Write("Locker hub mock: " + payload);
                provider.ProcessResponse(Encoding.ASCII.GetBytes(payload + "-OK"));
                provider.Finished();
            });
        }

        public void Shutdown(Action<ConditionCodes> callback)
        {
            Dispose();
            callback?.Invoke(ConditionCodes.Normal);
        }

        public void Dispose()
        {
            mSuccessfulInit = false;
        }

        private class MockBoardInitializer : IHardwareInitializer
        {
            private readonly LockerHubHALMock mMock;

            public MockBoardInitializer(LockerHubHALMock mock)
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
                mMock.mSuccessfulInit = true;
                callback?.Invoke(new ConditionInfo(ConditionCodes.Normal, ConditionLocations.LockerHubFxInit));
            }
        }
    }
}
