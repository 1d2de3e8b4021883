/*
 * Builds one door view model per configured compartment and exposes them to the view. A command
 * raises DoorSelectedEvent, and helpers recolour doors and mark them open. The door picker and the
 * item highlighter both use it, the highlighter with selection switched off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    //  The locker hub's doors as buttons: a selected door is handed to DoorSelectedEvent while selection is enabled
    public class FxLockerVM : NotifyPropertyChangedBase
    {
        private bool mSelectionEnabled = true;

        public event Action<int> DoorSelectedEvent;

        public FxLockerVM(IDeviceInfo info, FxSetupDisplay setup)
        {
            // Addresses of zero or below are left out and the doors are sorted by address; a null
            // setup gives no doors.
            Doors = setup?.CompartmentDisplays
                .Where(cd => cd.Module.Address > 0)
                .OrderBy(cd => cd.Module.Address)
                .Select(cd => new FxLockerDoorVM(cd))
                .ToList() ?? new List<FxLockerDoorVM>();
            DoorSelectCommand = info.CommandFactory.Create(p =>
            {
                // SelectionEnabled is checked when the command runs, so turning it off silences
                // taps without rebuilding the command.
                if (SelectionEnabled && p is FxLockerDoorVM door)
                {
                    DoorSelectedEvent?.Invoke(door.Address);
                }
            }, ConditionLocations.LockerHubDoorSelect, HandlerType.DisplayOverlay, true, true, true);
        }

        public List<FxLockerDoorVM> Doors { get; }

        public ICommand DoorSelectCommand { get; }

        public bool SelectionEnabled
        {
            get { return mSelectionEnabled; }
            set
            {
                mSelectionEnabled = value;
                OnPropertyChanged(nameof(SelectionEnabled));
            }
        }

        //  a door shown in two colours: the first on its upper half, the second on its lower half
        public static Brush GetBrush((Color, Color) colors)
        {
            // Two stops at offset 0.5 give a hard edge rather than a blend, running from top to
            // bottom.
            var brush = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(colors.Item1, 0),
                new GradientStop(colors.Item1, 0.5),
                new GradientStop(colors.Item2, 0.5),
                new GradientStop(colors.Item2, 1),
            }, new Point(0.5, 0), new Point(0.5, 1));
            // A frozen brush cannot change and can be shared across threads.
            brush.Freeze();
            return brush;
        }

        //  true when the door's brush changed
        public bool SetDoorBackgroundBrush(int address, Brush brush)
        {
            var door = Doors.FirstOrDefault(d => d.Address == address);
            // Brushes are compared by reference: the same instance counts as unchanged, and an
            // equal but separate brush counts as a change.
            if (door == null || door.BackgroundBrush == brush)
            {
                return false;
            }
            door.BackgroundBrush = brush;
            return true;
        }

        public void SetOpenDoors(List<int> openDoors)
        {
            foreach (var door in Doors)
            {
                // A null list closes every door.
                door.IsOpen = openDoors != null && openDoors.Contains(door.Address);
            }
        }

        public void UpdateGroupedButtonSelectors()
        {
            // The list itself is unchanged; the notification makes bindings read it again.
            OnPropertyChanged(nameof(Doors));
        }
    }
}
