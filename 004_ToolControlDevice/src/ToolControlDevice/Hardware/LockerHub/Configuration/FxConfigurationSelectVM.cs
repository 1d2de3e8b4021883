/*
 * The constructor keeps only those compartment displays whose module address is above zero and
 * whose item type supports a mode toggle. It sorts them by address and wraps each in a
 * DoorConfiguration that starts from the compartment's stored type. The view changes Type on these
 * rows, choosing from SelectableTypes. Finish builds a compartment update for each changed row and
 * runs them through CompartmentGuiUpdater as the current employee. Cancel closes without saving,
 * and both paths call the callback with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
    //  What each locker hub door that can switch holds (inventory or drop-offs): the changed doors' compartments are saved
    public class FxConfigurationSelectVM : AbstractStandardDeviceOverlayVM
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly Action<object> mCallback;

        public FxConfigurationSelectVM(IDeviceInfo info, ILockerHubMainHw lockerHubHardware, Action<object> callback)
            : base(GUIStrings.ToolReturnDoorConfiguration, info)
        {
            mDeviceInfo = info;
            mCallback = callback;
            // Address 0 is left out and the rest are ordered; for example, modules at addresses 3,
            // 0 and 1 give rows for 1 and then 3.
            Doors = lockerHubHardware.FxSetup.CompartmentDisplays
                .Where(cd => cd.Module.Address > 0 && cd.Module.ItemType.SupportsModeToggle())
                .OrderBy(cd => cd.Module.Address)
                .Select(cd => new DoorConfiguration(cd))
                .ToList();
        }

        public List<DoorConfiguration> Doors { get; }

        /// <summary>
        /// The two types a door can be switched between; static, so every instance shares the same
        /// list.
        /// </summary>
        public static List<CompartmentTypes> SelectableTypes { get; } = new List<CompartmentTypes> { CompartmentTypes.Inventory, CompartmentTypes.DropOff };

        protected override void FinishCommandExecute()
        {
            // A row counts as changed when it has no compartment yet or its type differs. A door
            // without a compartment is therefore saved even when left at the Inventory default.
            var updates = Doors.Where(d => d.IsChanged).Select(d => d.GetUpdate(mDeviceInfo.DeviceLocation.Id)).ToList();
            if (updates.Count > 0)
            {
                Log.Write("Locker hub door configuration: " + string.Join(" ", updates.Select(u => u.LogInfo())));
                // The updater runs only when at least one row changed; with none, Finish just
                // closes.
                new CompartmentGuiUpdater(updates, mDeviceInfo.EventInfo).Execute(mDeviceInfo.CurrentEmployee.Id, mDeviceInfo.EventManager, mDeviceInfo.DbConnectionString);
            }
            base.FinishCommandExecute();
            // The callback runs after the overlay is finished and gets null on both finish and
            // cancel, so its argument does not tell a save from a cancel.
            mCallback?.Invoke(null);
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(null);
        }

        public static ConditionInfo PreConditionCheck(ILockerHubMainHw lockerHubHardware)
        {
            // The constructor reads FxSetup.CompartmentDisplays directly, so callers check this
            // first; null means the overlay may be opened.
            if (lockerHubHardware?.FxSetup == null)
            {
                return new ConditionInfo(ConditionCodes.CorruptOrMissing, ConditionLocations.LockerHubFxInit);
            }
            return null;
        }

        //  one door, the compartment type it had and the one chosen
        public class DoorConfiguration : NotifyPropertyChangedBase
        {
            private readonly CompartmentDisplay mCompartment;
            private CompartmentTypes mType;

            public DoorConfiguration(CompartmentDisplay compartment)
            {
                mCompartment = compartment;
                // A door without a compartment starts as Inventory.
                mType = compartment.Compartment?.Type ?? CompartmentTypes.Inventory;
            }

            public int Address => mCompartment.Module.Address;

            public CompartmentTypes Type
            {
                get { return mType; }
                set
                {
                    mType = value;
                    OnPropertyChanged(nameof(Type));
                }
            }

            public bool IsChanged => mCompartment.Compartment == null || mCompartment.Compartment.Type != Type;

            public WcfCompartmentUpdate GetUpdate(int locationId)
            {
                // An existing compartment goes through Clone before its type is set. Without one,
                // a new compartment is made with id 0, the given location, the chosen type and
                // this door's address.
                var compartment = mCompartment.Compartment?.Clone() ?? new WcfCompartment(0, locationId, Type, Address);
                compartment.Type = Type;
                return new WcfCompartmentUpdate(compartment, false);
            }
        }
    }
}
