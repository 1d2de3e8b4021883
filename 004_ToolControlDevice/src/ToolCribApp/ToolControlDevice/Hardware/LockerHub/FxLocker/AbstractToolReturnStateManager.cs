/*
 * Runs a locker tool-return session as a chain of steps. The user picks issued tools, may confirm
 * each one by tag scan, and each tool is marked returned and committed through a transaction
 * process, with the door handling left to subclasses. The loop repeats while picks or candidates
 * remain, then a summary and clean-up run. The steps share the current selection, a queue of
 * remaining multi-select picks, the accumulated update list and the list of returned tools for the
 * receipt. Each step moves on by calling NextTask, directly or from a UI or transaction callback,
 * and AlterTaskList sets which steps come next on restart, cancel or finish.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.ToolCrib;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Return { 

public abstract class AbstractToolReturnStateManager : AbstractToolReturnWorkFlow
{
    /// <summary>
    /// restrict return to tools issued to a specific user; can be null for all cases
    /// </summary>
    private readonly ToolControlSystem.Wcf.WcfEmployee mTargetEmployee;

    /// <summary>
    /// Set from the device's tool-confirm options in the constructor; when true, tagged tools are
    /// sorted to the front of the multi-select queue and must be confirmed by scan before return.
    /// </summary>
    private readonly bool mForceReturnTagScan = true;

    /// <summary>
    /// list of data updates to send at the end of the workflow
    /// </summary>
    private readonly List<WcfToolChangeUpdate> mUpdateList;

    /// <summary>
    /// force user to confirm/change the status of the tool before opening the return door
    /// </summary>
    private readonly bool mForceStatusConfirmPriorToDoorOpen;

    /// <summary>
    /// handles the tool grid screen
    /// </summary>
    private DelayedCommitToolDisplayListVM mToolList;

    /// <summary>
    /// the currently selected tool to return
    /// </summary>
    protected ToolDisplay mCurrentReturnSelection;
    /// <summary>
    /// A tool to return without showing a selection list; it is set by the constructor or by a
    /// summary-screen scan, and while set it also suppresses the forced tag-scan prompt and the
    /// single-select restart.
    /// </summary>
    private ToolDisplay mPreselectedReturn;
    /// <summary>
    /// Remaining multi-select picks; SelectToolsForReturn dequeues from it on each restart, so one
    /// tool is processed per pass through the task list.
    /// </summary>
    private Queue<ToolDisplay> mReturnSelectionQueue;
    /// <summary>
    /// Only tools whose commit produced an update list are added, and this list is what the receipt
    /// prints.
    /// </summary>
    private readonly List<ToolDisplay> mReturnedTools = new List<ToolDisplay>();

    /// <summary>
    /// handles errors
    /// </summary>
    protected FxUserErrorReportingVM mDiagnosticsHandler;

    /// <summary>
    /// Serializes summary-screen scan callbacks so two scans cannot both restart the task list and
    /// overwrite mPreselectedReturn at once.
    /// </summary>
    private readonly object mScanLock = new object();

    private readonly ToolDisplayCache mToolDisplayCache;
    private readonly bool mAllowSummaryScan;
    private readonly bool mAllowMultiSelectReturn;
    /// <summary>
    /// Set when the user opts out of the tag-scan confirmation; it skips that prompt for the rest
    /// of the queued tools and is reset when selection starts fresh.
    /// </summary>
    private bool mTagScanUserOptOut = false;

    /// <summary>
    /// Reads the multi-select, forced tag-scan and summary-scan switches from the device
    /// configuration and builds the delayed-commit tool list that every step reads from.
    /// </summary>
    protected AbstractToolReturnStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, WcfEmployee targetEmployee, ToolDisplay preSelectedReturnTool = null)
        : base(info)
    {
        mToolDisplayCache = toolDisplayCache;
        mPreselectedReturn = preSelectedReturnTool;
        mAllowMultiSelectReturn = mInfo.DeviceConfig.LockerHubAllowMultiSelectReturn;
        mForceReturnTagScan = mInfo.DeviceConfig.ToolConfirms.HasFlag(ToolConfirmOptions.ReqTagScanToReturn);
        mAllowSummaryScan = mInfo.DeviceConfig.ToolScanActions.HasFlag(ToolScanActionOptions.ScanActionI);
        mForceStatusConfirmPriorToDoorOpen = false;
        mTargetEmployee = targetEmployee;
        mUpdateList = new List<WcfToolChangeUpdate>();
        mToolList = new DelayedCommitToolDisplayListVM(mInfo, mInfo.SessionEmployee, mInfo.DeviceLocation.Id);
    }

    /// <summary>
    /// The five steps run in this order, each handing off with NextTask; CheckForAdditionalTools
    /// either installs this list again for another tool or swaps in the summary and clean-up steps.
    /// </summary>
    protected override List<Action> MakeTaskList()
    {
        //the following is both for a new instance, and reset from the beginning after committing a return session
        List<Action> result = new List<Action>
        {
            SelectToolsForReturn,
            ShowConfirmSetStatusUI,
            HandleMultiSelectForceTagScan,
            HandleToolReturn,
            CheckForAdditionalTools
        };

        return result;
    }

    private void SelectToolsForReturn()
    {
        ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.FxReturn521, mInfo, () =>
        {
            // A non-empty queue means this is a restart for the next multi-selected tool, so the
            // selection UI is skipped and the next pick becomes current.
            if (mReturnSelectionQueue?.Count > 0)
            {
                mCurrentReturnSelection = mReturnSelectionQueue.Dequeue();
                NextTask();
                return;
            }

            // Clearing the selection first means a cancelled or empty choice leaves it null, which
            // makes the later steps pass straight through.
            mCurrentReturnSelection = null;
            mTagScanUserOptOut = false;
            
            //we are starting the workflow anew
            //show all the tools that are candidates for return
            List<ToolDisplay> list = GetListOfIssuedToolCandidatesForReturn();

            // A preselected tool bypasses the selection UI. The fresh instance from the candidate
            // list replaces the stored one; if it is not a candidate, the instance in the full
            // tool list is used instead.
            if (mPreselectedReturn != null)
            {
                ToolDisplay rd = list.FirstOrDefault(rc => rc.Id == mPreselectedReturn.Id);
                if (rd != null)
                {
                    list.Remove(rd);
                    mPreselectedReturn = rd; //update so we have what was passed updated
                }
                else
                {
                    //this return was only allowed because it was added later
                    mPreselectedReturn = mToolList.Tools.FirstOrDefault(t => t.Id == mPreselectedReturn.Id);
                }
                mCurrentReturnSelection = mPreselectedReturn;
                // Clearing any managed-on-rack status display on the chosen tool undoes an earlier
                // opt-out marking before it is returned again.
                ToolStatusDisplay statusDisplay = mCurrentReturnSelection.GetToolStatusDisplay(ToolStatuses.ReturnManagedOnRack);
                if (statusDisplay != null)
                {
                    statusDisplay.Clear();
                }
                NextTask();
                return;
            }
            else if (list.Count > 0 || mPreselectedReturn != null)
            {
                Log.Write($@"Showing user {list.Count + (mPreselectedReturn != null ? 1 : 0)} options for return");

                // Only candidates whose compartment number is a FlexHub number have their LEDs
                // driven, plus the preselected tool's compartment.
                List<int> compartmentNumbers = list.Where(rtc => ToolControlSystem.Wcf.WcfCompartment.IsCompartmentNumberFlexHub(rtc.CompartmentInfo.CompartmentNumber)).Select(t => t.CompartmentInfo.CompartmentNumber).ToList();
                if (mPreselectedReturn != null)
                {
                    compartmentNumbers.Add(mPreselectedReturn.CompartmentInfo.CompartmentNumber);
                }
                DoorOperations.SetLeds(mInfo, compartmentNumbers, LedStatesDralaNix.AmberSlowBlink, LedStatesDralaNix.AmberSolid);
                
                //allow the user to chose what to return
                if (mAllowMultiSelectReturn)
                {
                    new ReturnToolSelectVM(mInfo, list, mPreselectedReturn != null ? new List<ToolDisplay>() { mPreselectedReturn } : null, mToolList.Tools.ToList(), true, (List<ToolDisplay> tools) =>
                    {
                        Log.Write("User selected " + (tools == null ? "0" : tools.Count.ToString()) + " tools for return (MultiSelect)");
                        if (tools?.Count > 0)
                        {
                            // Logs one "tagRequired/compartment" entry per pick in queue order, so
                            // the log shows the order the doors will be handled.
                            Log.Write(string.Join("\n", tools.OrderByDescending(t => mForceReturnTagScan ? (t.ToolInfo.Tag != null) : false).ThenBy(t => t.CompartmentInfo.CompartmentNumber).Select(t => $"{(mForceReturnTagScan ? (t.ToolInfo.Tag != null) : false)}/{t.CompartmentInfo.CompartmentNumber}")));
                            Log.Flush();
                            // Tagged tools come first when tag scan is forced (true sorts above
                            // false in descending order), then the compartment number ascending.
                            // Picks tagged in compartments 5 and 2 and untagged in 1 queue as 2,
                            // 5, 1.
                            mReturnSelectionQueue = new Queue<ToolDisplay>(tools.OrderByDescending(t => mForceReturnTagScan ? (t.ToolInfo.Tag != null) : false).ThenBy(t => t.CompartmentInfo.CompartmentNumber));
                            mCurrentReturnSelection = mReturnSelectionQueue.Dequeue();
                        }
                        else
                        {
                            mCurrentReturnSelection = null;
                        }

                        NextTask();
                        return;
                    }, 15).Launch();
                }
                else
                {
                    if (mPreselectedReturn != null)
                    {
                        mCurrentReturnSelection = mPreselectedReturn;
                        NextTask();
                        return;
                    }

                    // A null choice from the single-select list leaves the selection null, so
                    // nothing is returned and the workflow goes on to the summary.
                    new ToolSingleSelectVM(GUIStrings.SelectForReturn, mInfo, list, (t =>
                    {
                        Log.Write("User selected " + (t == null ? "0" : "1") + " tools for return (SingleSelect)");
                        mCurrentReturnSelection = t;
                        NextTask();
                    }), true, new List<SortDescription>() { new System.ComponentModel.SortDescription("CompartmentInfo.CompartmentNumber", ListSortDirection.Ascending) }, null, false, mForceReturnTagScan, 15).Launch();
                }
            }
            else
            {
                Log.Write("No available options for return");
                // With no candidates the selection stays null, so the later steps fall through and
                // CheckForAdditionalTools ends at the summary.
                new MessageOverlayVM(GUIStrings.NoneAvailable, mInfo, () =>
                {
                    NextTask();
                    return;
                }).Launch();
            }
        }, () =>
        {
            // This second delegate advances without touching the selection, unlike the other
            // steps' second delegates, which clear it first.
            NextTask();
        });
    }

    private void ShowConfirmSetStatusUI()
    {
        ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.FxReturn528, mInfo, () =>
        {
            // The confirm screen only appears here when status must be set before the door opens;
            // rejecting it clears the selection so HandleToolReturn skips the tool.
            if (mCurrentReturnSelection != null && mForceStatusConfirmPriorToDoorOpen)
            {
                //allow user to confirm tag and check/set status as needed
                new ToolConfirmAndStatusChangeVM(mCurrentReturnSelection, mInfo, mToolDisplayCache, mInfo.CurrentEmployeePermissionsAtDevice.ToArray(), (td, accept) =>
                {
                    if (!accept)
                    {
                        mCurrentReturnSelection = null; //do not return
                    }
                    NextTask();
                }, 15).Launch();
                return;
            }

            NextTask();
            return;
        }, () =>
        {
            mCurrentReturnSelection = null;
            NextTask();
        });
    }

    private void HandleMultiSelectForceTagScan()
    {
        //if a selection is made, show a confirmation for force tag scan
        if (mCurrentReturnSelection?.ToolInfo?.Tag != null && mPreselectedReturn == null && mForceReturnTagScan && mAllowMultiSelectReturn && mTagScanUserOptOut == false)
        {
            //bundle the multiple selected + the currently selected one to allow for the user to back out properly
            List<ToolDisplay> validatesRequiredTagConfirm = mReturnSelectionQueue.ToList().Where(t => !String.IsNullOrEmpty(t.ToolInfo.Tag)).ToList();
            // The current tool is added to the tagged queued tools so the user can scan any of
            // them, not just the one at the head of the queue.
            validatesRequiredTagConfirm.Add(mCurrentReturnSelection);
            Log.Write($"{validatesRequiredTagConfirm.Count} tools require tag scan to return");

            List<FxDoorOperationCancelReasons> supportedErrors = new List<FxDoorOperationCancelReasons>()
            {
                FxDoorOperationCancelReasons.InCorrectTag, FxDoorOperationCancelReasons.ToolConfirmFailOptOut
            };

            // The diagnostics handler offers only the two cancel reasons listed above; its
            // callback below handles each one.
            mDiagnosticsHandler = new FxUserErrorReportingVM(mInfo, supportedErrors);
            //prompt the user to select the right one in case the tags were faulty anyway
            ToolSingleSelectVM selectVM = new ToolSingleSelectVM(
                GUIStrings.ToolsRequireTagScanForReturn + "\n" + GUIStrings.ScanTagToContinueReturn,
                mInfo, validatesRequiredTagConfirm, (t) =>
                {
                    Log.Write((t == null ? "Cancel" : "Confirmed") + " tool tag for return");
                    if (t != null)
                    {
                        ToolStatusDisplay statusDisplay = t.GetToolStatusDisplay(ToolStatuses.ReturnManagedOnRack);
                        if (statusDisplay != null)
                        {
                            statusDisplay.Clear();
                        }
                        // A different tool was scanned, so it becomes current and the old current
                        // tool goes to the back of the queue. For current A, queue [B, C] and
                        // scanned C, the result is current C and queue [B, A].
                        if (t != mCurrentReturnSelection)
                        {
                            List<ToolDisplay> l = mReturnSelectionQueue.ToList();
                            l.Add(mCurrentReturnSelection);
                            l.Remove(t);
                            mReturnSelectionQueue = new Queue<ToolDisplay>(l);
                            mCurrentReturnSelection = t;
                        }
                    }
                    else
                    {
                        // Cancelling clears the selection, and CheckForAdditionalTools then goes
                        // to the summary even if picks remain in the queue.
                        mCurrentReturnSelection = null;
                    }

                    NextTask();
                    return;
                }, true, new List<SortDescription>() { new System.ComponentModel.SortDescription("CompartmentInfo.CompartmentNumber", ListSortDirection.Ascending) }, mDiagnosticsHandler.ShowUserErrorReportingOptions, true, false, 0);

            mDiagnosticsHandler.ErrorCallback = (selection) =>
            {
                Log.Write($"User selected {selection}");
                switch (selection)
                {
                    case FxDoorOperationCancelReasons.InCorrectTag:
                        mCurrentReturnSelection = null;
                        break;
                    case FxDoorOperationCancelReasons.ToolConfirmFailOptOut:
                        // Opting out marks the current tool and every queued tool as managed on
                        // the rack, and the flag stops this prompt for the rest of the session.
                        mTagScanUserOptOut = true;
                        mCurrentReturnSelection.ActivateStatus(ToolStatuses.ReturnManagedOnRack, mInfo.CurrentEmployee, null, StatusLogReasons.UserSelectedReturnToolManaged);
                        foreach (ToolDisplay td in mReturnSelectionQueue.ToList())
                        {
                            td.ActivateStatus(ToolStatuses.ReturnManagedOnRack, mInfo.CurrentEmployee, null, StatusLogReasons.UserSelectedReturnToolManaged);
                        }
                        break;
                }
                // The selection overlay is force-closed because the error path, not the scan
                // callback, moves the workflow on here.
                selectVM.HardCancel(OverlayFinishTypes.Cancel);
                NextTask();
                return;
            };

            selectVM.Launch();
            return;
        }

        NextTask();
        return;
    }

    private void HandleToolReturn()
    {
        ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.FxReturn529, mInfo, () =>
        {
            //process the current selection if there is one
            if (mCurrentReturnSelection != null)
            {
                Log.Write($@"Returning tool id {mCurrentReturnSelection.Id} to door {mCurrentReturnSelection.CompartmentInfo?.CompartmentNumber}: {mCurrentReturnSelection.DisplayName}");
                // The tool is marked returned and its child tools are updated before the commit,
                // so the transaction sees the changed list.
                mCurrentReturnSelection.Return();
                mToolList.HandleChildrenWhenParentChanges(mCurrentReturnSelection);
                // The commit process calls this delegate for the door step: ReturnToolToBin when
                // status was already confirmed, otherwise the version that also shows the status
                // screen.
                Func<ConditionInfo> func = mForceStatusConfirmPriorToDoorOpen
                    ? new Func<ConditionInfo>(ReturnToolToBin)
                    : new Func<ConditionInfo>(ReturnToolToBinWithStatusScreen);

                new ToolCribTransactionCommitProcess(mToolList.Tools.ToList(), new List<IToolDisplay>(0), mInfo, mInfo.DeviceLocation.Id, mInfo.SessionEmployee, mInfo.DeviceConfig, func, null, true, true, true)
                    .Start(OnTransactionProcessCompleted);
                // No NextTask here, because OnTransactionProcessCompleted advances the workflow
                // once the commit finishes.
                return;
            }

            NextTask();
            return;
        }, () =>
        {
            mCurrentReturnSelection = null;
            NextTask();
        });
    }

    /// <summary>
    /// Hook for subclasses, run before the base handling of each commit result.
    /// </summary>
    protected virtual void CommitProcessResultsSpecificProcessing(CommitProcessResults results)
    {
    }

    private void OnTransactionProcessCompleted(CommitProcessResults results)
    {
        CommitProcessResultsSpecificProcessing(results);

        Log.Write($"Transaction complete, result = {results?.Result}");

        // The tool is recorded for the receipt only when the commit produced an update list.
        if (results?.UpdateList != null)
        {
            mUpdateList.AddRange(results.UpdateList);
            mReturnedTools.Add(mCurrentReturnSelection);
        }

        mToolList.ReloadAllChangedTools();

        //if the user cancelled something, take us quickly to the receipt and clean-up tasks.
        if (results?.Result?.Condition != ConditionCodes.Success)
        {
            Log.Write($"User cancelled transaction, altering task list to clean up and show summary");
            // Replaces the upcoming steps with summary and clean-up, then a final step that passes
            // the failed result to NextTask.
            AlterTaskList(new List<Action>()
            {
                ShowSummary,
                CleanUp,
                () =>
                {
                    NextTask(results?.Result);
                    return;
                }
            });
        }

        NextTask();
        return;
    }

    private ConditionInfo ReturnToolToBinWithStatusScreen()
    {
        int compartmentAddress = mCurrentReturnSelection.CompartmentInfo.CompartmentNumber;
        
        // Each door operation gets a new diagnostics handler whose cancel reasons depend on the
        // compartment, as the subclass decides.
        mDiagnosticsHandler = new FxUserErrorReportingVM(mInfo, GetReturnToolToBinWithStatusScreenSupportedUserErrors(compartmentAddress));

        // FlexHub compartments use the localized door header, and other compartments use the
        // compartment number converted to a string.
        string headerText = WcfCompartment.IsCompartmentNumberFlexHub(compartmentAddress) ? 
            string.Format(GUIStrings.ReturnPendingForDoorX, compartmentAddress):
            "*Return pending " + WcfCompartment.CompartmentNumberToString(compartmentAddress);

        // The status screen has no completion callback and is launched before the hardware wait,
        // so the user can change status while the door is open.
        ToolConfirmAndStatusChangeVM statusConfirmVM = new ToolConfirmAndStatusChangeVM(mCurrentReturnSelection, mInfo, mToolDisplayCache, mInfo.CurrentEmployeePermissionsAtDevice.ToArray(), null,
            immediateCountdown: 0,
            headerTextKey: headerText,
            noteText: GUIStrings.SetStatusIfNeeded + "\n" + GUIStrings.ReturnToolAndCloseDoor,
            clockAndTagAreDisabled: false,
            accessControl: null,
            diagnosticButtonCallback: mDiagnosticsHandler.ShowUserErrorReportingOptions,
            escapeKeyActionOverride: () =>
            {
                // Pressing escape on the status screen records an incorrect-tag cancel for the
                // hardware step to act on.
                mDiagnosticsHandler.UserError = FxDoorOperationCancelReasons.InCorrectTag;
            },
            doorEventCallbackOverride: null);
        statusConfirmVM.Launch();

        // The subclass waits on the door and returns the condition that the commit process
        // receives from this delegate.
        return ReturnToolToBinWithStatusScreenHwSpecific(compartmentAddress, statusConfirmVM);
    }

    protected abstract ConditionInfo ReturnToolToBin();

    protected abstract ConditionInfo ReturnToolToBinWithStatusScreenHwSpecific(int compartmentAddress, ToolConfirmAndStatusChangeVM statusConfirmVM);

    protected abstract List<FxDoorOperationCancelReasons> GetReturnToolToBinWithStatusScreenSupportedUserErrors(int compartmentNumber);

    private void CheckForAdditionalTools()
    {
        try
        {
            //Using the queue saves us from recomputing all the controlled stuff for additional tools too (multi-select path)
            if (mCurrentReturnSelection != null && mReturnSelectionQueue?.Count > 0)
            {
                AlterTaskList(MakeTaskList());
                return;
            }
            //because SelectToolsForReturn will do this, we can skip over all the UI that asks the user to 
            //confirm the number of tools to return in order to provide a faster workflow, all we need
            //is the return screen where the user can engage the task again for more tools 
            if (mCurrentReturnSelection != null && !mAllowMultiSelectReturn && mPreselectedReturn == null && GetListOfIssuedToolCandidatesForReturn().Count > 0)
            {
                AlterTaskList(MakeTaskList());
                return;
            }

            AlterTaskList(new List<Action>(){ShowSummary, CleanUp});
            return;
        }
        catch(Exception ex)
        {
            Log.Write(ex);
            // Any error while deciding falls back to the summary and clean-up, and the finally
            // block still advances.
            AlterTaskList(new List<Action>() { ShowSummary, CleanUp });
        }
        finally
        {
            NextTask();
        }
    }

    private void CleanUp()
    {
        try
        {
            // Disposes the tool list that every earlier step reads from, so this must stay after
            // the summary.
            mToolList.Dispose();
        }
        catch (Exception ex)
        {
            Log.Write(ex);
        }
        finally
        {
            NextTask();
        }
    }

    private bool HandleSummaryScan(UserScanData scanData)
    {
        lock (mScanLock)
        {
            if (scanData is BarCodeScanData<ToolDisplay> barCodeScanData)
            {
                ToolDisplay td = barCodeScanData?.Item;
                // The scanned tool must belong to this device location, sit in a compartment and
                // be currently issued.
                if (td != null && td.ToolInfo.DeviceLocationID == mInfo.DeviceLocation.Id && td.CompartmentInfo != null && td.IsIssued)
                {
                    bool restart = false;
                    if (td.IsIssuedForEmployee(mInfo.CurrentEmployee.Id))
                    {
                        restart = true;
                    }
                    else if(mInfo.CurrentEmployeePermissionsAtDevice[782])
                    {
                        restart = true;
                        mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.None, string.Format(GUIStrings.ReturningForUserX, td.IssuedTool.Employee.DisplayName)));
                    }
                    else
                    {
                        mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.None, string.Format(GUIStrings.NoPermissionToReturnForUserX, td.IssuedTool.Employee.DisplayName)));
                    }

                    if (restart)
                    {
                        // Reinstalls the full task list, so the selection runs again with the
                        // scanned tool as the preselected return. It returns true to show the scan
                        // was handled.
                        AlterTaskList(MakeTaskList()); //back to a state where the user can refine the list of return tools
                        mPreselectedReturn = td;
                        return true;
                    }
                }
            }

            return false;
        }
    }

    private void ShowSummary()
    {
        ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.FxReturn536, mInfo, () =>
        {
            try
            {
                Action printReceiptCallback = null;
                if (ReceiptMaker.IsPrintSupported(mInfo.Printers, out string printerName))
                {
                    printReceiptCallback = () => PrintToolReturnReceipt(printerName);
                }

                // The summary accepts scans only when summary scan is enabled; they are routed to
                // HandleSummaryScan.
                Func<UserScanData, bool> scanCallback = null;
                if (mAllowSummaryScan)
                {
                    scanCallback = HandleSummaryScan;
                }

                // Counts tools still issued to the current employee, leaving out those managed
                // outside the box. A count of 3 shows the tool icon with 3 and the warning brush,
                // and 0 shows the check mark with the okay brush.
                int returnsForCurrentEmployee = mToolList.Tools.Count(t => t.IsIssuedForEmployee(mInfo.CurrentEmployee.Id) && !t.IsManagedOutOfBox);
                string userStatusText;
                Brush userStatusBackground;
                if (returnsForCurrentEmployee == 0)
                {
                    userStatusText = @"✓ " + GUIStrings.NoToolsIssuedToYou;
                    userStatusBackground = (Brush) Application.Current.FindResource("StdOkayBrush");
                }
                else
                {
                    userStatusText = $"{@"🔧"} {returnsForCurrentEmployee} {GUIStrings.TotalIssuedToYou}";
                    if (mAllowSummaryScan)
                    {
                        userStatusText += "\n" + GUIStrings.ScanTagToContinueReturn;
                    }
                    userStatusBackground = (Brush) Application.Current.FindResource("StdWarningBrush");
                }

                LaunchSummaryScreenAndWait(x =>
                    SessionSummaryFactory.CreateToolIssueSessionSummaryVM(mUpdateList, mInfo, new List<IToolDisplay>(), 5, x.Item2, printReceiptCallback, x.Item1, false, false, true, scanCallback, userStatusText, userStatusBackground));
            }
            finally
            {
                // The workflow advances when the summary screen returns or throws.
                NextTask();
            }
        }, null);
    }

    private void PrintToolReturnReceipt(string printerName)
    {
        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.FxReturn537, mInfo, () =>
        {
            // Prints only the tools in the returned list, not everything in the update list.
            new ReceiptMakerGeneric().PrintPortalReceipt(mInfo, GUIStrings.ReceiptGenericHeader, printerName, mToolDisplayCache.PrimaryHeaderGetter.Invoke(), null, mReturnedTools);
        }, null);
    }

    private List<ToolDisplay> GetListOfIssuedToolCandidatesForReturn()
    {
        // With a target employee, candidates are limited to tools issued to that employee. In both
        // cases, tools without compartment info are excluded.
        if (mTargetEmployee != null)
        {
            return mToolList.Tools
                .Where(t => t.CompartmentInfo != null && t.IsIssuedForEmployee(mTargetEmployee.Id))
                .ToList();
        }
        return mToolList.Tools
            .Where(t => t.CompartmentInfo != null && t.IsIssued)
            .ToList();
    }
}
}
