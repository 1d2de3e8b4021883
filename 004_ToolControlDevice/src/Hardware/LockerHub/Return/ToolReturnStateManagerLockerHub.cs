/*
 * Returns a tool to its locker hub compartment by first lighting the door and then opening and
 * monitoring it until the door operation reports a result. Both return paths block the calling
 * thread on a ManualResetEvent, which the door callbacks set once the result is known; the result
 * is then logged and wrapped in a ConditionInfo. A user stop, or a ToolNotRemovedCancel report on
 * the status-screen path, makes the user remove the tool and close the door before the waiting
 * thread is released.
 */
using System.Collections.Generic;
using System.Threading;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Return
{
    internal class ToolReturnStateManagerLockerHub : AbstractToolReturnStateManager
    {
        public ToolReturnStateManagerLockerHub(IDeviceInfo info, ToolControl.Database.DisplayClasses.ToolDisplayCache toolDisplayCache, WcfEmployee targetEmployee, ToolDisplay preSelectedReturnTool = null)
            : base(info, toolDisplayCache, targetEmployee, preSelectedReturnTool) { }

        protected override ConditionInfo ReturnToolToBin()
        {
            // Error is only a starting value: each path that sets the event assigns the result
            // just before doing so.
            ConditionCodes result = ConditionCodes.Error;

            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                // Requires the current return selection to have compartment information; its
                // number selects the door to light and open.
                int compartmentAddress = mCurrentReturnSelection.CompartmentInfo.CompartmentNumber;

                // The door opens only as the continuation of the LED indication. The three cancel
                // reasons passed match those returned by
                // GetReturnToolToBinWithStatusScreenSupportedUserErrors.
                DoorOperations.LedIndicateOpenDoor(mInfo, compartmentAddress, () =>
                    DoorOperations.OpenDoorAndMonitor(mInfo, compartmentAddress, GUIStrings.ReturnToolCloseDoor,new List<FxDoorOperationCancelReasons>()
                    {
                        FxDoorOperationCancelReasons.ToolNotRemovedCancel,
                        FxDoorOperationCancelReasons.CloseTimeTimerExpiredCancel,
                        FxDoorOperationCancelReasons.HwDeviceErrorCancel
                    }, (r) =>
                    {
                        //if tool still present then make user close and remove tool then proceed with checkin.
                        if (r == ConditionCodes.UserStoppedProcess)
                        {
                            // The final result stays UserStoppedProcess whatever condition the
                            // close-door step reports, so the caller sees the process as stopped.
                            MakeUserCloseDoorThenProceed(compartmentAddress, $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}.", ConditionCodes.UserStoppedProcess, ConditionLocations.LockerHubReturnToolReturnToolToBin, mCurrentReturnSelection, (condition) =>
                            {
                                result = r;
                                resetEvent.Set();
                            });
                        }

                        else
                        {
                            result = r;
                            resetEvent.Set();
                        }

                    }, null, mCurrentReturnSelection));

                // Waits with no timeout until one of the callbacks above sets the event.
                resetEvent.WaitOne();
            }

            Common.Log.Write($"ReturnToolToBin result = {result}");
            return new ConditionInfo(result, ConditionLocations.LockerHubReturnToolReturnToolToBin);
        }

        protected override ConditionInfo ReturnToolToBinWithStatusScreenHwSpecific(int compartmentAddress, ToolConfirmAndStatusChangeVM statusConfirmVM)
        {
            ConditionCodes result = ConditionCodes.Error;
            using ManualResetEvent resetEvent = new ManualResetEvent(false);
            {
                DoorOperations.LedIndicateOpenDoor(mInfo, compartmentAddress, () =>
                    DoorOperations.OpenDoorAndMonitor(mInfo, compartmentAddress, mDiagnosticsHandler, (update, itemHighlighter) =>
                        {
                            try
                            {
                                // The callback returns true only for an update with no cancel and
                                // no success yet. Every other path records a result and returns
                                // false.
                                switch (update.UserReportedError)
                                {
                                    // is successful
                                    case FxDoorOperationCancelReasons.NoCancel:
                                        if (update.TaskSuccessful)
                                        {
                                            FinishAfterTargetToolRemoved(ConditionCodes.Success);
                                            return false;
                                        }

                                        return true;
                                    
                                    case FxDoorOperationCancelReasons.ToolNotRemovedCancel:
                                        // Unlike the other cases, the event is set only after the
                                        // user has removed the tool and closed the door, but the
                                        // status screen is cancelled at once.
                                        MakeUserCloseDoorThenProceed(compartmentAddress, $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}.", ConditionCodes.UserStoppedProcess, ConditionLocations.LockerHubReturnToolReturnToolToBin, mCurrentReturnSelection, condition =>
                                        {
                                            // The result comes from converting the reported cancel
                                            // reason, not from the condition the close-door step
                                            // passes back.
                                            result = FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(update.UserReportedError);
                                            resetEvent.Set();
                                        });
                                        statusConfirmVM.HardCancel(OverlayFinishTypes.Cancelled);
                                        return false;

                                    default:
                                        // Other cancel reasons, such as
                                        // CloseTimeTimerExpiredCancel or HwDeviceErrorCancel, are
                                        // converted to condition codes and end the wait at once.
                                        FinishAfterTargetToolRemoved(FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(update.UserReportedError));
                                        return false;
                                }
                            }

                            catch (System.Exception e)
                            {
                                // An exception inside the callback is logged and ends the wait
                                // with Error, so WaitOne is still released.
                                Common.Log.Write(e);
                                FinishAfterTargetToolRemoved(ConditionCodes.Error);
                                return false;
                            }

                        }, null));

                resetEvent.WaitOne();
            }

            Common.Log.Write($"ReturnToolToBinWithStatusScreen result = {result}");
            return new ConditionInfo(result, ConditionLocations.LockerHubReturnToolReturnToolToBinWithStatusScreen);

            // Assigns the result before setting the event, so the waiting thread reads the final
            // value, and then closes the status overlay as cancelled.
            void FinishAfterTargetToolRemoved(ConditionCodes finalResult)
            {
                result = finalResult;
                resetEvent.Set();
                statusConfirmVM.HardCancel(OverlayFinishTypes.Cancelled);
            }
        }

        /// <summary>
        /// Returns the same three reasons whatever compartmentNumber is passed, matching the list
        /// that ReturnToolToBin uses.
        /// </summary>
        protected override List<FxDoorOperationCancelReasons> GetReturnToolToBinWithStatusScreenSupportedUserErrors(int compartmentNumber)
        {
            return new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.ToolNotRemovedCancel, FxDoorOperationCancelReasons.CloseTimeTimerExpiredCancel, FxDoorOperationCancelReasons.HwDeviceErrorCancel };
        }
    }
}
