/*
 * Runs a locker tool-return session as a chain of steps, each of which ends by calling NextTask
 * from the base workflow. The steps pick tools, may force a tag scan, open the door and commit the
 * return, and then either loop or show a summary and dispose the list. mCurrentReturnSelection is
 * the tool the current pass works on, and a null value makes the later steps pass through.
 * Multi-select picks wait in mReturnSelectionQueue and are taken one per pass. A tool scanned on
 * the summary screen becomes mPreselectedReturn and restarts the chain. The door step blocks on a
 * ManualResetEvent until the hardware monitor callback reports an outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Common;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.CommandsAutoCrib;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlGUI.ToolCrib;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Return
{
    /// <summary>
    /// Holds the state shared across passes of one return session: the tool being returned, the
    /// picks still waiting, the committed updates and the tools returned so far.
    /// </summary>
    public  class ToolReturnStateManager : AbstractToolReturnWorkFlow
    {
        #region Fields

        /// <summary>
        /// Tool the current pass acts on. Any step may set it to null (cancel, skip, failure), and
        /// then HandleToolReturn does nothing and CheckForAdditionalTools heads to the summary.
        /// </summary>
        private ToolDisplay mCurrentReturnSelection;
        /// <summary>
        /// Tool chosen before the selection screen, either through the constructor or by a scan on
        /// the summary screen. When set, SelectToolsForReturn uses it directly, and
        /// CheckForAdditionalTools ends the session after it.
        /// </summary>
        private ToolDisplay mPreselectedReturn;

        /// <summary>
        /// Remaining multi-select picks, created only when the user picks tools in multi-select
        /// mode; null until then, which the ?. checks allow for.
        /// </summary>
        private Queue<ToolDisplay> mReturnSelectionQueue;

        private readonly ToolDisplayCache mToolDisplayCache;

        /// <summary>
        /// Tools whose commit returned an update list; this is what the receipt prints.
        /// </summary>
        private readonly List<ToolDisplay> mReturnedTools = new List<ToolDisplay>();
        
        /// <summary>
        /// When true, status is confirmed in a separate screen before the door opens and
        /// ReturnToolToBin is used; when false, status is set on the screen shown while the door is
        /// open.
        /// </summary>
        private readonly bool mForceStatusConfirmPriorToDoorOpen = false;
        /// <summary>
        /// From the ReturnWithTagScan option: lets a tag scan on the summary screen start another
        /// return.
        /// </summary>
        private readonly bool mAllowSummaryScan;
        private readonly bool mAllowMultiSelectReturn;
        /// <summary>
        /// From the RequireConfirmScan option: tagged tools in a multi-select batch must be scanned
        /// before their door opens, and they are ordered first in the queue.
        /// </summary>
        private readonly bool mForceReturnTagScan = true; 
        /// <summary>
        /// When null, any issued tool in a compartment is offered; otherwise only tools issued to
        /// this employee.
        /// </summary>
        private readonly WcfEmployee mTargetEmployee;
        /// <summary>
        /// Serializes HandleSummaryScan so two scans cannot both change the task list and the
        /// preselection at once.
        /// </summary>
        private readonly object mScanLock = new object();

        /// <summary>
        /// Tool list whose changes are held until ToolCribTransactionCommitProcess commits them;
        /// tools are marked returned on it first. Disposed in CleanUp.
        /// </summary>
        private DelayedCommitToolDisplayListVM mToolList;
        /// <summary>
        /// Updates gathered from every committed pass, shown together on the summary screen.
        /// </summary>
        private readonly List<WcfToolChangeUpdate> mUpdateList;

        /// <summary>
        /// Set when the user reports a wrong tag during the forced scan. It stops the scan prompt
        /// for the rest of the queued batch and is reset only when a new selection starts with an
        /// empty queue.
        /// </summary>
        private bool mTagScanUserOptOut;

        /// <summary>
        /// Recreated for each tag-scan prompt and each door operation with the errors that screen
        /// accepts; the views call its ShowUserErrorReportingOptions, and it reports back through
        /// ErrorCallback or UserError.
        /// </summary>
        private FxUserErrorReportingVM mDiagnosticsHandler;

        #endregion

        public ToolReturnStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, WcfEmployee targetEmployee, ToolDisplay preSelectedReturnTool = null) : base(info)
        {
            mToolDisplayCache = toolDisplayCache;
            mPreselectedReturn = preSelectedReturnTool;
            // Read once here, so config changes during a session do not affect it.
            mAllowMultiSelectReturn = mInfo.DeviceConfig.LockerHubAllowMultiSelectReturn;
            mForceReturnTagScan = mInfo.DeviceConfig.ToolConfirms.HasFlag(ToolConfirmOptions.RequireConfirmScan);
            mAllowSummaryScan = mInfo.DeviceConfig.ToolScanActions.HasFlag(ToolScanActionOptions.ReturnWithTagScan);
            mForceStatusConfirmPriorToDoorOpen = false;
            mTargetEmployee = targetEmployee;
            mUpdateList = new List<WcfToolChangeUpdate>();
            // Built for the session employee at this device location; every candidate list and
            // commit in this class works from its Tools.
            mToolList = new DelayedCommitToolDisplayListVM(mInfo, mInfo.SessionEmployee, mInfo.DeviceLocation.Id);
        }

        /// <summary>
        /// One pass of a return. Every step ends with NextTask, either directly or from a UI or
        /// commit callback. CheckForAdditionalTools and HandleSummaryScan hand this list to
        /// AlterTaskList again to run another pass.
        /// </summary>
        protected override List<Action> MakeTaskList()
        {
            return new List<Action>
            {
                SelectToolsForReturn,
                ShowConfirmSetStatusUI,
                HandleMultiSelectForceTagScan,
                HandleToolReturn,
                CheckForAdditionalTools,
            };
        }

        /// <summary>
        /// Fills mCurrentReturnSelection for this pass: from the queue, from the preselection, or
        /// from a selection screen. The UI paths return right after Launch, and their callbacks
        /// call NextTask.
        /// </summary>
        private void SelectToolsForReturn()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolReturnStateManager_SelectToolsForReturn, mInfo, () =>
            {//NOTE: Tasklist should handle nulled selections which we can get here if user closed this screen with an exception or opted out of return for various reasons.

                //We already have tools queued up, but last return wasn't null so proceed to normal return it
                if (mReturnSelectionQueue?.Count > 0)
                {
                    // Later passes of a multi-select batch come here and skip the screens; the
                    // queue order was fixed when the batch was chosen.
                    mCurrentReturnSelection = mReturnSelectionQueue.Dequeue();
                    NextTask();
                    return;
                }

                mCurrentReturnSelection = null;
                // A new selection starts, so a wrong-tag opt-out from an earlier batch no longer
                // applies.
                mTagScanUserOptOut = false;

                var toolsToSelect = GetListOfIssuedToolCandidatesForReturn();

                //Handle situation where the item selected from the summary screen mPreselectedReturn isn't present in the available return list (Possible but unlikely)
                if (mPreselectedReturn != null)
                {
                    // Looks up by Id so the instance from the candidate list is used, not the
                    // object passed in from the summary screen.
                    var preselectOwnedCandidate = toolsToSelect.FirstOrDefault(rc => rc.Id == mPreselectedReturn.Id);
                    if (preselectOwnedCandidate != null)
                    {
                        toolsToSelect.Remove(preselectOwnedCandidate);
                        mPreselectedReturn = preselectOwnedCandidate;
                    }
                    else //Note: This is a special case where a tool was scanned in the summary screen but another user owned the tool this event can happen in return for another user and no tools available.
                    {
                        // Falls back to any tool in the list with that Id, such as one issued to
                        // another user when the candidates are filtered to a target employee.
                        mPreselectedReturn = mToolList.Tools.FirstOrDefault(t => t.Id == mPreselectedReturn.Id);
                    }

                    mCurrentReturnSelection = mPreselectedReturn;
                    // Clears any needs-inspection flag display on the preselected tool before it
                    // is returned.
                    var flag = mCurrentReturnSelection.GetToolStatusDisplay(ToolStatuses.NEEDS_INSPECTION);
                    flag?.Clear(); 
                    NextTask();
                    return;
                }

                // Reached with at least one candidate, or with none, which shows the "none
                // available" message instead.
                if (toolsToSelect.Count > 0 || mPreselectedReturn != null)
                {
                    Log.Write($"Showing user {toolsToSelect.Count + (mPreselectedReturn != null ? 1 : 0)} options for return");

                    //Illuminate possible locations by LED
                    var selectLeds = toolsToSelect.Select(t => t.CompartmentInfo.CompartmentNumber).ToList();
                    if (mPreselectedReturn != null)
                        selectLeds.Add(mPreselectedReturn.CompartmentInfo.CompartmentNumber);

                    // Asks the door hardware to mark the candidate compartments with the amber LED
                    // states so the user can see where the tools go.
                    DoorOperations.SetLeds(mInfo, selectLeds, LedStatesAutoCrib.AmberSlowBlink, LedStatesAutoCrib.AmberSolid);

                    if (mAllowMultiSelectReturn)
                    {
                        new ReturnToolSelectVM(mInfo, toolsToSelect, mPreselectedReturn == null ? null : new List<ToolDisplay> { mPreselectedReturn }, mToolList.Tools.ToList(), true, tools =>
                        {//Note: Multiselect queue forces mPreselectedReturn to get dropped if it's still applicable.
                            Log.Write("User selected " + (tools == null ? "0" : tools.Count.ToString()) + " tools for return (MultiSelect)");
                            if (tools?.Count > 0)
                            {
                                // Logs the queue order as "hasTag/compartment" pairs before the
                                // queue is built with the same ordering.
                                Log.Write(string.Join("\n", tools.OrderByDescending(t => mForceReturnTagScan ? t.ToolInfo.Tag != null : false).ThenBy(t => t.CompartmentInfo.CompartmentNumber).Select(t=> $"{(mForceReturnTagScan ? t.ToolInfo.Tag != null : false)}/{t.CompartmentInfo.CompartmentNumber}")));
                                Log.Flush();
                                // Orders tagged tools first when tag scan is forced
                                // (OrderByDescending puts true before false), then by compartment.
                                // Example: A(tag, 7), B(no tag, 2), C(tag, 3) gives C, A, B; with
                                // forced scan off every key is false, so it is B, C, A.
                                mReturnSelectionQueue = new Queue<ToolDisplay>(tools.OrderByDescending(t => mForceReturnTagScan ? t.ToolInfo.Tag != null : false).ThenBy(t => t.CompartmentInfo.CompartmentNumber));
                                mCurrentReturnSelection = mReturnSelectionQueue.Dequeue();
                            }
                            else
                            {
                                // An empty or cancelled pick leaves the selection null, so the
                                // rest of the pass does nothing and the session goes to the
                                // summary.
                                mCurrentReturnSelection = null;
                            }
                             
                            NextTask();
                        }).Launch();
                        return;
                    }
                    else
                    {
                        //Short cut this selection if preselect is expected
                        if (mPreselectedReturn != null)
                        {
                            mCurrentReturnSelection = mPreselectedReturn;
                            NextTask();
                        }
                        else
                        {
                            // Single-select mode picks one tool per pass, sorted by compartment
                            // number. CheckForAdditionalTools loops back here while candidates
                            // remain.
                            new ToolSingleSelectVM(ToolControlSystem.LocalizedText.GUIStrings.SelectForReturn, mInfo, toolsToSelect, t =>
                            {
                                Log.Write("User selected " + (t == null ? "0" : "1") + " tools for return (SingleSelect)");
                                mCurrentReturnSelection = t;
                                NextTask();
                            }, true, new List<SortDescription>{new SortDescription(nameof(ToolDisplay.CompartmentInfo) + "." + nameof(ToolDisplay.CompartmentInfo.CompartmentNumber), ListSortDirection.Ascending) }
                            , null, false, mForceReturnTagScan).Launch();
                            return;
                        }
                    }
                }
                else
                {
                    Log.Write("No available options for return");
                    // With no timeout, the message stays up until the user closes it, and then
                    // NextTask runs with a null selection.
                    new MessageOverlayVM(GUIStrings.NoneAvailable, mInfo, () => NextTask(), messageAutoTimeout: 0).Launch();
                    return;
                }
                
            }, () => NextTask());
        }
        private void ShowConfirmSetStatusUI()
        {
            // The error handler clears the selection so that a failure here does not open a door.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolReturnStateManager_ShowConfirmSetStatusUI, mInfo, () =>
            {
                if (mCurrentReturnSelection != null && mForceStatusConfirmPriorToDoorOpen)
                {
                    new ToolConfirmAndStatusChangeVM(mCurrentReturnSelection, mInfo, mToolDisplayCache,
                         mInfo.CurrentEmployeePermissionsAtDevice.ToArray(), allow: (td, accept) =>
                         {
                             if (!accept)
                             {
                                 mCurrentReturnSelection = null;
                             }
                             NextTask();
                         }).Launch();
                }
                else
                {
                    // Passes the selection on unchanged when no separate status confirmation is
                    // needed.
                    NextTask();
                }
            }, () => { mCurrentReturnSelection = null; NextTask(); });
        }

        /// <summary>
        /// Runs on the calling thread. It only acts for a tagged current tool in a multi-select
        /// batch with forced scan, no preselection and no opt-out, and makes the user scan one of
        /// the pending tagged tools before any door opens.
        /// </summary>
        private void HandleMultiSelectForceTagScan()
        {
            if (mCurrentReturnSelection?.ToolInfo?.Tag != null && mPreselectedReturn == null && mForceReturnTagScan && mAllowMultiSelectReturn && !mTagScanUserOptOut)
            { 
                // Uses IsNullOrEmpty for the queued tools, so queued tools with an empty tag are
                // not listed; the current tool is added after the filter.
                var pendingForceTagScans = mReturnSelectionQueue.ToList().Where(t => !string.IsNullOrEmpty(t.ToolInfo.Tag)).ToList();
                pendingForceTagScans.Add(mCurrentReturnSelection);

                Log.Write($"{pendingForceTagScans.Count} tools require tag scan to return");
                List<FxDoorOperationCancelReasons> expectedErrors = new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.DoorSkip, FxDoorOperationCancelReasons.ToolTagWrong };
                // Only skipping the door and reporting a wrong tag are offered as problem choices
                // on this screen.
                mDiagnosticsHandler = new FxUserErrorReportingVM(mInfo, expectedErrors);

                var selectVM = new ToolSingleSelectVM(GUIStrings.ToolsRequireTagScanForReturn + "\n" + ToolControlSystem.LocalizedText.GUIStrings.ScanTagToContinueReturn, mInfo, pendingForceTagScans, t =>
                {
                    Log.Write((t == null ? "Cancel" : "Confirmed") + " tool tag for return");
                    // A null result means the user cancelled, so no door opens for this pass.
                    if (t != null)
                    {
                        var flag = t.GetToolStatusDisplay(ToolStatuses.NEEDS_INSPECTION);
                        flag?.Clear();

                        // The scanned tool becomes the one returned now, and the tool it replaces
                        // goes to the back of the queue. Example: current A with queue [C, B];
                        // scanning C gives [C, B, A], then without C [B, A], and C is current.
                        if (t != mCurrentReturnSelection)
                        {
                            var queueCopy = mReturnSelectionQueue.ToList();
                            queueCopy.Add(mCurrentReturnSelection);
                            queueCopy.Remove(t);
                            mReturnSelectionQueue = new Queue<ToolDisplay>(queueCopy);
                            mCurrentReturnSelection = t;
                        }
                    }
                    else
                    {
                        mCurrentReturnSelection = null;
                    }
                    NextTask();
                }, true, new List<SortDescription> { new SortDescription(nameof(ToolDisplay.CompartmentInfo) + "." + nameof(ToolDisplay.CompartmentInfo.CompartmentNumber), ListSortDirection.Ascending) }
                , mDiagnosticsHandler.ShowUserErrorReportingOptions, scanToQueue: true, potentiallyMultiselect: false, clearosInfo: 0);

                // Handles a problem reported from the scan screen, then closes that screen and
                // moves on.
                mDiagnosticsHandler.ErrorCallback = (FxDoorOperationCancelReasons selection) =>
                {
                    Log.Write($"User selected {selection}");

                    switch (selection)
                    {
                        case FxDoorOperationCancelReasons.DoorSkip:
                            {
                                // Skip drops this pass only; because the selection is now null,
                                // CheckForAdditionalTools ends at the summary even if tools remain
                                // queued.
                                mCurrentReturnSelection = null;
                                break;
                            }
                        case FxDoorOperationCancelReasons.ToolTagWrong:
                            {
                                // Wrong tag: the current tool and every queued tool are flagged
                                // for inspection, and the opt-out lets the return go on without
                                // further scan prompts for this batch.
                                mTagScanUserOptOut = true;
                                mCurrentReturnSelection.ActivateStatus(ToolStatuses.NEEDS_INSPECTION, mInfo.CurrentEmployee, null, StatusLogReasons.AutoStatus);
                                foreach (var st in mReturnSelectionQueue.ToList())
                                {
                                    st.ActivateStatus(ToolStatuses.NEEDS_INSPECTION, mInfo.CurrentEmployee, null, StatusLogReasons.AutoStatus);
                                }
                                break;
                            }
                    }
                    // Closes the selection screen from here, since the user finished through the
                    // problem menu and not by scanning.
                    selectVM.HardCancel();
                    NextTask();
                    return;
                };
                selectVM.Launch();
                return;
            }

            NextTask();
        }

        private void HandleToolReturn()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolReturnStateManager_HandleToolReturn, mInfo, () =>
            {
                if (mCurrentReturnSelection != null)
                {
                    Log.Write($"Returning tool id {mCurrentReturnSelection.Id} to door {mCurrentReturnSelection.CompartmentInfo?.CompartmentNumber}: {mCurrentReturnSelection.DisplayName}");
                    // Marks the tool returned in the delayed list and updates its child tools to
                    // match, before the commit process saves the list.
                    mCurrentReturnSelection.Return();
                    mToolList.HandleChildrenWhenParentChanges(mCurrentReturnSelection);

                    // The function chosen here is handed to the commit process as its door step;
                    // both versions block until the door monitor reports a result.
                    Func<ConditionInfo> returnFunc = mForceStatusConfirmPriorToDoorOpen ? (Func<ConditionInfo>)ReturnToolToBin : ReturnToolToBinWithStatusScreen;

                    // Commits the whole tool list with an empty second list;
                    // OnTransactionProcessCompleted continues the chain.
                    new ToolCribTransactionCommitProcess(mToolList.Tools.ToList(), new List<IToolDisplay>(0), mInfo, mInfo.DeviceLocation.Id, mInfo.SessionEmployee, mInfo.DeviceConfig, returnFunc)
                        .Start(OnTransactionProcessCompleted);     
                }
                else
                {
                    NextTask();
                }
                
            }, () =>
            {
                // On an error the selection is dropped so CheckForAdditionalTools does not return
                // it again.
                mCurrentReturnSelection = null;
                NextTask();
            });
        }

        /// <summary>
        /// Records a successful pass and, on any non-NONE condition, redirects the session to
        /// summary and cleanup. Null results also count as failure: the null-propagated condition
        /// is null, which is not equal to NONE.
        /// </summary>
        private void OnTransactionProcessCompleted(CommitProcessResults results)
        {
            Log.Write($"Transaction complete, result = {results?.Result}");
            if (results?.UpdateList != null)
            {
                // Only passes that produced an update list add to the summary and to the receipt's
                // returned tools.
                mUpdateList.AddRange(results.UpdateList);
                mReturnedTools.Add(mCurrentReturnSelection);
            }

            // Refreshes the changed tools so the next candidate list and the summary counts
            // reflect this return.
            mToolList.ReloadAllChangedTools();

            if (results?.Result?.Condition != ConditionCodes.NONE)
            {
                Log.Write("User cancelled transaction, altering task list to clean up and show summary");
                // After a failed or cancelled commit, ShowSummary and CleanUp run, and then the
                // final NextTask passes the failing result on.
                AlterTaskList(new List<Action> { ShowSummary, CleanUp, () => NextTask(results?.Result) });
            }

            NextTask();
        }

        /// <summary>
        /// Opens the door while the status-change screen is up, then blocks until the monitor
        /// callback sets the event. The result starts as ISSUE_ERROR and is overwritten by
        /// whichever path ends the wait.
        /// </summary>
        private ConditionInfo ReturnToolToBinWithStatusScreen()
        {
            int compartmentAddress = mCurrentReturnSelection.CompartmentInfo.CompartmentNumber;
            var result = ConditionCodes.ISSUE_ERROR;
            // The problems the user may report during this door operation; the diagnostics handler
            // is built with them.
            List<FxDoorOperationCancelReasons> expectedErrors = new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.DoorSkip, FxDoorOperationCancelReasons.UnableToReadTag, FxDoorOperationCancelReasons.ToolToNonpreferredBox  };
            mDiagnosticsHandler = new FxUserErrorReportingVM(mInfo, expectedErrors);

            var statusConfirmVM = new ToolConfirmAndStatusChangeVM(mCurrentReturnSelection, mInfo, mToolDisplayCache, 
                mInfo.CurrentEmployeePermissionsAtDevice.ToArray(), allow: null, clearosInfo: 0, title: string.Format(GUIStrings.ReturnPendingForDoorX, compartmentAddress),
                    message: GUIStrings.SetStatusIfNeeded + "\n" + GUIStrings.ReturnToolAndCloseDoor, 
                    showDiagnosticsButton: false, diagnosticsCallback: mDiagnosticsHandler.ShowUserErrorReportingOptions,
                    diagnosticsHandleOut: () => mDiagnosticsHandler.UserError = FxDoorOperationCancelReasons.DoorSkip);

            statusConfirmVM.Launch();

            result = ConditionCodes.ISSUE_ERROR;
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                // The LEDs show the door first, and the open-and-monitor call runs in the LED
                // callback. The monitor callback returns true to keep watching and false to stop.
                DoorOperations.LedIndicateOpenDoor(mInfo, compartmentAddress, () => DoorOperations.OpenDoorAndMonitor(mInfo, compartmentAddress, mDiagnosticsHandler,
                    (update, a) =>
                    {
                        try
                        {
                            switch (update.UserReportedError)
                            {
                                case FxDoorOperationCancelReasons.Nothing:
                                    // With no reported problem, the loop continues until the
                                    // hardware reports success, which ends with NONE.
                                    if (update.TaskSuccessful)
                                    {
                                        FinishScreenAndCancelAllCountDowns(ConditionCodes.NONE);
                                        return false;//Cancel update loop
                                    }
                                    return true; //Continue update loop

                                case FxDoorOperationCancelReasons.DoorSkip:
                                    {
                                        // On a skip the user must close the door first. Only then
                                        // is the skip turned into a condition code and the wait
                                        // released, which keeps the door closed before the commit
                                        // goes on.
                                        MakeUserCloseDoorThenProceed(compartmentAddress, GUIStrings.RemoveTool + ". 🠊 " + GUIStrings.CloseDoor + ".",
                                             ConditionCodes.TAG_WRONG, ConditionLocations.ToolReturnStateManager_ReturnToolToBin,
                                             mCurrentReturnSelection, (ConditionInfo condition) => 
                                             {
                                                 result = FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(update.UserReportedError);
                                                 resetEvent.Set();
                                             });

                                        //WARNING: Duplicated cancel statement from right away path for this condition here: Not sure why we do this, but the UI doesn't fold if the requirements based set status check has been done but we opt out and skip out of the tool match
                                        statusConfirmVM.HardCancel();
                                        return false;
                                    }
                                default:
                                    {
                                        // Any other reported problem ends the wait at once with
                                        // that problem's condition code.
                                        FinishScreenAndCancelAllCountDowns(FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(update.UserReportedError));
                                        return false; //The other items have a grace period and will continue being monitored since this was the result at the time they gave up, however the transaction result is nonetheless this error.
                                    }
                            }

                        }
                        catch (Exception e)
                        {
                            Log.Write(e);
                            // An exception inside the callback must still release the wait, or the
                            // commit would block forever.
                            FinishScreenAndCancelAllCountDowns(ConditionCodes.ISSUE_ERROR);
                            return false;
                        }
                        //Helper functions
                        void FinishScreenAndCancelAllCountDowns(ConditionCodes finalResult)
                        {
                            // The result is set before the event so the waiting thread reads the
                            // final value.
                            result = finalResult;
                            resetEvent.Set();
                            statusConfirmVM?.HardCancel();
                        }
                    }));

                // Blocks the thread that called this step; it needs a monitor callback path that
                // calls Set.
                resetEvent.WaitOne();
            }
            Log.Write($"ReturnToolToBinWithStatusScreen result = {result}");

            return new ConditionInfo(result, ConditionLocations.ToolReturnStateManager_ReturnToolToBinWithStatusScreen, null);
        }

        /// <summary>
        /// Door step without the status screen: LEDs, then open and monitor with a fixed message,
        /// blocking until the callback reports a condition code.
        /// </summary>
        private ConditionInfo ReturnToolToBin()
        {
            int compartmentAddress;
            ConditionCodes result = ConditionCodes.ISSUE_ERROR;
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                compartmentAddress = mCurrentReturnSelection.CompartmentInfo.CompartmentNumber;
                DoorOperations.LedIndicateOpenDoor(mInfo, compartmentAddress, () =>
                    DoorOperations.OpenDoorAndMonitor(mInfo, compartmentAddress, GUIStrings.ReturnToolCloseDoor,
                            new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.DoorSkip, FxDoorOperationCancelReasons.UnableToReadTag, FxDoorOperationCancelReasons.ToolToNonpreferredBox }, r =>
                            { 
                                //Note: Ignoring the actual tag scanned here, we only log errors and the tag is passed into condition code creation location here
                                if (r == ConditionCodes.TAG_WRONG)
                                {
                                    // For a wrong tag the user must remove the tool and close the
                                    // door before the wait ends with TAG_WRONG.
                                    MakeUserCloseDoorThenProceed(compartmentAddress, GUIStrings.RemoveTool + ". 🠊 " + GUIStrings.CloseDoor + ".",
                                        ConditionCodes.TAG_WRONG, ConditionLocations.ToolReturnStateManager_ReturnToolToBin, mCurrentReturnSelection,
                                        condition =>
                                        {
                                            result = r;
                                            resetEvent.Set();
                                        });
                                }
                                else
                                { 
                                    // Every other code, including NONE for success, ends the wait
                                    // immediately.
                                    result = r;
                                    resetEvent.Set();
                                }
                            }, null, mCurrentReturnSelection)
            );
                resetEvent.WaitOne();
            }
            Log.Write($"ReturnToolToBin result = {result}");

            return new ConditionInfo(result, ConditionLocations.ToolReturnStateManager_ReturnToolToBin, null);
        }

        /// <summary>
        /// Decides whether to run another pass or finish. The finally block calls NextTask on every
        /// path, including after an exception.
        /// </summary>
        private void CheckForAdditionalTools()
        {
            try
            {
                if (mCurrentReturnSelection != null)
                {
                    // More batch picks remain, so the whole pass runs again and
                    // SelectToolsForReturn takes the next one.
                    if (mReturnSelectionQueue?.Count > 0) //Early exit if we know terminal method is returning for us here.
                    {
                        AlterTaskList(MakeTaskList());
                        return;
                    }
                }

                // Finishes when the pass was cancelled or skipped, in multi-select or preselected
                // mode (their batch is done), or when no candidates remain. Only single-select
                // with tools left loops for another pick.
                if (mCurrentReturnSelection == null || mAllowMultiSelectReturn || mPreselectedReturn != null || GetListOfIssuedToolCandidatesForReturn().Count == 0)
                {
                    AlterTaskList(new List<Action> { ShowSummary, CleanUp });
                }
                else
                {
                    AlterTaskList(MakeTaskList());
                }
                return;
            }
            catch (Exception e)
            { 
                Log.Write(e);
                // On an error the session still ends with the summary and the disposal of the
                // list.
                AlterTaskList(new List<Action> { ShowSummary, CleanUp });
                return;
            }
            finally
            {
                NextTask();
            }

        }

        /// <summary>
        /// Last step: disposes the delayed list. NextTask runs even if disposal throws.
        /// </summary>
        private void CleanUp()
        {
            try
            {
                mToolList.Dispose(); 
                return;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return;
            }
            finally
            {
                NextTask();
            }
        }

        /// <summary>
        /// Summary-screen scan handler, run under mScanLock. A scanned tool must be issued, sit in
        /// a compartment and belong to this device location. It is accepted if it is the current
        /// employee's tool, or if the employee may return for other users. Returns true only when
        /// the scan starts a new return.
        /// </summary>
        private bool HandleSummaryScan(UserScanData scanData)
        {
            lock (mScanLock)
            {
                if (scanData is BarCodeScanData<ToolDisplay> tag)
                {
                    var tool = tag.Item;
                    if (tool != null)
                    {
                        if (tool.ToolInfo.DeviceLocationID == mInfo.DeviceLocation.Id && tool.CompartmentInfo != null && tool.IsIssued)
                        {
                            bool confirmReturn = false;
                            if (tool.IsIssuedForEmployee(mInfo.CurrentEmployee.Id))
                            {
                                confirmReturn = true;
                            }
                            else if (mInfo.CurrentEmployeePermissionsAtDevice[FuncCodes.OverrideReturnForOtherUsers])
                            {
                                confirmReturn = true;
                                // Returning for another user is allowed but announced with that
                                // user's name.
                                mInfo.EventManager.GetEvent<SoundRequestEvent>()
                                    .Publish(new SoundInfo(SoundFiles.OK, string.Format(GUIStrings.ReturningForUserX, tool.IssuedTool.Employee.DisplayName)));
                            }
                            else
                            {
                                // Without permission, a message names the owner and the scan is
                                // refused.
                                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.OK, string.Format(GUIStrings.NoPermissionToReturnForUserX, tool.IssuedTool.Employee.DisplayName)));
                            }
                            
                            if (confirmReturn)
                            {
                                // Restarts the pass list, then sets the preselection that
                                // SelectToolsForReturn will use directly.
                                AlterTaskList(MakeTaskList());
                                mPreselectedReturn = tool;
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Shows the session summary and then calls NextTask in all cases. If a summary scan was
        /// accepted, that NextTask runs the task list it swapped in.
        /// </summary>
        private void ShowSummary()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolReturnStateManager_ShowSummary, mInfo, () =>
            {
                try
                {
                    
                    Action printReceiptCallback = null;
                    if (ReceiptMaker.IsPrintSupported(mInfo.Printers, out string printerName))
                    {
                        // Receipt printing is offered only when a supported printer is found.
                        printReceiptCallback = () => PrintToolReturnReceipt(printerName);
                    }

                    Func<UserScanData, bool> scanCallback = null;
                    if (mAllowSummaryScan)
                    {
                        scanCallback = HandleSummaryScan;
                    }

                    // Counts tools still issued to the current employee, leaving out tools managed
                    // out of the box. Example: 3 issued with 1 managed out of the box shows "2"
                    // with the warning brush; 0 shows the okay text and brush.
                    var numRemainingItemForUser = mToolList.Tools.Count(t => t.IsIssuedForEmployee(mInfo.CurrentEmployee.Id) && !t.IsManagedOutOfBox);
                    var userStatusText = "✓ " + GUIStrings.NoToolsIssuedToYou;
                    var userStatusBackground = (System.Windows.Media.Brush)Application.Current.FindResource("StdOkayBrush");
                    if (numRemainingItemForUser > 0)
                    {
                        userStatusText = $"{"🔧"} {numRemainingItemForUser} {GUIStrings.TotalIssuedToYou}";
                        if (mAllowSummaryScan)
                        {
                            // The scan hint is added only when summary scans are enabled.
                            userStatusText += "\n" + GUIStrings.ScanTagToContinueReturn;
                        }
                        userStatusBackground = (System.Windows.Media.Brush)Application.Current.FindResource("StdWarningBrush");
                    }

                    LaunchSummaryScreenAndWait(x => SessionSummaryFactory.CreateToolIssueSessionSummaryVM(mUpdateList, mInfo, new List<IToolDisplay>(), 5, x.Item2, printReceiptCallback, x.Item1, false, false, true, scanCallback, userStatusText, userStatusBackground));
                }
                finally
                {
                    NextTask();
                }
            });
        }

        private void PrintToolReturnReceipt(string printerName)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolReturnStateManager_PrintToolReturnReceipt, mInfo, () =>
            {
                var manager = new ReceiptMakerGeneric();
                // The receipt lists only mReturnedTools, that is, tools whose commit produced
                // updates.
                manager.PrintPortalReceipt(mInfo, GUIStrings.ReceiptGenericHeader, printerName, mToolDisplayCache.PrimaryHeaderGetter(), null, mReturnedTools);
            });
        }

        /// <summary>
        /// Candidates must have a compartment, since a door is opened for each. Example: with a
        /// target employee, only tools issued to that employee's Id; without one, any issued tool.
        /// </summary>
        private List<ToolDisplay> GetListOfIssuedToolCandidatesForReturn()
        {
            return mTargetEmployee != null
                ? mToolList.Tools.Where(t => t.CompartmentInfo != null && t.IsIssuedForEmployee(mTargetEmployee.Id)).ToList()
                : mToolList.Tools.Where(t => t.CompartmentInfo != null && t.IsIssued).ToList();
        }
    }
}
