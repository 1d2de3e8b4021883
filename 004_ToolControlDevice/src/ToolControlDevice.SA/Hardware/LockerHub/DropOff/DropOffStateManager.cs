/*
 * Runs one locker hub drop-off session as an ordered task list driven by the base workflow, where
 * each step ends by calling NextTask, with a ConditionInfo when it failed or was cancelled. The
 * first three steps load candidates from the service, let the user pick tools and then pick a
 * compartment. The chosen compartment decides whether the remaining steps follow the drop-chute
 * sequence or the plain compartment sequence, and AlterTaskList installs that sequence. Fields
 * filled by earlier steps (selected tools, compartment, scanned tag, event time) are read by later
 * steps, so the steps depend on running in list order. A drop-chute error the user chose to report
 * is kept and handed to the final NextTask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared;
using GuiShared.Events;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.LockerHub.DropChute;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.Printer;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.DropOff
{
    /// <summary>
    /// Drop-off workflow for one locker hub session on behalf of a target employee, possibly
    /// operated by a different logged-in employee.
    /// </summary>
    public class DropOffStateManager : AbstractToolReturnWorkFlow
    {
        #region  Variables Block >>
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly WcfDropOffDeviceLogInInfo mCurrentLoggedInInfo;
        private readonly WcfEmployee mTargetEmployee;

        /// <summary>
        /// Candidates the user can choose from, filled by GetInfoFromService before
        /// SelectDropOffTools shows them.
        /// </summary>
        private List<IDropOffToolDisplay> mDropOffToolCandidates;
        /// <summary>
        /// Tools already in process at this location; SelectDropOffCompartment uses them to block
        /// compartments that already hold a dropped tool.
        /// </summary>
        private List<WcfToolInProcess> mToolsInProcess;
        private List<IDropOffToolDisplay> mSelectedTools;

        /// <summary>
        /// Set when a compartment is picked; decides which task sequence runs and how SecureTool,
        /// ValidateTag and RequestDroppedOffToolUpdates behave.
        /// </summary>
        private bool mIsDropChute;
        private int mCompartmentAddress;
        private string mScannedTag;
        /// <summary>
        /// Set only when the user declines a drop-chute retry; it makes CloseDropChute skip and is
        /// passed to the last NextTask call.
        /// </summary>
        private ConditionInfo mDropChuteErrorInfo;
        /// <summary>
        /// UTC time stamped when updates are submitted, reused in the receipt header.
        /// </summary>
        private DateTime mEventTime;
        /// <summary>
        /// Tool-in-process records returned by the drop-off submission, used to give receipt lines
        /// their in-process ids; stays null if nothing was submitted.
        /// </summary>
        private List<WcfToolInProcess> mUpdatedToolsInProcess;
        #endregion << Variables Block
        #region  Constructor Block >>
        public DropOffStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache,
            WcfDropOffDeviceLogInInfo currentLoggedInInfo, WcfEmployee targetEmployee)
            : base(info)
        {
            mToolDisplayCache = toolDisplayCache;
            mCurrentLoggedInInfo = currentLoggedInInfo;
            mTargetEmployee = targetEmployee;
        }
        #endregion << Constructor Block
        #region  Methods1 Block >>
        /// <summary>
        /// Only the opening steps are listed here; SelectDropOffCompartment replaces what follows
        /// with one of the two sequences below.
        /// </summary>
        protected override List<Action> MakeTaskList()
        {
            return new List<Action>
            {
                GetInfoFromService,
                SelectDropOffTools,
                SelectDropOffCompartment
            };
        }

        /// <summary>
        /// Drop-chute path: the tool is secured, the chute scanner reads the tag, the chute is
        /// opened and closed, and then the updates are submitted.
        /// </summary>
        private List<Action> GetDropChuteActions()
        {
            return new List<Action>
            {
                ObtainTagFromDrawer,
                SecureTool,
                DropChuteTagScan,
                OpenDropChute,
                CloseDropChute,
                RequestDroppedOffToolUpdates,
                FinalUserFeedback
            };
        }
        /// <summary>
        /// Compartment path: the tag is scanned by the user before the compartment door is opened,
        /// and there are no chute commands.
        /// </summary>
        private List<Action> GetNonDropChuteActions()
        {
            return new List<Action>
            {
                ObtainTagFromDrawer,
                ExternalTagScan,
                SecureTool,
                RequestDroppedOffToolUpdates,
                FinalUserFeedback
            };
        }
        /// <summary>
        /// Both service loads run inside one protected operation, so a failure in either lands in
        /// the PleaseWaitVM failure callback, which ends the step with DownloadingInventoryError.
        /// </summary>
        private void GetInfoFromService()
        {
            new PleaseWaitVM(
                    () => {
                        LockerHubServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.CriticalServiceFailure, () => {
                            var service = mInfo.ServiceInterface;
                            mDropOffToolCandidates = GetDropOffTools(service);
                            // The null-conditional count logs 0 rather than throwing when the
                            // service returned no list.
                            Log.Write("Loaded {0} Drop Off Tool Candidates".FormatString(mDropOffToolCandidates?.Count() ?? 0));
                            mToolsInProcess = service.ToolsInProcessFilterByLocationIdOrDestLocationId(
                                mInfo.DeviceLocation.Id);
                            Log.Write("Loaded {0} drop off Tools In Process".FormatString(mToolsInProcess?.Count() ?? 0));
                        });
                        NextTask();
                    }
                    , GUIStrings.Downloading, mInfo, ConditionLocations.CriticalServiceFailure, null,
                    false, () => NextTask(
                        new ConditionInfo(ConditionCodes.DownloadingInventoryError, ConditionLocations.CriticalServiceFailure)))
                .Launch();
        }
        /// <summary>
        /// The selection dialog reports back through its callback; a null or empty selection ends
        /// the step with NoToolsSelected, so later steps can assume at least one selected tool.
        /// </summary>
        private void SelectDropOffTools()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.SelectDropOffTools, mInfo,
                () => {
                    new ToolDropOffSelectVM(mDropOffToolCandidates, mTargetEmployee, mToolDisplayCache, mCurrentLoggedInInfo,
                                            mInfo,
                                            tools => {
                                                int count = tools?.Count() ?? 0;
                                                Log.Write($"User selected {count} tools");
                                                mSelectedTools = tools;
                                                NextTask(count == 0 ? new ConditionInfo(ConditionCodes.NoToolsSelected, ConditionLocations.SelectDropOffTools) : null);
                                            })
                            .Launch();
                }, null);
        }
        /// <summary>
        /// Depends on mToolsInProcess from GetInfoFromService; if the hardware is not a locker hub
        /// main unit the block list is null.
        /// </summary>
        private void SelectDropOffCompartment()
        {
            var lockerHw = mInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw;
            //We want to select against all Locker Hub compartments that are not configured to be drop off candidates
            //or that are configured to be drop off candidates but are not selectable because a tool has already been dropped there
            var notSelectableAddresses = lockerHw?.FxSetup
                    .CompartmentDisplays
                    .Where(cd => cd.Module.Address > 0 && (!cd.IsDropOffCandidate() || mToolsInProcess.Any(tip => tip.Compartment == cd.Module.Address)))
                    .Select(cd => cd.Module.Address)
                    .ToList();
            DoorOperations.LedIndicateAvailableDoors(
                mInfo, notSelectableAddresses,
                () => new FxDoorPickerVM(mInfo, selectedDoorAddress => {
                        Log.Write($"selected door address: {selectedDoorAddress}");
                        if (selectedDoorAddress != null)
                        {
                            // Compares against the module item type at the chosen address; a
                            // missing hardware interface or module item yields false and so the
                            // compartment path.
                            mIsDropChute = FxModuleItemTypes.DropChute ==
                                           lockerHw?.FxSetup.SetupInfo
                                               .GetModuleItem((int)selectedDoorAddress)?.ItemType;
                            mCompartmentAddress = (int)selectedDoorAddress;
                            // Replacing the task list here means the compartment choice, not the
                            // initial list, decides every remaining step.
                            if (mIsDropChute) { AlterTaskList(GetDropChuteActions()); }
                            else { AlterTaskList(GetNonDropChuteActions()); }
                            NextTask();
                        }
                        else
                        {
                            // A cancelled picker yields a null address, which ends the step with
                            // NoCompartmentSelected.
                            NextTask(new ConditionInfo(ConditionCodes.NoCompartmentSelected,
                                ConditionLocations.SelectDropOffCompartment));
                        }
                    }, GUIStrings.Select + ": " + GUIStrings.DropOffCompartment, true, notSelectableAddresses: notSelectableAddresses)
                    .Launch());
        }
        /// <summary>
        /// Opens the first bag/tag drawer so the user can take a bag or tag; with no such drawer
        /// the step is skipped.
        /// </summary>
        private void ObtainTagFromDrawer()
        {
            var lockerHw = mInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw;
            var bagTagDrawer = lockerHw?.FxSetup.FilterModuleItemsByType(FxModuleItemTypes.BagTagDrawer).FirstOrDefault();
            if (bagTagDrawer != null)
            {
                DoorOperations.LedIndicateOpenDoor(mInfo, bagTagDrawer.Address, () =>
                {
                    DoorOperations.OpenDoorAndMonitor(mInfo, bagTagDrawer.Address,
                        GUIStrings.ObtainBagOrTagFromDrawer,
                        new List<FxDoorOperationCancelReasons>
                        {
                            FxDoorOperationCancelReasons.DoorOpenTimeout, FxDoorOperationCancelReasons.ElevatorTimeout,
                            FxDoorOperationCancelReasons.CancelPressed
                        }, r =>
                        {
                            // A door-closed error is not passed on directly; the user is first
                            // made to close the drawer.
                            if (r == ConditionCodes.DoorClosedError)
                            {
                                MakeUserCloseDoorThenProceed(bagTagDrawer.Address, GUIStrings.CloseDoor, r, ConditionLocations.ObtainTagFromDrawer);
                            }
                            else
                            {
                                // LEDs are switched off before the result code is wrapped in a
                                // ConditionInfo and passed on.
                                DoorOperations.TurnOffAllLeds(mInfo, () =>
                                {
                                    NextTask(new ConditionInfo(r, ConditionLocations.ObtainTagFromDrawer));
                                });
                            }
                        });
                });
            }
            else
            {
                Log.Write("No bag/tag drawer available, moving on to next step");
                NextTask();
            }
        }
        /// <summary>
        /// Used only on the compartment path, where the tag is scanned before the tool is secured.
        /// </summary>
        private void ExternalTagScan()
        {
            new UserScanRequestVM(GUIStrings.TagScanPrompt
                , scanResult => {
                        Log.Write($"User scan: {scanResult}");
                        mScannedTag = scanResult;
                        // A blank result counts as a cancel; Continue restarts the scan on a
                        // background thread, while Cancel ends the step with NoTagScanned.
                        if (string.IsNullOrWhiteSpace(scanResult))// User clicked Cancel without removing tag
                        {
                            new DialogOverlayVM(GUIStrings.TagNotScanned
                                                , mInfo
                                                , ans => {
                                                        if (ans) { ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(ExternalTagScan); }
                                                        else { NextTask(new ConditionInfo(ConditionCodes.NoTagScanned, ConditionLocations.TagNotScanned)); }

                                                  }
                                                , GUIStrings.Continue
                                                , GUIStrings.Cancel)
                                    .Launch();
                        }
                        else { ValidateTag(); }
                  }
                , mInfo)
                 .Launch();
        }
        /// <summary>
        /// Called from both scan steps; the validation call signals an invalid tag by failing,
        /// which routes to the failure dialog instead of NextTask.
        /// </summary>
        private void ValidateTag()
        {
            new PleaseWaitVM(
                    () => {
                        mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.BadTagError,
                                            () => {
                                                mInfo.ServiceInterface.ValidateAvailableTag(mScannedTag);
                                                Log.Write("Tag validated");
                                            }, false);
                        NextTask();
                    }
                    , GUIStrings.Validating, mInfo, ConditionLocations.BadTagError, null, false, () => {
                        new DialogOverlayVM(
                                GUIStrings.Tag + ": " + GUIStrings.Invalid + ".  " + GUIStrings.SelectOptionPrompt, mInfo,
                                response => {
                                    // Choosing a new bag or tag reinstalls the full sequence for
                                    // the current path, so the flow restarts from taking a tag out
                                    // of the drawer.
                                    if (response)
                                    {
                                        if (mIsDropChute) {
                                            AlterTaskList(GetDropChuteActions());
                                            // On the drop chute the tool is already in the
                                            // compartment, so the user must empty and close it
                                            // before the sequence restarts.
                                            MakeUserCloseDoorThenProceed(mCompartmentAddress, GUIStrings.RemoveItemsAndCloseDoor, ConditionCodes.NoError, ConditionLocations.SubmitNewTag);
                                        }
                                        else
                                        {
                                            AlterTaskList(GetNonDropChuteActions());
                                            NextTask();
                                        }
                                    }
                                    else
                                    {
                                        if (mIsDropChute)
                                        {
                                            // Cancelling on the drop chute still makes the user
                                            // empty and close the compartment before NoTagScanned
                                            // is reported.
                                            MakeUserCloseDoorThenProceed(mCompartmentAddress, GUIStrings.RemoveItemsAndCloseDoor, ConditionCodes.NoTagScanned, ConditionLocations.CancelNewTag);
                                        }
                                        else
                                        {
                                            NextTask(new ConditionInfo(ConditionCodes.NoTagScanned, ConditionLocations.BadTagError));
                                        }
                                    }
                                }, GUIStrings.SelectNewBagTag, GUIStrings.Cancel)
                            .Launch();
                    })
                .Launch();
        }
        /// <summary>
        /// Opens the chosen compartment or chute and waits until the user has placed the tool and
        /// the door result is known.
        /// </summary>
        private void SecureTool()
        {
            if(mIsDropChute) {
                try
                {
                    DropChuteHelper.GetDropChuteScannerInterface(mInfo, ConditionLocations.ActivatePlacementGuide).ActivatePlacementGuide(); }
                catch(Exception ex) { Log.Write(ex); } //If the Drop Chute does not have a Placement Guide device, exception will be thrown - but we don't want to abort the Session at this point
            }
            // Cancel reasons the door operation may return as results; each is handled by the
            // result branches below.
            var selectableErrors =
                new List<FxDoorOperationCancelReasons>
                {
                    FxDoorOperationCancelReasons.DoorSwitchTimeout, FxDoorOperationCancelReasons.SensorBlockedForever,
                    FxDoorOperationCancelReasons.ShortInputUnitContact, FxDoorOperationCancelReasons.ElevatorTimeout,
                    FxDoorOperationCancelReasons.CancelPressed
                };
            if (mIsDropChute)
            {
                // ShortInputUnitContact is not offered on the drop chute, so only compartments can
                // take the branch that switches to the compartment sequence.
                selectableErrors.Remove(FxDoorOperationCancelReasons.ShortInputUnitContact);
            }

            DoorOperations.LedIndicateOpenDoor(mInfo, mCompartmentAddress, () =>
                DoorOperations.OpenDoorAndMonitor(mInfo, mCompartmentAddress, (mIsDropChute)? GUIStrings.SecureToolInDropChute : GUIStrings.SecureToolInCompartment,
                selectableErrors, result =>
                {
                    DoorOperations.TurnOffAllLeds(mInfo, () =>
                    {
                        if (result == ConditionCodes.DoorSwitchTimeout || result == ConditionCodes.ShortInputUnitContactError)
                        {
                            GetCurrentTaskList();
                            if (result == ConditionCodes.DoorSwitchTimeout)
                            {
                                // A door that never switched restarts from compartment selection,
                                // which then installs a fresh sequence for the new door.
                                AlterTaskList(new List<Action> {SelectDropOffCompartment});
                            }
                            else
                            {
                                // A short input contact restarts the compartment sequence from the
                                // drawer step.
                                AlterTaskList(GetNonDropChuteActions());
                            }
                            // In both cases the user must empty and close the current door before
                            // the altered task list continues.
                            MakeUserCloseDoorThenProceed(mCompartmentAddress, GUIStrings.RemoveItemsAndCloseDoor, ConditionCodes.NoError, ConditionLocations.ProceedWithNewDoor);

                        } else if (result == ConditionCodes.NoTagScanned) {
                            // NoTagScanned keeps the same door: the user empties and closes it,
                            // and the code is passed through MakeUserCloseDoorThenProceed.
                            MakeUserCloseDoorThenProceed(mCompartmentAddress, GUIStrings.RemoveItemsAndCloseDoor, ConditionCodes.NoTagScanned, ConditionLocations.RetryBagTestWithSameDoor);
                        }
                        else if (result != ConditionCodes.NoError)
                        {
                            NextTask(new ConditionInfo(result, ConditionLocations.SecureTool));
                        }
                        else
                        {
                            NextTask();
                        }
                    });
                }));
        }
        /// <summary>
        /// The worker thread blocks on a reset event until the chute scanner reports through its
        /// callback; 3000 is the value handed to ScanBarcode.
        /// </summary>
        private void DropChuteTagScan()
        {
            var scanSuccess = false;
            new PleaseWaitVM(() =>
            {
                using (var resetEvent = new System.Threading.ManualResetEvent(false))
                {
                    DropChuteHelper.GetDropChuteScannerInterface(mInfo, ConditionLocations.DropChuteTagScan)
                        .ScanBarcode(data =>
                        {
                            if(string.IsNullOrWhiteSpace(data))
                            {
                                Log.Write("Tag Not Scanned");
                                mScannedTag = null;
                                // The event is set only after the user acknowledges, and by then
                                // SecureTool and DropChuteTagScan have been queued ahead of the
                                // remaining steps.
                                AskUserToContinueNoTag(() => resetEvent.Set());
                            } else
                            {
                                Log.Write("Tag Scanned: " + data);
                                mScannedTag = data;
                                scanSuccess = true;
                                resetEvent.Set();
                            }
                        }, 3000);
                    resetEvent.WaitOne();
                }
            }, GUIStrings.DropChute + ": " + GUIStrings.Scanning, mInfo, ConditionLocations.DropChuteTagScan, () =>
            {
                // Success goes through ValidateTag, which calls NextTask itself; otherwise
                // NextTask runs the re-queued SecureTool.
                if(scanSuccess)
                {
                    ValidateTag();
                }
                else
                {
                    NextTask();
                }
            }, false, () => AskUserToContinueNoTag(() => NextTask())).Launch();
        }
        private void OpenDropChute()
        {
            DropChuteCommand((intrfc, cb) => intrfc.OpenChute(cb),
                ConditionLocations.OpenDropChute, GUIStrings.Opening);
        }
        /// <summary>
        /// Passing true makes closing skip once the user has chosen to report an earlier chute
        /// error.
        /// </summary>
        private void CloseDropChute()
        {
            DropChuteCommand((intrfc, cb) => intrfc.CloseChute(cb),
                ConditionLocations.CloseDropChute, GUIStrings.Closing, true);
        }
        /// <summary>
        /// Runs one chute door command synchronously inside a wait screen and turns a failed
        /// command result into an exception so the retry prompt appears.
        /// </summary>
        private void DropChuteCommand(Action<IDropChuteDoors, Action<ConditionInfo>> commandWithCallback, ConditionLocations location, string commandTitle, bool skipOnPrevError = false)
        {
            // Only CloseDropChute passes true; after a reported error it moves on without touching
            // the chute.
            if(skipOnPrevError && mDropChuteErrorInfo != null)
            {
                NextTask();
                return;
            }

            ConditionInfo errorInfo = null;
            new PleaseWaitVM(() =>
            {
                using(var resetEvent = new System.Threading.ManualResetEvent(false))
                {
                    // The reset event keeps the wait screen up until the hardware callback has
                    // reported, whatever thread it runs on.
                    commandWithCallback.Invoke(DropChuteHelper.GetDropChuteDoorInterface(mInfo, location), result =>
                    {
                        if(result.Condition != ConditionCodes.NoError)
                        {
                            errorInfo = new ConditionInfo(result.Condition, location, result.Details);
                        }
                        resetEvent.Set();
                    });
                    resetEvent.WaitOne();
                    // Throwing is what routes a failed command to the failure callback below
                    // rather than the success callback.
                    if(errorInfo != null) { throw new ToolControlException(errorInfo); }
                }
            }, GUIStrings.DropChute + ": " + commandTitle, mInfo, location, () => NextTask(), false, () => DropChuteRetryPrompt(() =>
            {
                // Retry repeats the whole command with a new wait screen, with the same arguments.
                DropChuteCommand(commandWithCallback, location, commandTitle, skipOnPrevError);
            }, errorInfo ?? new ConditionInfo(ConditionCodes.ControlBoardNotConnected, location))).Launch();
        }
        /// <summary>
        /// Asks whether to retry the chute command or report the error; the 15 is passed to the
        /// dialog unexplained.
        /// </summary>
        private void DropChuteRetryPrompt(Action retryAction, ConditionInfo errorInfo)
        {
            new DialogOverlayVM(
                $"{GUIStrings.DropChute}: {GUIStrings.Error}", mInfo, r => {
                    Log.Write($"Drop chute failed: User response to retry: {r}");
                    // The answer is handled on a background thread so retrying or moving on does
                    // not run inside the dialog callback.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        if(r) { retryAction.Invoke(); }
                        else
                        {
                            // Storing the error makes later chute steps skip and lets
                            // FinalUserFeedback hand it to the final NextTask.
                            mDropChuteErrorInfo = errorInfo;
                            NextTask();
                        }
                    });
                }, GUIStrings.Retry, GUIStrings.ReportError, 15).Launch();
        }
        /// <summary>
        /// Submits the drop-off to the service; any failure inside the wait screen goes to
        /// ServiceExceptionHandler.
        /// </summary>
        private void RequestDroppedOffToolUpdates()
        {
            new PleaseWaitVM(() =>
                {
                    mEventTime = DateTime.UtcNow;
                    int compartment;
                    if (mIsDropChute)
                    {
                        // On the drop chute the tools end up in the drop-chute compartment, so its
                        // address is submitted instead of the chute's own address; First throws if
                        // the setup has none.
                        var lockerHw = mInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw;
                        compartment = lockerHw.FxSetup.SetupInfo.FilterModuleItemsByType(
                            FxModuleItemTypes.DropChuteCompartment).First().Address;
                    }
                    else
                    {
                        compartment = mCompartmentAddress;
                    }

                    // With no selected tools nothing is submitted and mUpdatedToolsInProcess stays
                    // null.
                    if(mSelectedTools.Count > 0)
                    {
                        List<WcfToolStatusUpdate> statusUpdates = null;
                        // Status changes come only from regular tool displays; personal tools are
                        // sent as a separate id list below.
                        statusUpdates =
                            mSelectedTools.Where(t => t is DropOffToolDisplay)
                                .SelectMany(
                                    td => ((DropOffToolDisplay) td).WcfUpdate(mEventTime, mInfo.CurrentEmployee).ToolStatusChanges)
                                .ToList();
                    
                        mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.DropOffTools, () =>
                            {
                                mUpdatedToolsInProcess = mInfo.ServiceInterface.DropOffTools(
                                    mSelectedTools.Where(t => t is DropOffToolDisplay)
                                        .Select(t => t.ItemId)
                                        .ToList(), mSelectedTools.Where(t => t is DropOffPersonalTool)
                                        .Select(t => t.ItemId)
                                        .ToList(), compartment, statusUpdates, mScannedTag);
                                // The transition event is published only after the DropOffTools
                                // call has returned.
                                mInfo.EventManager.GetEvent<ToolControlDevice.Events.TipProcessTransitionEvent>().Publish(TipProcessTransitions.DropOffCompleted);
                            }, false 
                        );
                    }
                    NextTask();
                }
                , GUIStrings.PleaseWait, mInfo, ConditionLocations.SubmittingToolUpdates, null, condition => ServiceExceptionHandler(condition, ConditionLocations.SubmittingToolUpdates) 
                    , false 
                ).Launch();
        }
        /// <summary>
        /// Shows the session summary and waits for it to close, offering a receipt button only when
        /// a printer reports print support.
        /// </summary>
        private void FinalUserFeedback()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.FinalUserFeedback, mInfo, () =>
            {
                try
                {
                    Action printReceiptCallback = null;
                    if (ReceiptMaker.IsPrintSupported(mInfo.Printers, out string failReason))
                    {
                        printReceiptCallback = PrintDropOffReceipt;
                    }

                    LaunchSummaryScreenAndWait(
                        x => SessionSummaryFactory.CreateToolDropOffSessionSummaryVM(mSelectedTools, mInfo, x.Item1, printReceiptCallback, timeoutSeconds: 10, callback: x.Item2));
                }
                finally { NextTask(mDropChuteErrorInfo); }
            }, null);
        }
        /// <summary>
        /// Builds the receipt header lines, attaches in-process ids to each selected tool and
        /// prints the tool details.
        /// </summary>
        private void PrintDropOffReceipt()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.PrintDropOffReceipt, mInfo, () =>
            {
                var def = new List<string>();
                def.Add("Drop off receipt for " + mInfo.CurrentEmployee.DisplayName);
                def.Add(mEventTime.ToLocalTime().ToShortDateString() + " " + mEventTime.ToLocalTime().ToShortTimeString() + " at " + mInfo.DeviceLocation.Name);

                def.Add(string.Format("{0} items dropped off", mSelectedTools.Count()));
                // Updates selected items with inprocess id
                foreach (IDropOffToolDisplay selectedTool in mSelectedTools)
                {
                    // Personal tools are matched on PersonalToolID and other tools on ToolID; a
                    // tool with no match gets a null InProcessId.
                    if (selectedTool.IsPersonalTool)
                        selectedTool.InProcessId = mUpdatedToolsInProcess.FirstOrDefault(tip => tip.PersonalToolID == selectedTool.ItemId)?.Id;
                    else
                        selectedTool.InProcessId = mUpdatedToolsInProcess.FirstOrDefault(tip => tip.ToolID == selectedTool.ItemId)?.Id;
                }

                ReceiptMaker.PrintToolDetailsReceipt(mInfo, def, mSelectedTools);
            }, null);
        }
        #endregion << Methods1 Block
        #region  Methods2 Block >>
        /// <summary>
        /// Loads regular candidates for the target employee through the database syncer and, when
        /// the target is the logged-in employee, adds personal tools from the service.
        /// </summary>
        private List<IDropOffToolDisplay> GetDropOffTools(IDropOffDeviceService dropOffService)
        {
            var dbSync = new DbSyncer(mInfo);
            var employeeId = mTargetEmployee.Id;
            var agentId = mInfo.CurrentEmployee.Id;
            // Tools already in a process status are excluded; a null status list makes
            // GetValueOrDefault return false, so such a tool is kept.
            var dropOffTools =
                dbSync.StreamWcfToolDisplay_DropOffCandidates(employeeId, agentId)
                    .Where(t => !(t.Status?.Any(s => ((ToolStatuses)s.ToolStatus.StatusID).IsToolProcessStatus())).GetValueOrDefault())
                    .Select(t => ToolDisplayFactory.CreateDropOffToolDisplay(t, mToolDisplayCache))
                    .Cast<IDropOffToolDisplay>()
                    .ToList();
            // Example: an agent logged in as employee A dropping off for employee B gets no
            // personal tools, because the ids differ.
            if (mTargetEmployee.Id == mCurrentLoggedInInfo.Employee.Id)
            {
                dropOffTools.AddRange(
                    dropOffService.GetPersonalToolDropOffCandidatesList(employeeId).Where(
                        pt => !(pt.Statuses?.Any(s => s.IsToolProcessStatus())).GetValueOrDefault())
                        .Select(pt => new DropOffPersonalTool(pt, mToolDisplayCache))
                        .Cast<IDropOffToolDisplay>());
            }
            return dropOffTools;
        }
        private void AskUserToContinueNoTag(Action callback)
        {
            // Plays an error sound when no tag was scanned
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.sndUserError, GUIStrings.TagNotScanned));
            // Once the message is acknowledged, securing the tool and scanning the tag are queued again
            new MessageOverlayVM(GUIStrings.TagNotScanned, mInfo, () =>
            {
                // Inserting at positions 0 and 1 puts securing and scanning ahead of opening the
                // chute, so the next NextTask starts them.
                var tasks = GetCurrentTaskList();
                tasks.Insert(0, SecureTool);
                tasks.Insert(1, DropChuteTagScan);
                AlterTaskList(tasks);
                callback();
            }).Launch();
        }
        #endregion << Methods2 Block
    }
}
