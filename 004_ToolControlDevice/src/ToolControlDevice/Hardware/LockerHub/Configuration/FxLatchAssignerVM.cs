/*
 * The constructor copies each compartment display's module item type and address into new editable
 * FxModuleItem rows, or none when compartments is null. Finish checks the rows with
 * FxSetupInfo.Validate. On errors it lists the bad addresses in ErrorText and stays open.
 * Otherwise it saves the rows as FxConfig in the preferences file for the device serial number.
 * InitializerFxSetup then reloads the hub setup from that file, and the overlay closes with a null
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
    //  The board address of each locker hub latch: the addresses entered are checked (none twice), written to the hub's
    //  preferences file, and the hub's module setup is read again
    public class FxLatchAssignerVM : AbstractStandardDeviceOverlayVM
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly ILockerHubMainHw mLockerHubHardware;
        private readonly Action<object> mCallback;
        private string mErrorText;

        public FxLatchAssignerVM(IDeviceInfo info, List<CompartmentDisplay> compartments, ILockerHubMainHw lockerHubHardware, Action<object> callback, bool isCancelable)
            : base(GUIStrings.FxLatchAddressAssignment, info)
        {
            mDeviceInfo = info;
            mLockerHubHardware = lockerHubHardware;
            mCallback = callback;
            IsCancelable = isCancelable;
            // New row objects are made rather than reusing the modules, so edits stay in this
            // overlay until Finish saves them.
            Latches = (compartments ?? new List<CompartmentDisplay>())
                .Select(cd => new FxModuleItem { ItemType = cd.Module.ItemType, Address = cd.Module.Address })
                .ToList();
        }

        public List<FxModuleItem> Latches { get; }

        public bool IsCancelable { get; }

        public string ErrorText
        {
            get { return mErrorText; }
            private set
            {
                mErrorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        protected override void FinishCommandExecute()
        {
            var setup = new FxSetupInfo { ModuleItems = Latches };
            var errors = FxSetupInfo.Validate(setup);
            if (errors.Count > 0)
            {
                // For example, rows at addresses 2, 2 and -1 give the localized error and address
                // words followed by "2, 2, -1": both rows of a duplicate pair are listed.
                ErrorText = $"{GUIStrings.Error}: {GUIStrings.Address} {string.Join(", ", errors.Select(e => e.Address))}";
                return;
            }
            var serialNumber = mDeviceInfo.Device.SerialNumber;
            Log.Write("Locker hub latch addresses: " + string.Join(" ", Latches.Select(l => l.LogInfo())));
            // The file is written before the reload, which reads the setup back from the file of
            // the same serial number.
            new LockerHubPreferences { FxConfig = setup }.SaveToFile(serialNumber);
            InitializerFxSetup.ReloadFromFile(serialNumber, mDeviceInfo, mLockerHubHardware);
            base.FinishCommandExecute();
            mCallback?.Invoke(null);
        }

        protected override void CancelCommandExecute()
        {
            // A non-cancelable overlay ignores cancel, so the user must finish with valid
            // addresses.
            if (!IsCancelable)
            {
                return;
            }
            base.CancelCommandExecute();
            mCallback?.Invoke(null);
        }

        public static ConditionInfo PreConditionCheck(ILockerHubMainHw lockerHubHardware, List<FxModuleItem> moduleItems)
        {
            // Null hardware, a missing FxSetup, or a null or empty module list all report
            // CorruptOrMissing; null means the overlay may open.
            if (lockerHubHardware?.FxSetup == null || moduleItems == null || moduleItems.Count == 0)
            {
                return new ConditionInfo(ConditionCodes.CorruptOrMissing, ConditionLocations.InEditLockerHub);
            }
            return null;
        }
    }
}
