/*
 * Stands in for the locker hub board without hardware. Its initializer runs the real module setup
 * step, then a mock board step whose success callback sets mSuccessfulInit. Until then, and again
 * after Dispose, the door, chute and door state interfaces return null; in between they return
 * this object. Door commands are answered on a background task from mOpenDoors, which the
 * simulator reads through OpenDoorsText and empties with CloseAllDoors.
 */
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
    //  The simulated locker hub board: its module setup is read as on a device, its door control answers every command with OK;
    //  a door it opens stays open until the simulator window closes it
    public class LockerHubHALMock : NotifyPropertyChangedBase, ILockerHubHAL, IHardwareCommandExecuter, IDropChuteDoors, IDropChuteScanner, IFxDoorStateChangeProvider
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly bool mSimulateInitWithWait;
        private bool mSuccessfulInit;
        /// <summary>
        /// Sorted, so door lists come out in ascending order; locked because background commands
        /// and the simulator both touch it.
        /// </summary>
        private readonly SortedSet<int> mOpenDoors = new SortedSet<int>();

        public LockerHubHALMock(IDeviceInfo deviceInfo, bool simulateInitWithWait)
        {
            mDeviceInfo = deviceInfo;
            mSimulateInitWithWait = simulateInitWithWait;
        }

        public string CbiVersion { get; set; } = "Cbi Emulator";

        public string OpenDoorsText
        {
            get
            {
                lock (mOpenDoors)
                {
                    return string.Join(", ", mOpenDoors);
                }
            }
        }

        public int DeviceId => 0;

        public event Action ConnectionLostEvent;

        /// <summary>
        /// The setter throws; the door control is this object only once init has succeeded.
        /// </summary>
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

        /// <summary>
        /// Recovery reruns only the mock board step, which sets mSuccessfulInit again; both
        /// arguments go unread.
        /// </summary>
        public IHardwareInitializer GetDoorControlRecoveryInitializer(FxSetupDisplay setupInfo, bool bypassOpenDoorCheck)
        {
            return new MockBoardInitializer(mSimulateInitWithWait, ConditionLocations.LockerHubFxInit, () => mSuccessfulInit = true);
        }

        public void SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider)
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                // The payload is trimmed, so surrounding whitespace does not affect the matching
                // in GetResponse.
                var payload = Encoding.ASCII.GetString(provider.GetCommandPayload()).Trim();
                Log.Write("Locker hub mock: " + payload);
                // The reply echoes the payload (or the door list) with -OK appended, and is
                // processed before Finished is called.
                provider.ProcessResponse(Encoding.ASCII.GetBytes(GetResponse(payload) + "-OK"));
                provider.Finished();
            });
        }

        //  a door open command opens the door until the simulator closes it; the door state command answers with the open doors
        private string GetResponse(string payload)
        {
            // Example: after DO 12 and then DO 3, the door state command is answered with its
            // payload followed by a space and 3,12; with no open doors the payload alone comes
            // back.
            var parts = payload.Split(' ');
            lock (mOpenDoors)
            {
                if (parts[0] == "DO" && parts.Length > 1 && int.TryParse(parts[1], out int address))
                {
                    mOpenDoors.Add(address);
                }
                else if (parts[0] == CommandsDralaNix.GetDoorStatesCommand.PAYLOAD)
                {
                    return mOpenDoors.Count == 0 ? payload : payload + " " + string.Join(",", mOpenDoors);
                }
            }
            // The change for OpenDoorsText is raised outside the lock, for any DO command.
            if (parts[0] == "DO")
            {
                OnPropertyChanged(nameof(OpenDoorsText));
            }
            return payload;
        }

        public void CloseAllDoors()
        {
            lock (mOpenDoors)
            {
                mOpenDoors.Clear();
            }
            // Raised after the lock is released, so the simulator reads an empty list.
            OnPropertyChanged(nameof(OpenDoorsText));
        }

        //  the simulated drop chute: its doors open and close at once; its scanner has no tag to read
        public void OpenChute(Action<ConditionInfo> callback)
        {
            Log.Write("Locker hub mock: drop chute opened");
            callback?.Invoke(new ConditionInfo(ConditionCodes.NoError, ConditionLocations.LockerHubDoorOperations));
        }

        public void CloseChute(Action<ConditionInfo> callback)
        {
            Log.Write("Locker hub mock: drop chute closed");
            callback?.Invoke(new ConditionInfo(ConditionCodes.NoError, ConditionLocations.LockerHubDoorOperations));
        }

        public void ActivatePlacementGuide()
        {
            Log.Write("Locker hub mock: drop chute placement guide on");
        }

        public void ScanBarcode(Action<string> callback, int timeoutMilliseconds)
        {
            Log.Write("Locker hub mock: drop chute scanner read nothing");
            // Null stands for no barcode read.
            callback?.Invoke(null);
        }

        public void Shutdown(Action<ConditionCodes> callback)
        {
            Dispose();
            // Dispose runs first, so the interfaces already read null when the callback runs.
            callback?.Invoke(ConditionCodes.Normal);
        }

        public void Dispose()
        {
            mSuccessfulInit = false;
        }
    }
}
