using System;
using System.Collections.Generic;
using System.Text;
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
                    () => new MockBoardInitializer(mSimulateInitWithWait, ConditionLocations.LockerHubFxInit, () => mSuccessfulInit = true)
                }, ConditionLocations.LockerHubFxInit);
        }

        public IHardwareInitializer GetDoorControlRecoveryInitializer(FxSetupDisplay setupInfo, bool bypassOpenDoorCheck)
        {
            return new MockBoardInitializer(mSimulateInitWithWait, ConditionLocations.LockerHubFxInit, () => mSuccessfulInit = true);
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
    }
}
