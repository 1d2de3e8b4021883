/*
 * Activate subscribes to the door monitor's property changes. If the door is already closed, it
 * answers at once. If not, it asks the hardware layer for a fresh door status and then waits. A
 * close event from the monitor and the cancel command both end in Answer. Answer unsubscribes and
 * takes the callback out of mCallback. It then finishes the overlay as submitted or cancelled and
 * passes the result code on.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    //  A log in found the locker's door open: waits for it to be closed (the log in goes on) or for a cancel (the log in is refused)
    public class LockerResolveDoorNotOpenedVM : AbstractOverlayVM
    {
        private readonly LockerHardware mHardware;
        private readonly DoorStateMonitor mDoorMonitor;
        /// <summary>
        /// Answer sets this to null, so a second answer returns at once without finishing the
        /// overlay again or calling back twice.
        /// </summary>
        private Action<ConditionCodes> mCallback;

        public string Message { get; }
        public string ConditionText { get; }
        public ICommand CancelCommand { get; }

        public LockerResolveDoorNotOpenedVM(IDeviceInfo info, LockerHardware hardware, DoorStateMonitor doorMonitor, Action<ConditionCodes> callback, ConditionInfo condition)
            : base(info)
        {
            mHardware = hardware;
            mDoorMonitor = doorMonitor;
            mCallback = callback;
            Message = GUIStrings.LoginNotAllowWithOpenDoor + " " + GUIStrings.PleaseCloseDoorVerifyKey;
            ConditionText = condition?.DevInfo();
            CancelCommand = info.CommandFactory.Create(x => Answer(ConditionCodes.LOGIN_RESULT_INVALID_RESOLVE_CLOSED_DOOR), ConditionLocations.CancelCommand, HandlerType.DisplayOverlay_Background, true);
        }

        public override void Activate()
        {
            base.Activate();
            // Subscribing before the IsClosed check means a close between the two still reaches
            // Answer; the callback swap in Answer keeps a double answer harmless.
            mDoorMonitor.PropertyChanged += OnDoorMonitorChanged;
            if (mDoorMonitor.IsClosed)
            {
                Answer(ConditionCodes.NONE);
            }
            else
            {
                // The request asks for a current door status. With no status interface the call is
                // skipped, and only a later monitor change or the cancel command ends the overlay.
                mHardware.HardwareLayer.DoorStatusInterface?.DoorStatusRequest(null);
            }
        }

        private void OnDoorMonitorChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names are ignored, and a change to open does nothing.
            if (e.PropertyName == nameof(DoorStateMonitor.IsClosed) && mDoorMonitor.IsClosed)
            {
                Answer(ConditionCodes.NONE);
            }
        }

        private void Answer(ConditionCodes result)
        {
            // Unsubscribing first and swapping mCallback to null lets Answer do its work once: a
            // close event racing the cancel command finds null and returns.
            mDoorMonitor.PropertyChanged -= OnDoorMonitorChanged;
            var callback = mCallback;
            mCallback = null;
            if (callback == null)
            {
                return;
            }
            Log.Write($"{Message}: {result}");
            // NONE finishes the overlay as Submitted; any other code, here only the cancel's
            // LOGIN_RESULT_INVALID_RESOLVE_CLOSED_DOOR, as Cancelled. The overlay is finished
            // before the callback runs.
            HardCancel(result == ConditionCodes.NONE ? OverlayFinishTypes.Submitted : OverlayFinishTypes.Cancelled);
            callback(result);
        }
    }
}
