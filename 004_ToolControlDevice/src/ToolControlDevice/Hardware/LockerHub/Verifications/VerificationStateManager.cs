/*
 * Runs verification as a five-task list on the base return work flow: select, open, ask, close,
 * commit. Selection resets the per-tool state: the answer, the target compartment and the opened
 * flag. The open and close steps are skipped for a tool without a compartment number. Otherwise
 * both go through OpenDoorAndWait unless a subclass overrides the virtual door methods. The commit
 * writes the status change and event log for the one selected tool, reloads the list and
 * reinstalls the task list, so the cycle repeats until selection finds nothing or is cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.ToolCrib;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Verifications
{
    //  Verifies tools that wait for it (the NeedsVerification status): the verifier chooses one, its compartment opens to take the
    //  tool out, the verifier confirms or declines it, the tool goes back and the compartment is closed; a confirmed tool loses
    //  the status, and either answer is logged with the tool (its return verification confirmed / declined) and committed
    public class VerificationStateManager : AbstractToolReturnWorkFlow
    {
        /// <summary>
        /// Null when the chosen tool has no compartment; the open and close steps then only move
        /// on.
        /// </summary>
        protected int? mTargetCompartmentAddress;
        /// <summary>
        /// Set only when a door was actually opened, so CloseCompartment knows whether to open it
        /// again for the tool's return.
        /// </summary>
        protected bool mCompartmentWasOpened;
        private readonly DelayedCommitToolDisplayListVM mToolList;
        private ToolDisplay mCurrentSelection;
        /// <summary>
        /// Null until the verifier answers; only true counts as confirmed, so both null and false
        /// record a decline.
        /// </summary>
        private bool? mVerified;

        public VerificationStateManager(IDeviceInfo info)
            : base(info)
        {
            mToolList = new DelayedCommitToolDisplayListVM(mInfo, mInfo.SessionEmployee, mInfo.DeviceLocation.Id);
        }

        protected override List<Action> MakeTaskList()
        {
            return new List<Action> { SelectToolForVerification, OpenCompartment, AskForVerification, CloseCompartment, CommitVerification };
        }

        //  Opens the target compartment for the tool to be taken out; ends with NextTask once it is closed again
        protected virtual void HardwareSpecificDoorOpen()
        {
            // OpenCompartment calls this only when the address has a value.
            OpenDoorAndWait(mTargetCompartmentAddress.Value, GUIStrings.RemoveTool + ". 🠊 " + GUIStrings.CloseDoor + ".");
        }

        //  Opens the target compartment for the tool to be put back; ends with NextTask once it is closed again
        protected virtual void HardwareSpecificDoorOpenAndClose()
        {
            // Reached only after OpenCompartment has opened the door, so the address has a value.
            OpenDoorAndWait(mTargetCompartmentAddress.Value, GUIStrings.ReturnToolAndCloseDoor);
        }

        private void OpenDoorAndWait(int compartmentAddress, string message)
        {
            // The LEDs mark the compartment first; opening and monitoring start in their callback,
            // and the door result goes to NextTask as the step's condition.
            DoorOperations.LedIndicateOpenDoor(mInfo, compartmentAddress, () =>
                DoorOperations.OpenDoorAndMonitor(mInfo, compartmentAddress, message,
                    new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.DoorWontOpen, FxDoorOperationCancelReasons.HwDeviceErrorCancel },
                    result => NextTask(new ConditionInfo(result, ConditionLocations.VerificationStateManager_DoorOperation), true), null, mCurrentSelection));
        }

        private void SelectToolForVerification()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.VerificationStateManager_SelectTool, mInfo, () =>
            {
                List<ToolDisplay> candidates = mToolList.Tools
                    .Where(t => !t.IsIssued && t.GetToolStatusDisplay(ToolStatuses.NeedsVerification)?.IsActive == true)
                    .ToList();
                if (candidates.Count == 0)
                {
                    new MessageOverlayVM(GUIStrings.NoneAvailable, mInfo, () => NextTask(new ConditionInfo(ConditionCodes.UserCanceled, ConditionLocations.VerificationStateManager_SelectTool))).Launch();
                    return;
                }
                new ToolSingleSelectVM(GUIStrings.VerificationRequired, mInfo, candidates, t =>
                {
                    mCurrentSelection = t;
                    mVerified = null;
                    // A tool without compartment info leaves this null, which skips both door
                    // steps.
                    mTargetCompartmentAddress = t?.CompartmentInfo?.CompartmentNumber;
                    mCompartmentWasOpened = false;
                    // No selection ends the round as a user cancel.
                    NextTask(t == null ? new ConditionInfo(ConditionCodes.UserCanceled, ConditionLocations.VerificationStateManager_SelectTool) : null);
                }, true, new List<SortDescription> { new SortDescription("CompartmentInfo.CompartmentNumber", ListSortDirection.Ascending) }, null, true, false, 15).Launch();
            }, GeneralTaskLaunchErrorHandler);
        }

        private void OpenCompartment()
        {
            if (!mTargetCompartmentAddress.HasValue)
            {
                NextTask();
                return;
            }
            Log.Write($"Verification of tool {mCurrentSelection.Id}: opening compartment {mTargetCompartmentAddress}");
            mCompartmentWasOpened = true;
            HardwareSpecificDoorOpen();
        }

        private void AskForVerification()
        {
            // The prompt shows the tool's primary grid data and description; the answer is stored
            // and the flow moves on either way.
            new DialogOverlayVM(GUIStrings.VerificationRequired + "\n" + mCurrentSelection.PrimaryGridData + "\n" + mCurrentSelection.ToolDescriptionString, mInfo, answer =>
            {
                mVerified = answer;
                NextTask();
            }, GUIStrings.Yes, GUIStrings.No).Launch();
        }

        private void CloseCompartment()
        {
            if (!mCompartmentWasOpened)
            {
                NextTask();
                return;
            }
            // The door opens a second time so the tool can be put back, and the step ends once the
            // door is closed.
            HardwareSpecificDoorOpenAndClose();
        }

        private void CommitVerification()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.VerificationStateManager_Commit, mInfo, () =>
            {
                // Any answer other than true is logged and recorded as declined.
                Log.Write($"Tool {mCurrentSelection.Id} verification {(mVerified == true ? "confirmed" : "declined")} by employee {mInfo.CurrentEmployee?.Id}");
                if (mVerified == true)
                {
                    // Only a confirmed tool loses the status; a declined one keeps it active and
                    // is offered again in the next round.
                    mCurrentSelection.GetToolStatusDisplay(ToolStatuses.NeedsVerification)?.Clear();
                    mCurrentSelection.AddToolReturnVerificationConfirmedEventLog(mInfo.EventInfo, mInfo.CurrentEmployee?.Id);
                }
                else
                {
                    mCurrentSelection.AddToolReturnVerificationDeclinedEventLog(mInfo.EventInfo);
                }
                // Only the selected tool is committed, with no second list.
                new ToolCribTransactionCommitProcess(new List<ToolDisplay> { mCurrentSelection }, new List<IToolDisplay>(0), mInfo, mInfo.DeviceLocation.Id,
                    mInfo.SessionEmployee, mInfo.DeviceConfig).Start(results =>
                    {
                        mToolList.ReloadAllChangedTools();
                        // Reinstalling the task list before NextTask makes the next round start at
                        // selection; the commit result goes on as the condition.
                        AlterTaskList(MakeTaskList());
                        NextTask(results?.Result);
                    });
            }, GeneralTaskLaunchErrorHandler);
        }

        protected override void OnWorkFlowCompleted()
        {
            mToolList.Dispose();
            base.OnWorkFlowCompleted();
        }
    }
}
