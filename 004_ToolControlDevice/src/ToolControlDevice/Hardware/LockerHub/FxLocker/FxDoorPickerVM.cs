/*
 * Shows the locker hub's doors as a picker overlay and turns the first outcome into one callback
 * call. A door tap, the cancel command and the inactivity timeout all lead to Finish. Finish takes
 * the callback under a lock, so only the first of them is reported and later ones do nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    //  The locker hub's doors to choose one from: the callback gets the chosen door's address, or null when the user
    //  cancels or the picker times out; doors not selectable are refused
    public class FxDoorPickerVM : AbstractOverlayVM
    {
        private readonly object mCallbackLock = new object();
        private readonly List<int> mNotSelectableAddresses;
        private Action<int?> mCallback;

        public FxDoorPickerVM(IDeviceInfo info, Action<int?> callback, string title, bool allowCancel, List<int> notSelectableAddresses = null, int timeoutSec = 0)
            : base(info, timeoutSec)
        {
            mCallback = callback;
            mNotSelectableAddresses = notSelectableAddresses ?? new List<int>();
            Title = title;
            // Doors come from the hardware's FxSetup; without one the picker shows no doors.
            Locker = new FxLockerVM(info, (info.HardwareLayer?.HardwareInterface as ILockerHubMainHw)?.FxSetup);
            Locker.DoorSelectedEvent += OnDoorSelected;
            CancelCommand = info.CommandFactory.Create(x => Finish(null, OverlayFinishTypes.Cancelled), ConditionLocations.CancelCommand,
                HandlerType.DisplayOverlay_Background, true, allowCancel);
        }

        public string Title { get; }
        public FxLockerVM Locker { get; }
        public ICommand CancelCommand { get; }

        private void OnDoorSelected(int address)
        {
            // Any tap counts as activity, even on a door that is then refused.
            ResetInactivityTimer();
            if (mNotSelectableAddresses.Contains(address))
            {
                Log.Write($"Door {address} is not selectable");
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.NoneAvailable));
                return;
            }
            Finish(address, OverlayFinishTypes.Submitted);
        }

        protected override void OnInactivityTimerExpired()
        {
            Finish(null, OverlayFinishTypes.ChildVmTimedOut);
        }

        private void Finish(int? address, OverlayFinishTypes finishType)
        {
            Action<int?> callback;
            // Taking and clearing the callback under the lock lets a tap, a cancel and a timeout
            // race on different threads with only one winner.
            lock (mCallbackLock)
            {
                callback = mCallback;
                mCallback = null;
            }
            if (callback == null)
            {
                return;
            }
            // Unsubscribing before reporting keeps further taps from reaching this picker.
            Locker.DoorSelectedEvent -= OnDoorSelected;
            FinishType = finishType;
            OnFinished();
            // The callback runs last, after the overlay has finished with its finish type set.
            callback(address);
        }
    }
}
