/*
 * Holds one pending problem reported during a locker hub door operation, shared between the screen
 * and the door monitor's background loop. The screen sets it through the diagnostics list or the
 * cancel button, and the monitor reads and clears it on each pass. The static converter maps a
 * reported problem to the condition code the callers pass on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Enums;
using ToolControlSystem.Globalization;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    //  The problems a user may report during a locker hub door operation: the reported one waits until the operation takes it
    public class FxUserErrorReportingVM : NotifyPropertyChangedBase
    {
        private readonly IDeviceInfo mInfo;
        /// <summary>
        /// Guards mUserError, which the screen writes and the monitor thread reads and clears.
        /// </summary>
        private readonly object mErrorLock = new object();
        private FxDoorOperationCancelReasons mUserError = FxDoorOperationCancelReasons.None;

        public FxUserErrorReportingVM(IDeviceInfo info, List<FxDoorOperationCancelReasons> supportedErrors)
        {
            mInfo = info;
            // A null list means no choices, which keeps the highlighter's diagnostics button
            // disabled.
            SupportedErrors = supportedErrors ?? new List<FxDoorOperationCancelReasons>();
        }

        public List<FxDoorOperationCancelReasons> SupportedErrors { get; }

        /// <summary>
        /// Called after a pick from the diagnostics list, once UserError is set.
        /// </summary>
        public Action<FxDoorOperationCancelReasons> ErrorCallback { get; set; }

        public FxDoorOperationCancelReasons UserError
        {
            get
            {
                lock (mErrorLock)
                {
                    return mUserError;
                }
            }
            set
            {
                lock (mErrorLock)
                {
                    mUserError = value;
                }
                OnPropertyChanged(nameof(UserError));
            }
        }

        public FxDoorOperationCancelReasons GetUserReportedError(bool clearError)
        {
            // With clearError, reading and clearing happen under one lock, so a report made
            // between them cannot be lost; a newer report replaces an unread older one.
            lock (mErrorLock)
            {
                var error = mUserError;
                if (clearError)
                {
                    mUserError = FxDoorOperationCancelReasons.None;
                }
                return error;
            }
        }

        public void ShowUserErrorReportingOptions()
        {
            // Each choice carries the enum value as its id so the pick can be cast back.
            new MultiItemSelectVM(mInfo, GUIStrings.Diagnostics,
                SupportedErrors.Select(e => new SelectableScreenObject((int)e, LocalizedEnumConverter.GetText(typeof(FxDoorOperationCancelReasons), e), false)),
                selected =>
                {
                    // Closing the list without a choice leaves any pending problem as it was.
                    if (selected == null || selected.Count == 0)
                    {
                        return;
                    }
                    // Only the first selected entry is used.
                    var error = (FxDoorOperationCancelReasons)selected[0].Id;
                    Log.Write($"User reported door operation error: {error}");
                    // UserError is set before ErrorCallback runs, so the callback already sees it
                    // pending.
                    UserError = error;
                    ErrorCallback?.Invoke(error);
                },
                acceptOnSelect: true).Launch();
        }

        public static ConditionCodes ConvertFxDoorOperationCancelReasonToConditionCode(FxDoorOperationCancelReasons reason)
        {
            // Several reasons share a code: DoorWontClose and DoorOpenTimeout both give
            // DoorClosedError, and the three timeout reasons give the universal timeout code. None
            // has no case of its own and reaches the default.
            switch (reason)
            {
                case FxDoorOperationCancelReasons.NoError:
                    return ConditionCodes.NoError;
                case FxDoorOperationCancelReasons.CancelProcess:
                    return ConditionCodes.UserCanceled;
                case FxDoorOperationCancelReasons.ToolNotRemovedCancel:
                    return ConditionCodes.UserStoppedProcess;
                case FxDoorOperationCancelReasons.DoorEmpty:
                    return ConditionCodes.FRONTEND_LOCKERHUBDOOREMPTY;
                case FxDoorOperationCancelReasons.DoorWontClose:
                case FxDoorOperationCancelReasons.DoorOpenTimeout:
                    return ConditionCodes.DoorClosedError;
                case FxDoorOperationCancelReasons.DoorSwitchTimeout:
                    return ConditionCodes.DoorSwitchTimeout;
                case FxDoorOperationCancelReasons.ShortInputUnitContact:
                    return ConditionCodes.ShortInputUnitContactError;
                case FxDoorOperationCancelReasons.TagNotScanned:
                    return ConditionCodes.NoTagScanned;
                case FxDoorOperationCancelReasons.Rejected:
                    return ConditionCodes.CompartmentNotEmpty;
                case FxDoorOperationCancelReasons.MechanicalFailure:
                    return ConditionCodes.LockerHubMechanicalDoorOpenFailure;
                case FxDoorOperationCancelReasons.ElectricalFailure:
                    return ConditionCodes.LockerHubElectricalDoorOpenFailure;
                case FxDoorOperationCancelReasons.DoorWontOpen:
                    return ConditionCodes.FailedToOpen;
                case FxDoorOperationCancelReasons.Timeout:
                case FxDoorOperationCancelReasons.ElevatorTimeout:
                case FxDoorOperationCancelReasons.CloseTimeTimerExpiredCancel:
                    return ConditionCodes.TOOLCONTROL_UNIVERSAL_OPERATION_TIMED_OUT;
                case FxDoorOperationCancelReasons.HardwareError:
                case FxDoorOperationCancelReasons.HwDeviceErrorCancel:
                    return ConditionCodes.HardwareError;
                default:
                    return ConditionCodes.UserStoppedHardwareOperation;
            }
        }
    }
}
