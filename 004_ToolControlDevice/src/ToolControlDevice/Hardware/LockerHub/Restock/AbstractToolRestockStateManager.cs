/*
 * Runs restock as a repeating three-step task list on the base return work flow: choose a tool,
 * restock it inside a commit process, then check whether more remain. Candidates come from a
 * delayed-commit list of the tools at the device location. HandleRestock commits that whole list
 * with RestockBinWithStatusScreen as its hardware step. That step shows the status screen and
 * leaves the door handling to the subclass. When candidates remain, the task list is rebuilt, so
 * the cycle repeats until none are left or the selection is cancelled.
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

namespace ToolControlDevice.Hardware.LockerHub.Restock
{
    //  Puts tools known to be out of their compartment (missing, or left managed on the rack at a return) back: the user chooses
    //  one, its compartment opens with the status screen, and once the door is closed the tool's missing / on-rack status is
    //  cleared and committed; then the next, until the user cancels
    public abstract class AbstractToolRestockStateManager : AbstractToolReturnWorkFlow
    {
        /// <summary>
        /// Both the candidate filter and the clearing after a successful restock use this array, so
        /// a status added here is handled in both places.
        /// </summary>
        private static readonly ToolStatuses[] OUT_OF_COMPARTMENT_STATUSES = { ToolStatuses.ToolMissing, ToolStatuses.ReturnManagedOnRack };

        protected readonly ToolDisplayCache mToolDisplayCache;
        protected FxUserErrorReportingVM mDiagnosticsHandler;
        /// <summary>
        /// Its tools are handed to the commit process and reloaded after it; the list is disposed
        /// when the work flow completes.
        /// </summary>
        private readonly DelayedCommitToolDisplayListVM mToolList;
        /// <summary>
        /// Set by the selection step and read by the hardware step; a null choice is passed on with
        /// a UserCanceled condition.
        /// </summary>
        private ToolDisplay mCurrentRestockSelection;

        protected AbstractToolRestockStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache)
            : base(info)
        {
            mToolDisplayCache = toolDisplayCache;
            mToolList = new DelayedCommitToolDisplayListVM(mInfo, mInfo.SessionEmployee, mInfo.DeviceLocation.Id);
        }

        protected override List<Action> MakeTaskList()
        {
            // CheckForAdditionalTools reinstalls this same list to run another round.
            return new List<Action> { SelectToolForRestock, HandleRestock, CheckForAdditionalTools };
        }

        /// <summary>
        /// The user errors the diagnostics handler offers on the status screen for this
        /// compartment.
        /// </summary>
        protected abstract List<FxDoorOperationCancelReasons> GetRestockBinWithStatusScreenSupportedUserErrors(int compartmentNumber);

        //  Opens the compartment and waits until it is closed again; the condition says how it went
        protected abstract ConditionInfo RestockBinWithStatusScreenHwSpecific(int compartmentAddress, ToolConfirmAndStatusChangeVM statusConfirmVM);

        private List<ToolDisplay> GetListOfCandidatesForRestock()
        {
            // A tool counts when any listed status is active; for example, a non-issued tool in
            // compartment 3 with ToolMissing active qualifies, while the same tool when issued
            // does not.
            return mToolList.Tools
                .Where(t => t.CompartmentInfo != null && !t.IsIssued && OUT_OF_COMPARTMENT_STATUSES.Any(s => t.GetToolStatusDisplay(s)?.IsActive == true))
                .ToList();
        }

        private void SelectToolForRestock()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolRestockStateManager_SelectToolForRestock, mInfo, () =>
            {
                List<ToolDisplay> candidates = GetListOfCandidatesForRestock();
                if (candidates.Count == 0)
                {
                    Log.Write("No tools to restock");
                    // With no candidates, a message is shown and UserCanceled is passed on when
                    // the user dismisses it.
                    new MessageOverlayVM(GUIStrings.NoneAvailable, mInfo, () => NextTask(new ConditionInfo(ConditionCodes.UserCanceled, ConditionLocations.ToolRestockStateManager_SelectToolForRestock))).Launch();
                    return;
                }
                new ToolSingleSelectVM(GUIStrings.SelectItemToAssign, mInfo, candidates, t =>
                {
                    Log.Write("User selected " + (t == null ? "no tool" : $"tool {t.Id}") + " for restock");
                    mCurrentRestockSelection = t;
                    // No selection goes on as a user cancel; a selected tool goes on with no
                    // condition.
                    NextTask(t == null ? new ConditionInfo(ConditionCodes.UserCanceled, ConditionLocations.ToolRestockStateManager_SelectToolForRestock) : null);
                }, true, new List<SortDescription> { new SortDescription("CompartmentInfo.CompartmentNumber", ListSortDirection.Ascending) }, null, false, false, 15).Launch();
            }, GeneralTaskLaunchErrorHandler);
        }

        private void HandleRestock()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolRestockStateManager_HandleRestock, mInfo, () =>
            {
                // The whole list is committed, not just the selection, so statuses cleared in this
                // round are written; no second list of tools is given.
                new ToolCribTransactionCommitProcess(mToolList.Tools.ToList(), new List<IToolDisplay>(0), mInfo, mInfo.DeviceLocation.Id, mInfo.SessionEmployee,
                    mInfo.DeviceConfig, RestockBinWithStatusScreen).Start(OnTransactionProcessCompleted);
            }, GeneralTaskLaunchErrorHandler);
        }

        private ConditionInfo RestockBinWithStatusScreen()
        {
            // The compartment number also serves as the address for the door and LEDs.
            int compartmentAddress = mCurrentRestockSelection.CompartmentInfo.CompartmentNumber;
            // Recreated for each restock so the offered user errors match this compartment; the
            // subclass reads it during the door operation.
            mDiagnosticsHandler = new FxUserErrorReportingVM(mInfo, GetRestockBinWithStatusScreenSupportedUserErrors(compartmentAddress));
            var statusConfirmVM = new ToolConfirmAndStatusChangeVM(mCurrentRestockSelection, mInfo, mToolDisplayCache, mInfo.CurrentEmployeePermissionsAtDevice.ToArray(),
                null, 0, string.Format(GUIStrings.ReturnPendingForDoorX, ToolControlSystem.Wcf.WcfCompartment.CompartmentNumberToString(compartmentAddress)),
                GUIStrings.SetStatusIfNeeded + "\n" + GUIStrings.ReturnToolAndCloseDoor, false, null, mDiagnosticsHandler.ShowUserErrorReportingOptions);
            // The status screen is launched before the door is handled, so the user can change
            // statuses while the compartment is open; the subclass cancels the screen when the
            // door step ends.
            statusConfirmVM.Launch();

            ConditionInfo result = RestockBinWithStatusScreenHwSpecific(compartmentAddress, statusConfirmVM);
            Log.Write($"Restock of tool {mCurrentRestockSelection.Id} in compartment {compartmentAddress}: {result?.Condition}");
            // Statuses are cleared only on NoError; any other result, including a user-reported
            // error, leaves them active.
            if (result?.Condition == ConditionCodes.NoError)
            {
                foreach (ToolStatuses status in OUT_OF_COMPARTMENT_STATUSES)
                {
                    ToolStatusDisplay statusDisplay = mCurrentRestockSelection.GetToolStatusDisplay(status);
                    if (statusDisplay?.IsActive == true)
                    {
                        statusDisplay.Clear();
                    }
                }
            }
            return result;
        }

        private void OnTransactionProcessCompleted(CommitProcessResults results)
        {
            Log.Write($"Restock committed, result = {results?.Result}");
            // Reloading picks up the committed state before the next round's candidate check.
            mToolList.ReloadAllChangedTools();
            NextTask();
        }

        private void CheckForAdditionalTools()
        {
            if (GetListOfCandidatesForRestock().Count > 0)
            {
                // More candidates restart the cycle from the selection step; otherwise no further
                // task is added.
                AlterTaskList(MakeTaskList());
            }
            NextTask();
        }

        protected override void OnWorkFlowCompleted()
        {
            mToolList.Dispose();
            // All LEDs are turned off when the work flow ends, whatever the outcome.
            DoorOperations.TurnOffAllLeds(mInfo, null);
            base.OnWorkFlowCompleted();
        }
    }
}
