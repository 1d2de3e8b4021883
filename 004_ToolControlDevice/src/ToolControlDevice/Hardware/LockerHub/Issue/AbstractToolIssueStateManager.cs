/*
 * Drives an issue session as an ordered chain of tasks, each ending by calling NextTask: select
 * tools, pick a work location, take the next batch, open doors, issue and commit, show the
 * summary, clean up and report. After each commit, tools still waiting cause the full task list to
 * be set again, so batches are worked one round at a time until none remain. State shared across
 * rounds lives in fields: the remaining selection, the current batch, its door addresses and the
 * doors seen open. Scan events arrive on a background thread, so scan handling and the opened-door
 * list each sit behind their own lock. Subclasses supply the door hardware through
 * HardwareSpecificAccessProcess and the list of user errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.ToolCrib;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    //  The issue work flow of a device with compartments: the user selects tools (and a work location), the compartments
    //  open (the hardware's own HardwareSpecificAccessProcess), each opened compartment's tool is issued and committed,
    //  then the session summary. With ToolConfirms' issue flag a tool with a tag is issued on its own and only after its tag is scanned
    public abstract class AbstractToolIssueStateManager : AbstractToolReturnWorkFlow
    {
        /// <summary>
        /// Supplies the receipt header when a receipt is printed.
        /// </summary>
        protected readonly ToolDisplayCache mToolDisplayCache;
        /// <summary>
        /// Guards mDoorsReportedOpenAtLeastOnce, which is replaced each round and filtered in
        /// RemoveIssuedToolsFromUnopenedDoors.
        /// </summary>
        protected readonly object mDoorsReportedOpenLock = new object();
        /// <summary>
        /// The batch of the current round: one tool, or every flex hub tool left; null when nothing
        /// is left to open.
        /// </summary>
        protected List<ToolDisplay> mCurrentlyProcessingTools;
        /// <summary>
        /// Compartment numbers of the current batch, used as door addresses; NextTask also uses
        /// them to switch those LEDs off.
        /// </summary>
        protected List<int> mDoorAddressesToOpen;
        protected List<int> mDoorsReportedOpenAtLeastOnce = new List<int>();
        protected bool mDoorOpenFailureReported;
        /// <summary>
        /// Starts as Success; ShowSummary offers the declare-empty action only on Success, and
        /// ReportPendingHardwareError hands it on as the final condition.
        /// </summary>
        protected ConditionCodes mDoorCondition = ConditionCodes.Success;
        /// <summary>
        /// Volatile because the scan handler runs on a background thread; true while a tagged
        /// tool's scan is still owed, false once the expected tag is read.
        /// </summary>
        protected volatile bool mWaitingForTagScan;
        protected bool mTagScanWarningPlayed;

        private readonly DelayedCommitToolDisplayListVM mToolList;
        private readonly bool mForceIssueTagScan;
        /// <summary>
        /// With the summary scan option, scanning an inventory compartment on the summary screen
        /// starts another issue for the tool assigned to it.
        /// </summary>
        private readonly bool mAllowSummaryScan;
        /// <summary>
        /// Collected from each commit's results across rounds; feeds the summary and decides
        /// whether a receipt can be offered.
        /// </summary>
        private readonly List<WcfToolChangeUpdate> mUpdateList = new List<WcfToolChangeUpdate>();
        /// <summary>
        /// Tools of every round whose commit returned updates; these are the tools printed on the
        /// receipt.
        /// </summary>
        private readonly List<ToolDisplay> mIssuedCompleteTools = new List<ToolDisplay>();
        /// <summary>
        /// Serializes the tag scan handler and the summary scan handler.
        /// </summary>
        private readonly object mScanLock = new object();
        /// <summary>
        /// Tools handed in at start, or the one tool from a summary scan; these skip the selection
        /// screen.
        /// </summary>
        private List<ToolDisplay> mPreselectedIssueTools;
        /// <summary>
        /// Tools still waiting for a round, in processing order; null or empty when nothing was
        /// selected or every batch has been taken.
        /// </summary>
        private List<ToolDisplay> mSelectedToolsForIssue;
        /// <summary>
        /// Set once the user has chosen a location, so later rounds and summary-scan restarts don't
        /// ask again.
        /// </summary>
        private bool mWorkLocationSelected;
        /// <summary>
        /// Id of the tool whose tag must be scanned, or -1 when there is none;
        /// UnsubscribeFromProcessedScanEvent only unsubscribes while this is above 0.
        /// </summary>
        private int mExpectedTagId = -1;
        /// <summary>
        /// Error overlay from the last wrong scan; it is closed on the next scan or at clean up.
        /// </summary>
        private ToolDisplayWithOptionsVM mIncorrectTagOverlay;

        /// <summary>
        /// Both option flags are read once here, so they hold for the whole session.
        /// </summary>
        protected AbstractToolIssueStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, List<ToolDisplay> preSelectedTools)
            : base(info)
        {
            mPreselectedIssueTools = preSelectedTools;
            mToolDisplayCache = toolDisplayCache;
            mToolList = new DelayedCommitToolDisplayListVM(mInfo, mInfo.SessionEmployee, mInfo.DeviceLocation.Id);
            mForceIssueTagScan = mInfo.DeviceConfig.ToolConfirms.HasFlag(ToolConfirmOptions.IssueScan);
            mAllowSummaryScan = mInfo.DeviceConfig.ToolScanActions.HasFlag(ToolScanActionOptions.SummaryScan);
        }

        /// <summary>
        /// Order matters: the work location is asked after tools are chosen, doors open only once a
        /// batch is fixed, and CleanUp follows ShowSummary so a summary scan still finds mToolList
        /// before it is disposed.
        /// </summary>
        protected override List<Action> MakeTaskList()
        {
            return new List<Action>
            {
                SelectToolsForIssue, SelectWorkLocation, DetermineToolsToProcessNext, RemoveToolsFromBin,
                HandleToolIssue, ShowSummary, CleanUp, ReportPendingHardwareError
            };
        }

        //  Opens the doors of mDoorAddressesToOpen and watches them; ends with NextTask once they are closed again
        protected abstract void HardwareSpecificAccessProcess(string waitMessage, List<FxDoorOperationCancelReasons> selectableErrors);

        //  The problems the user may report while the compartment is open
        protected abstract List<FxDoorOperationCancelReasons> GetRemoveToolsFromBinWithStatusScreenSupportedUserErrors(int compartmentAddress);

        /// <summary>
        /// Hook run on each commit result before the results are collected; it does nothing here.
        /// </summary>
        protected virtual void CommitProcessResultsSpecificProcessing(CommitProcessResults results)
        {
        }

        //  closeDoors: the doors of this round are closed again, their LEDs go off before the work flow goes on
        protected void NextTask(ConditionInfo condition = null, bool runInBackground = false, bool closeDoors = false)
        {
            // Without doors in this round the LED step is skipped; otherwise base.NextTask runs
            // only from the LED callback, so the next task starts only after the LED call reports
            // back.
            if (closeDoors && mDoorAddressesToOpen?.Count > 0)
            {
                DoorOperations.SetLeds(mInfo, mDoorAddressesToOpen, LedStatesDralaNix.Off, LedStatesDralaNix.Off, () => base.NextTask(condition, runInBackground));
                return;
            }
            base.NextTask(condition, runInBackground);
        }

        /// <summary>
        /// Error path for the background tasks. Clearing the selection and the batch stops any
        /// further rounds before cleaning up, and NextTask sits in finally so the flow goes on with
        /// GeneralExceptionFromApp even if cleaning up throws.
        /// </summary>
        private void TaskLaunchExceptionHandler()
        {
            try
            {
                mSelectedToolsForIssue = null;
                mCurrentlyProcessingTools = null;
                CleanupTasks();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            finally
            {
                NextTask(new ConditionInfo(ConditionCodes.GeneralExceptionFromApp, ConditionLocations.ToolIssueStateManager_TaskLaunchExceptionHandler));
            }
        }

        private void SelectToolsForIssue()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolIssueStateManager_SelectToolsForIssue, mInfo, () =>
            {
                // On a later round tools are still waiting, so the selection screen is skipped.
                if (mSelectedToolsForIssue?.Count > 0)
                {
                    NextTask();
                    return;
                }

                List<ToolDisplay> possibleToolSelectionList = GetListOfCandidatesForIssue();
                List<ToolDisplay> preselectedList = null;
                if (mPreselectedIssueTools?.Count > 0)
                {
                    preselectedList = new List<ToolDisplay>();
                    // Preselected tools are matched by Id against the candidates, so tools already
                    // issued or without a compartment drop out; matched tools are taken off the
                    // list of choices.
                    foreach (ToolDisplay preselect in mPreselectedIssueTools)
                    {
                        ToolDisplay tool = possibleToolSelectionList.FirstOrDefault(c => c.Id == preselect.Id);
                        if (tool != null)
                        {
                            preselectedList.Add(tool);
                            possibleToolSelectionList.Remove(tool);
                        }
                    }

                    // Preselection goes straight to the lock out check. Allowed tools become the
                    // selection; a refusal clears the preselection and moves on with nothing
                    // selected, so no doors open.
                    IssueCheckStatusLockoutVM.HandleCheckForIssuedLockOutStatus(preselectedList, mToolList.Tools.ToList(), mInfo,
                        () =>
                        {
                            AssignSelectedIssuedTools(preselectedList);
                            NextTask();
                        },
                        x =>
                        {
                            mPreselectedIssueTools.Clear();
                            NextTask();
                        });
                    return;
                }

                Log.Write($"Showing user {possibleToolSelectionList.Count} options for issue");
                new IssueToolSelectVM(mInfo, possibleToolSelectionList, preselectedList, mToolList.Tools.ToList(), true,
                    t =>
                    {
                        // t may be null when nothing is chosen; AssignSelectedIssuedTools then
                        // leaves the selection null.
                        Log.Write($"User selected {t?.Count.ToString() ?? "0"} tools for issue");
                        AssignSelectedIssuedTools(t);
                        NextTask();
                    }, 15).Launch();
            }, TaskLaunchExceptionHandler);
        }

        /// <summary>
        /// Sets the processing order. Example with the tag scan flag: tools in compartments 5
        /// (tag), 2 (no tag) and 3 (tag) run 3, 5, 2, since true sorts first in descending order.
        /// Without the flag they run 2, 3, 5.
        /// </summary>
        private void AssignSelectedIssuedTools(List<ToolDisplay> selectedTools)
        {
            if (selectedTools?.Count > 0)
            {
                mSelectedToolsForIssue = mForceIssueTagScan
                    ? selectedTools.OrderByDescending(t => t.ToolInfo.Tag != null).ThenBy(t => t.CompartmentInfo.CompartmentNumber).ToList()
                    : selectedTools.OrderBy(t => t.CompartmentInfo.CompartmentNumber).ToList();
            }
            else
            {
                mSelectedToolsForIssue = null;
            }
        }

        private void SelectWorkLocation()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolIssueStateManager_SelectWorkLocation, mInfo, () =>
            {
                // Asked once per session, and only when something was selected; a selection that
                // returns no employee ends in GeneralExceptionFromApp.
                if (mSelectedToolsForIssue != null && !mWorkLocationSelected)
                {
                    new WorkLocationSelectManager(mInfo, mInfo.DeviceLocation.Id, mInfo.CurrentEmployee, mInfo.EventInfo.DeviceParentLocationId,
                        (employee, workLocationParentId, workLocation, locationGeneric, workOrder) =>
                        {
                            if (employee != null)
                            {
                                mWorkLocationSelected = true;
                                mInfo.EventInfo.UpdateWorkLocationData(workLocationParentId, workLocation, locationGeneric, workOrder);
                                NextTask();
                            }
                            else
                            {
                                NextTask(new ConditionInfo(ConditionCodes.GeneralExceptionFromApp, ConditionLocations.ToolIssueStateManager_SelectWorkLocation));
                            }
                        }, true);
                }
                else
                {
                    NextTask();
                }
            }, null);
        }

        private void DetermineToolsToProcessNext()
        {
            if (mSelectedToolsForIssue?.Count > 0)
            {
                // The head tool runs alone when it needs a tag scan or is not in the flex hub.
                // Otherwise every flex hub tool left forms one batch so their doors open together;
                // with the tag flag, the tagged tools were sorted first and are already gone by
                // then.
                if ((mForceIssueTagScan && mSelectedToolsForIssue[0].ToolInfo.Tag != null) || !IsFlexHub(mSelectedToolsForIssue[0]))
                {
                    mCurrentlyProcessingTools = new List<ToolDisplay> { mSelectedToolsForIssue[0] };
                    mSelectedToolsForIssue.RemoveAt(0);
                }
                else
                {
                    mCurrentlyProcessingTools = mSelectedToolsForIssue.Where(IsFlexHub).ToList();
                    // Except keeps the order of the rest: [hub A, bin B, hub C] leaves [bin B]
                    // once A and C are taken.
                    mSelectedToolsForIssue = mSelectedToolsForIssue.Except(mCurrentlyProcessingTools).ToList();
                }
            }
            else
            {
                mCurrentlyProcessingTools = null;
            }
            NextTask();
        }

        //  the hub's doors open together; a tambour bin is fetched on its own (HardwareSpecificAccessProcess handles one)
        private static bool IsFlexHub(ToolDisplay tool)
        {
            return WcfCompartment.IsCompartmentNumberFlexHub(tool.CompartmentInfo.CompartmentNumber);
        }

        private void RemoveToolsFromBin()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolIssueStateManager_RemoveToolsFromBin, mInfo, () =>
            {
                // No batch means there is nothing to open; HandleToolIssue likewise passes
                // straight on.
                if (mCurrentlyProcessingTools == null || mCurrentlyProcessingTools.Count == 0)
                {
                    NextTask();
                    return;
                }

                // Reset for each round and again after each wrong scan.
                mTagScanWarningPlayed = false;
                List<FxDoorOperationCancelReasons> selectableErrors =
                    GetRemoveToolsFromBinWithStatusScreenSupportedUserErrors(mCurrentlyProcessingTools[0].CompartmentInfo.CompartmentNumber);
                string waitMessage;
                if (mForceIssueTagScan && mCurrentlyProcessingTools[0].ToolInfo.Tag != null)
                {
                    // Drops a subscription left from an earlier tagged round before subscribing,
                    // so the handler is not attached twice across consecutive tagged rounds.
                    UnsubscribeFromProcessedScanEvent();
                    mWaitingForTagScan = true;
                    // The tag is matched by tool Id, which works because a tagged round holds only
                    // this one tool.
                    mExpectedTagId = mCurrentlyProcessingTools[0].Id;
                    mInfo.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnProcessedScanEvent, ThreadOption.BackgroundThread, true);
                    waitMessage = $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.ScanTag}. 🠊 {GUIStrings.CloseDoor}.";
                    selectableErrors.Add(FxDoorOperationCancelReasons.TagNotScanned);
                    selectableErrors.Add(FxDoorOperationCancelReasons.MoreThanOneToolRemoved);
                }
                else
                {
                    mExpectedTagId = -1;
                    mWaitingForTagScan = false;
                    waitMessage = $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}.";
                }

                mDoorOpenFailureReported = false;
                mDoorAddressesToOpen = mCurrentlyProcessingTools.Select(t => t.CompartmentInfo.CompartmentNumber).ToList();
                lock (mDoorsReportedOpenLock)
                {
                    // A new list each round, so doors seen open in an earlier batch don't count
                    // for this one.
                    mDoorsReportedOpenAtLeastOnce = new List<int>();
                }
                Log.Write("About to open doors: " + string.Join(",", mDoorAddressesToOpen));
                HardwareSpecificAccessProcess(waitMessage, selectableErrors);
            }, TaskLaunchExceptionHandler);
        }

        private void HandleToolIssue()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolIssueStateManager_HandleToolIssue, mInfo, () =>
            {
                if (mCurrentlyProcessingTools?.Count > 0)
                {
                    // Each batch tool is issued in memory, and mToolList then handles its
                    // children, before one commit of the whole list.
                    foreach (ToolDisplay tool in mCurrentlyProcessingTools)
                    {
                        tool.IssueOne(mInfo.SessionEmployee, mInfo.EventInfo);
                        mToolList.HandleChildrenWhenParentChanges(tool);
                    }
                    Log.Write("Issuing tools (ID/DOOR): " + string.Join(",", mCurrentlyProcessingTools.Select(t => $"{t.Id}/{t.CompartmentInfo?.CompartmentNumber}")));
                    // The whole of mToolList goes to the commit, with an empty second list, not
                    // just the batch.
                    new ToolCribTransactionCommitProcess(mToolList.Tools.ToList(), new List<IToolDisplay>(0), mInfo, mInfo.DeviceLocation.Id,
                        mInfo.SessionEmployee, mInfo.DeviceConfig).Start(OnTransactionProcessCompleted);
                }
                else
                {
                    NextTask();
                }
            }, TaskLaunchExceptionHandler);
        }

        private void OnTransactionProcessCompleted(CommitProcessResults results)
        {
            CommitProcessResultsSpecificProcessing(results);
            // Without an update list, this round's tools are left out of both the receipt and the
            // summary updates.
            if (results?.UpdateList != null)
            {
                mUpdateList.AddRange(results.UpdateList);
                mIssuedCompleteTools.AddRange(mCurrentlyProcessingTools);
            }
            // Reloaded every round, so the next round and the summary see the committed state.
            mToolList.ReloadAllChangedTools();
            // With tools left, the full task list is set again. On that pass SelectToolsForIssue
            // and SelectWorkLocation pass straight on, since tools remain and the location is
            // chosen, and DetermineToolsToProcessNext takes the next batch.
            if (mSelectedToolsForIssue?.Count > 0)
            {
                AlterTaskList(MakeTaskList());
            }
            // The commit's own result, possibly null, is what the next task receives.
            NextTask(results?.Result);
        }

        protected void UnsubscribeFromProcessedScanEvent()
        {
            if (mExpectedTagId > 0)
            {
                mExpectedTagId = -1;
                mInfo.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedScanEvent);
            }
        }

        private void OnProcessedScanEvent(UserScanData processedData)
        {
            // Locked together with the summary scan handler; any overlay from a previous wrong
            // scan is closed first, whatever this scan turns out to be.
            lock (mScanLock)
            {
                mIncorrectTagOverlay?.HardCancel();
                mIncorrectTagOverlay = null;
                // Scans that arrive outside a tagged round are ignored.
                if (mExpectedTagId <= 0)
                {
                    return;
                }
                // Only a scan resolved to a tool counts; any other scan just sounds an error.
                ToolDisplay tool = (processedData as BarCodeScanData<ToolDisplay>)?.Item;
                if (tool == null)
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.UnrecognizedToolScanned));
                    return;
                }
                // The right tag ends the wait and clears the batch tool's ToolMissing status
                // display.
                if (tool.Id == mExpectedTagId)
                {
                    mWaitingForTagScan = false;
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.ExpectedToolScanned));
                    mCurrentlyProcessingTools?.FirstOrDefault(t => t.Id == mExpectedTagId)?.GetToolStatusDisplay(ToolStatuses.ToolMissing)?.Clear();
                    return;
                }
                // A wrong tool sets the wait again, so an earlier correct scan no longer counts.
                mWaitingForTagScan = true;
                mTagScanWarningPlayed = false;
                mIncorrectTagOverlay = new ToolDisplayWithOptionsVM(GUIStrings.IncorrectToolScanned, null, mInfo, tool,
                    new List<ScreenObjectSelectorDisplay> { new ScreenObjectSelectorDisplay(GUIStrings.OK, () => { }, mInfo) });
                mIncorrectTagOverlay.Launch();
                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.IncorrectToolScanned));
            }
        }

        //  tools behind doors that never opened are not issued
        protected void RemoveIssuedToolsFromUnopenedDoors()
        {
            Log.Write("Checking for requested issue tools from doors that were never opened");
            lock (mDoorsReportedOpenLock)
            {
                // Keeps only tools whose compartment is among the doors seen open: for batch doors
                // 4 and 7 with only 4 seen open, only the tool at 4 stays. A null batch stays
                // null.
                mCurrentlyProcessingTools = mCurrentlyProcessingTools?
                    .Where(t => mDoorsReportedOpenAtLeastOnce.Contains(t.CompartmentInfo.CompartmentNumber)).ToList();
            }
            Log.Write($"Issued tool count now {mCurrentlyProcessingTools?.Count ?? 0}");
        }

        private void ShowSummary()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolIssueStateManager_ShowSummary, mInfo, () =>
            {
                try
                {
                    Action printReceiptCallback = null;
                    // A receipt is offered only when some commit returned updates and a printer
                    // supports it.
                    if (mUpdateList.Count > 0 && ReceiptMaker.IsPrintSupported(mInfo.Printers, out string printerName))
                    {
                        printReceiptCallback = () => PrintToolIssueReceipt(printerName);
                    }
                    Func<UserScanData, bool> scanCallback = mAllowSummaryScan ? HandleSummaryScan : null;

                    // Counts every tool in mToolList issued to the current employee, not only this
                    // session's, leaving out tools managed out of the box.
                    int numberOfToolsIssued = mToolList.Tools.Count(t => t.IsIssuedForEmployee(mInfo.CurrentEmployee.Id) && !t.IsManagedOutOfBox);
                    string userStatusText;
                    Brush userStatusBackground;
                    // A count of zero gets the okay colour; any other count gets the warning
                    // colour.
                    if (numberOfToolsIssued == 0)
                    {
                        userStatusText = "✓ " + GUIStrings.NoToolsIssuedToYou;
                        userStatusBackground = (Brush)Application.Current.FindResource("StdOkayBrush");
                    }
                    else
                    {
                        userStatusText = $"🔧 {numberOfToolsIssued} {GUIStrings.TotalIssuedToYou}";
                        userStatusBackground = (Brush)Application.Current.FindResource("StdWarningBrush");
                    }

                    LaunchSummaryScreenAndWait(x =>
                    {
                        // Declaring empty is offered only while no door error is pending.
                        Func<bool> declareEmptyCallback = mDoorCondition == ConditionCodes.Success ? x.declareEmptyCallback : null;
                        return SessionSummaryFactory.CreateToolIssueSessionSummaryVM(mUpdateList, mInfo, new List<IToolDisplay>(), 5,
                            x.endingCallback, printReceiptCallback, declareEmptyCallback,
                            scanCallback: scanCallback, customText: userStatusText, customTextBackground: userStatusBackground);
                    });
                }
                finally
                {
                    // NextTask is in finally, so clean up still runs if building the summary
                    // throws.
                    NextTask();
                }
            }, null);
        }

        private void CleanUp()
        {
            try
            {
                CleanupTasks();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            finally
            {
                // The flow goes on to ReportPendingHardwareError even if cleaning up throws.
                NextTask();
            }
        }

        /// <summary>
        /// Closes any wrong-scan overlay, disposes mToolList, clears the work location data set at
        /// selection, and drops the scan subscription if one is recorded.
        /// </summary>
        private void CleanupTasks()
        {
            mIncorrectTagOverlay?.HardCancel();
            mIncorrectTagOverlay = null;
            mToolList.Dispose();
            mInfo.EventInfo.UpdateWorkLocationData(null, null, null, null);
            UnsubscribeFromProcessedScanEvent();
        }

        /// <summary>
        /// Last step: the door condition, which stays Success when no error was recorded, is handed
        /// on as the flow's result.
        /// </summary>
        private void ReportPendingHardwareError()
        {
            NextTask(new ConditionInfo(mDoorCondition, ConditionLocations.ToolIssueStateManager_ReportPendingHardwareError));
        }

        private void PrintToolIssueReceipt(string printerName)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolIssueStateManager_PrintToolIssueReceipt, mInfo, () =>
            {
                new ReceiptMakerGeneric().PrintPortalReceipt(mInfo, GUIStrings.ReceiptGenericHeader, printerName, mToolDisplayCache.PrimaryHeaderGetter(),
                    mIssuedCompleteTools, null);
            });
        }

        private List<ToolDisplay> GetListOfCandidatesForIssue()
        {
            // Candidates are tools that have a compartment and are not issued.
            return mToolList.Tools.Where(t => t.CompartmentInfo != null && !t.IsIssued).ToList();
        }

        /// <summary>
        /// Returns true only when the scan starts a new issue: it must be an inventory compartment
        /// whose assigned tool is still a candidate. That tool becomes the only preselection and
        /// the task list starts over, keeping the work location already chosen.
        /// </summary>
        private bool HandleSummaryScan(UserScanData scanData)
        {
            lock (mScanLock)
            {
                WcfCompartment compartment = (scanData as BarCodeScanData<WcfCompartment>)?.Item;
                if (compartment == null)
                {
                    return false;
                }
                if (compartment.Type != CompartmentTypes.Inventory)
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.LockerHubAuditDropOffCompartmentMessage));
                    return false;
                }
                if (compartment.ToolID == null)
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.ToolNotAssignedToCompartment));
                    return false;
                }
                ToolDisplay preselect = GetListOfCandidatesForIssue().FirstOrDefault(c => c.Id == compartment.ToolID.Value);
                if (preselect == null)
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.ToolsIssuedPreviously));
                    return false;
                }
                mPreselectedIssueTools = new List<ToolDisplay> { preselect };
                AlterTaskList(MakeTaskList());
                return true;
            }
        }
    }
}
