/*
 * The constructor builds a non-selectable FxLockerVM from the hub's FxSetup, wires the two
 * commands, and reads the open doors at once. ReadOpenDoors asks DoorOperations for the open door
 * addresses and stores them in mOpenDoors. It also marks them on the door display and writes
 * StatusText. ReopenDoorsCommand opens the doors from the last reading and reads again when that
 * operation reports back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GuiShared;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Diagnostics
{
    //  A locker hub door that will not close: the doors the board reports open are shown and can be unlatched again,
    //  so that their latches catch when pushed shut
    public class FxDoorNoCloseTroubleshootingVM : AbstractStandardDeviceOverlayVM
    {
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// Replaced by each reading and kept non-null, since a null reading is turned into an empty
        /// list.
        /// </summary>
        private List<int> mOpenDoors = new List<int>();
        private string mStatusText;

        public FxDoorNoCloseTroubleshootingVM(IDeviceInfo info, ILockerHubMainHw lockerHubHardware, Action<object> callback)
            : base(GUIStrings.FxDoorWontCloseDiagnosticsTitle, info, HelpMenuKey.Diagnostics, closedCallback: f => callback?.Invoke(null))
        {
            mDeviceInfo = info;
            Doors = new FxLockerVM(info, lockerHubHardware?.FxSetup) { SelectionEnabled = false };
            RefreshCommand = info.CommandFactory.Create(x => ReadOpenDoors(), ConditionLocations.InFXDoorTroubleShootMainVM);
            // The doors are read again after the reopen reports back, whatever its result.
            ReopenDoorsCommand = info.CommandFactory.Create(x => DoorOperations.OpenDoors(mDeviceInfo, mOpenDoors, r => ReadOpenDoors()), ConditionLocations.InFXDoorTroubleShootMainVM);
            ReadOpenDoors();
        }

        public FxLockerVM Doors { get; }
        public ICommand RefreshCommand { get; }
        public ICommand ReopenDoorsCommand { get; }

        public string StatusText
        {
            get { return mStatusText; }
            private set
            {
                mStatusText = value;
                OnPropertyChanged(nameof(StatusText));
            }
        }

        private void ReadOpenDoors()
        {
            DoorOperations.GetOpenDoors(mDeviceInfo, (result, openDoors) =>
            {
                mOpenDoors = openDoors ?? new List<int>();
                // The display gets the raw reading, which may be null, while mOpenDoors holds the
                // empty-list substitute.
                Doors.SetOpenDoors(openDoors);
                // For example, NoError with doors 3 and 7 shows the open-doors label followed by
                // "3, 7"; any other result shows the error code instead.
                StatusText = result == ConditionCodes.NoError
                    ? $"{GUIStrings.OpenDoors}: {string.Join(", ", mOpenDoors)}"
                    : $"{GUIStrings.Error}: {result}";
            });
        }

        public static ConditionInfo PreConditionCheck(ILockerHubMainHw lockerHubHardware)
        {
            // Without the hub's door control interface the overlay reports HardwareNotInitialized
            // instead of opening; null means it may open.
            if (lockerHubHardware?.HardwareLayer?.DoorControlInterface == null)
            {
                return new ConditionInfo(ConditionCodes.HardwareNotInitialized, ConditionLocations.InFXDoorTroubleShootMainVM);
            }
            return null;
        }
    }
}
