/*
 * Each button's command comes from the device's command factory and calls DoorOperations, with
 * failures reported at LockerHubDoorOperations. The view binds to the chosen door's address and a
 * status line, both of which raise property-change notifications. The door grid supplies the
 * selection, and each door command acts only when an address is chosen. The LED commands and
 * Refresh read the open doors again, which updates both the grid and the status line.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Diagnostics
{
    //  The locker hub's door diagnostics: a door chosen on the display is opened or its LEDs lit, all LEDs turned off,
    //  and the doors the board reports open are shown
    public class LockerHubDiagnosticsVM : AbstractStandardDeviceOverlayVM
    {
        private readonly IDeviceInfo mDeviceInfo;
        private string mStatusText;
        private int? mSelectedAddress;

        /// <summary>
        /// The title shows HwInfo only when the hardware passed in also implements
        /// IMainHwInterface; closing the overlay always passes null to the callback.
        /// </summary>
        public LockerHubDiagnosticsVM(IDeviceInfo info, ILockerHubMainHw lockerHubHardware, Action<object> callback)
            : base($"{GUIStrings.Diagnostics}: {(lockerHubHardware as GuiShared.Device.Hardware.Interfaces.IMainHwInterface)?.HwInfo}", info, HelpMenuKey.Diagnostics,
                closedCallback: f => callback?.Invoke(null))
        {
            mDeviceInfo = info;
            Doors = new FxLockerVM(info, lockerHubHardware?.FxSetup);
            // The grid's selection event is the only thing that sets SelectedAddress, and the
            // command lambdas read it when they run.
            Doors.DoorSelectedEvent += address => SelectedAddress = address;
            // Opening a door writes that door's UserReportedError into the status but does not
            // read the open doors again.
            OpenDoorCommand = info.CommandFactory.Create(x => { if (SelectedAddress.HasValue) DoorOperations.OpenDoors(mDeviceInfo, new List<int> { SelectedAddress.Value },
                r => StatusText = $"{GUIStrings.OpenDoor} {SelectedAddress}: {r.UserReportedError}"); }, ConditionLocations.LockerHubDoorOperations);
            // Once the board has handled the LED change, ReadOpenDoors runs as the completion
            // callback, so the grid shows the current door states.
            LightLedsCommand = info.CommandFactory.Create(x => { if (SelectedAddress.HasValue) DoorOperations.LedIndicateOpenDoor(mDeviceInfo, SelectedAddress.Value, ReadOpenDoors); }, ConditionLocations.LockerHubDoorOperations);
            TurnOffLedsCommand = info.CommandFactory.Create(x => DoorOperations.TurnOffAllLeds(mDeviceInfo, ReadOpenDoors), ConditionLocations.LockerHubDoorOperations);
            RefreshCommand = info.CommandFactory.Create(x => ReadOpenDoors(), ConditionLocations.LockerHubDoorOperations);
            // Reads the doors once at construction, so the grid and status are filled before the
            // first user action.
            ReadOpenDoors();
        }

        public FxLockerVM Doors { get; }
        public ICommand OpenDoorCommand { get; }
        public ICommand LightLedsCommand { get; }
        public ICommand TurnOffLedsCommand { get; }
        public ICommand RefreshCommand { get; }

        public int? SelectedAddress
        {
            get { return mSelectedAddress; }
            private set
            {
                mSelectedAddress = value;
                OnPropertyChanged(nameof(SelectedAddress));
            }
        }

        public string StatusText
        {
            get { return mStatusText; }
            private set
            {
                mStatusText = value;
                OnPropertyChanged(nameof(StatusText));
            }
        }

        /// <summary>
        /// The grid gets openDoors whatever the result; if the read succeeds with open doors 2 and
        /// 5, the status is the open-doors label followed by "2, 5".
        /// </summary>
        private void ReadOpenDoors()
        {
            DoorOperations.GetOpenDoors(mDeviceInfo, (result, openDoors) =>
            {
                Doors.SetOpenDoors(openDoors);
                StatusText = result == ConditionCodes.NoError
                    ? $"{GUIStrings.OpenDoors}: {string.Join(", ", openDoors)}"
                    : $"{GUIStrings.Error}: {result}";
            });
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public static ConditionInfo PreConditionCheck()
        {
            return null;
        }
    }
}
