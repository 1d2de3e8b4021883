/*
 * Drives the door-opening stage of issuing tools from a locker hub. HardwareSpecificAccessProcess
 * sets every target door's LED to amber fast blink, then opens the doors and handles each monitor
 * update. On each update it recolors the door buttons, sets the per-door LEDs and records which
 * doors have been seen open. The stage ends once every door has been seen open, or a door-open
 * failure was reported, and a later update shows all doors closed with no tag scan pending.
 * User-reported problems go through HandleUserReportedDoorCondition, which may reopen doors, lock
 * out the tools in progress, or record a hardware condition and end the stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Common;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlHardware;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Models;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    internal class ToolIssueStateManagerLockerHub : AbstractToolIssueStateManager
    {
        /// <summary>
        /// Background brushes for door buttons. The two 'not scanned' brushes are built by
        /// FxLockerVM.GetBrush from a pair of colors and mark doors whose removed tool still needs
        /// a tag scan.
        /// </summary>
        private readonly Brush mDoorOpenBrush;
        private readonly Brush mDoorClosedBrush;
        private readonly Brush mDoorOpenAndNotScannedBrush;
        private readonly Brush mDoorClosedAndNotScannedBrush;

        /// <summary>
        /// Assigned when the doors are opened; HandleUserReportedDoorCondition uses it to pass
        /// errors back and to cancel monitoring.
        /// </summary>
        private DoorMonitor mDoorMonitor;
        /// <summary>
        /// Becomes true only after every target door has been seen open at least once or an open
        /// failure was reported; until then, closed doors cannot end the stage.
        /// </summary>
        private bool mOpenDoorsCompleted;

        public ToolIssueStateManagerLockerHub
        (
            IDeviceInfo info,
            ToolDisplayCache toolDisplayCache,
            List<ToolDisplay> preSelectedTools = null
        ) : base
        (
            info,
            toolDisplayCache,
            preSelectedTools
        )
        {
            // Resources are looked up by key in the running WPF application, so FindResource
            // throws if a key is absent, and the casts fail if the type differs.
            var steelBlue = (Color)Application.Current.FindResource("StdAlertColor");
            var warning = (Color)Application.Current.FindResource("StdWarningColor");

            mDoorOpenAndNotScannedBrush = FxLockerVM.GetBrush((steelBlue, warning));
            mDoorClosedAndNotScannedBrush = FxLockerVM.GetBrush((steelBlue, steelBlue));
            mDoorOpenBrush = (Brush)Application.Current.FindResource("StdWarningBrush");
            mDoorClosedBrush = (Brush)Application.Current.FindResource("StdOkayBrush");
        }

        protected override void HardwareSpecificAccessProcess
        (
            string waitMessage,
            List<FxDoorOperationCancelReasons> selectableErrors
        )
        {
            List<LegendItem> legendItems;

            // The legend matches the brushes used below: while a scan is pending, an open door
            // means remove then scan, and a closed door still needs its scan.
            if (mWaitingForTagScan)
            {
                legendItems = new List<LegendItem>
                {
                    new(mDoorOpenAndNotScannedBrush, GUIStrings.RemoveTool + ". 🠊 " + GUIStrings.ScanTag),
                    new(mDoorOpenBrush, GUIStrings.CloseDoor),
                    new(mDoorClosedAndNotScannedBrush, GUIStrings.ScanTag),
                };
            }
            else
            {
                legendItems = new List<LegendItem>
                {
                    new(mDoorOpenBrush, GUIStrings.RemoveTool + ". 🠊 " + GUIStrings.CloseDoor),
                    new(mDoorClosedBrush, GUIStrings.Complete),
                };
            }

            // Reset on every access pass, so a completion from an earlier pass cannot end this one
            // early.
            mOpenDoorsCompleted = false;

            // Doors are opened only from the completion callback of the blinking-LED command,
            // after it has finished.
            DoorOperations.SetLeds
            (
                mInfo,
                mDoorAddressesToOpen,
                LedStatesDralaNix.AmberFastBlink,
                LedStatesDralaNix.AmberFastBlink,
                () =>
                {
                    mDoorMonitor = DoorOperations.OpenDoorsAndMonitor
                    (
                        mInfo: mInfo,
                        doorAddresses: mDoorAddressesToOpen,
                        waitMessage: waitMessage,
                        callback: (update, doorHighlighter) =>
                        {
                            HandleUserReportedDoorCondition(update.UserReportedError, doorHighlighter);

                            bool doorButtonSelectorsUpdated = false;
                            
                            if (update.OpenDoors != null)
                            {
                                // Blocks the callback thread until each door's LED command reports
                                // completion, so LED commands go out one door at a time.
                                using var resetEvent = new ManualResetEvent(false);

                                foreach (int address in mDoorAddressesToOpen)
                                {
                                    Brush backgroundBrush;
                                    LedStatesDralaNix led;
                                    
                                    if (update.OpenDoors.Contains(address))
                                    {
                                        backgroundBrush = mWaitingForTagScan
                                            ? mDoorOpenAndNotScannedBrush
                                            : mDoorOpenBrush;
                                        
                                        led = LedStatesDralaNix.AmberFastBlink;

                                        // The seen-open set is shared under
                                        // mDoorsReportedOpenLock, and the Contains check stores
                                        // each address once, so its count can be compared with the
                                        // number of doors.
                                        lock (mDoorsReportedOpenLock)
                                        {
                                            if (!mDoorsReportedOpenAtLeastOnce.Contains(address))
                                            {
                                                mDoorsReportedOpenAtLeastOnce.Add(address);
                                            }
                                        }
                                    }
                                    else if (mWaitingForTagScan)
                                    {
                                        // play the tag scan warning message once
                                        if (!mTagScanWarningPlayed)
                                        {
                                            mTagScanWarningPlayed = true;

                                            mInfo.EventManager
                                                .GetEvent<SoundRequestEvent>()
                                                .Publish(new SoundInfo(SoundFiles.None, GUIStrings.ScanTag));
                                        }
                                        
                                        // A closed door with a pending scan keeps the scan-needed
                                        // colors, but its LED turns solid green.
                                        backgroundBrush = mDoorClosedAndNotScannedBrush;
                                        
                                        led = LedStatesDralaNix.GreenSolid;
                                    }
                                    else
                                    {
                                        backgroundBrush = mDoorClosedBrush;
                                        
                                        led = LedStatesDralaNix.GreenSolid;
                                    }

                                    // Records whether any button brush actually changed, so the
                                    // grouped selectors are refreshed at most once per update and
                                    // only when needed.
                                    doorButtonSelectorsUpdated |= doorHighlighter.SetDoorBackgroundBrush(address, backgroundBrush);

                                    DoorOperations.SetLeds
                                    (
                                        mInfo,
                                        address,
                                        led,
                                        led,
                                        () =>
                                        {
                                            resetEvent.Set();
                                        }
                                    );
                                    resetEvent.WaitOne();
                                    resetEvent.Reset();
                                }
                                
                                // Worked example with one door at address 5. An update with
                                // OpenDoors {5} records 5 and, further down, sets
                                // mOpenDoorsCompleted; a later update with an empty OpenDoors then
                                // passes this test and ends the stage. An empty update before the
                                // door opens does not, because the flag is still false. The test
                                // runs before the flag is updated, so completion needs a later
                                // update.
                                if (update.OpenDoors.Count == 0 && mOpenDoorsCompleted && !mWaitingForTagScan)
                                {
                                    RemoveIssuedToolsFromUnopenedDoors();

                                    UnsubscribeFromProcessedScanEvent();

                                    NextTask(closeDoors: true);

                                    // The only path that returns false; every other update returns
                                    // true.
                                    return false;
                                }

                                if (!mOpenDoorsCompleted)
                                {
                                    lock (mDoorsReportedOpenLock)
                                    {
                                        // A reported door-open failure also counts as completion,
                                        // so a door that never opens does not keep the stage
                                        // waiting on it.
                                        if (mDoorsReportedOpenAtLeastOnce.Count == mDoorAddressesToOpen.Count
                                            || mDoorOpenFailureReported)
                                        {
                                            mOpenDoorsCompleted = true;
                                        }
                                    }
                                }
                            }
                            
                            // Called on every update, including those whose OpenDoors is null.
                            doorHighlighter.CheckForAutoSelectedGroupUpdate(update.OpenDoors);

                            if (doorButtonSelectorsUpdated)
                            {
                                doorHighlighter.ContentVM?.UpdateGroupedButtonSelectors();
                            }

                            return true;
                        },
                        alertedFailureCodes: selectableErrors,
                        legendItems: legendItems
                    );
                }
            );
        }

        /// <summary>
        /// Receives each update's user-reported error from the monitor callback; None and the
        /// unlisted reasons lead to no action.
        /// </summary>
        private void HandleUserReportedDoorCondition(FxDoorOperationCancelReasons reportedCondition, ItemHighlighterVM displayVM)
        {
            switch (reportedCondition)
            {
                case FxDoorOperationCancelReasons.UnableToRemoveTool:
                    // Reopens the doors. Any non-None error reported during that operation is
                    // written into the running monitor's UserErrorReporter and is not handled
                    // here.
                    DoorOperations.OpenDoors
                    (
                        mInfo,
                        mDoorAddressesToOpen,
                        userReportedErrorCallback: u =>
                        {
                            if (u.UserReportedError != FxDoorOperationCancelReasons.None)
                            {
                                mDoorMonitor.UserErrorReporter.UserError = u.UserReportedError;
                            }
                        }
                    );
                    break;
                case FxDoorOperationCancelReasons.MechanicalFailure:
                    RecordDoorCondition(ConditionCodes.LockerHubMechanicalDoorOpenFailure);
                    break;
                case FxDoorOperationCancelReasons.ElectricalFailure:
                    RecordDoorCondition(ConditionCodes.LockerHubElectricalDoorOpenFailure);
                    break;
                // Marks the failure so the completion check treats the open phase as done, and
                // drops the pending scan so closed doors can end the stage.
                case FxDoorOperationCancelReasons.DoorDidNotOpenCorrectly:
                    mDoorOpenFailureReported = true;
                    mWaitingForTagScan = false;
                    break;
                // The tools in progress are locked out with the door-open-failed reason and
                // dropped, the completion flag and pending scan are reset, and the user is told to
                // return the tool. The doors are then reopened through the UnableToRemoveTool
                // case.
                case FxDoorOperationCancelReasons.MoreThanOneToolRemoved:
                    UnsubscribeFromProcessedScanEvent();
                    mCurrentlyProcessingTools.ForEach
                    (
                        t => t.ActivateStatus
                        (
                            ToolStatuses.StatusIssueLockout,
                            mInfo.CurrentEmployee,
                            statusLogReasonId: StatusLogReasons.LockoutDoorOpenFailed
                        )
                    );
                    mOpenDoorsCompleted = false;
                    mWaitingForTagScan = false;
                    mCurrentlyProcessingTools.Clear();
                    displayVM.UpdateUserInstructions(GUIStrings.ReturnToolAndCloseDoor);
                    HandleUserReportedDoorCondition(FxDoorOperationCancelReasons.UnableToRemoveTool, displayVM);
                    break;
                // Acts only while a scan is pending. Unlike MoreThanOneToolRemoved, it leaves
                // mCurrentlyProcessingTools and mOpenDoorsCompleted unchanged.
                case FxDoorOperationCancelReasons.TagNotScanned:

                    // we get this if they opened the door, but did not remove a tool
                    if (mWaitingForTagScan)
                    {
                        UnsubscribeFromProcessedScanEvent();
                        mCurrentlyProcessingTools.ForEach
                        (
                            t => t.ActivateStatus
                            (
                                ToolStatuses.StatusIssueLockout,
                                mInfo.CurrentEmployee,
                                statusLogReasonId: StatusLogReasons.LockoutDoorOpenFailed
                            )
                        );
                        mWaitingForTagScan = false;
                    }

                    break;
                case FxDoorOperationCancelReasons.DoorFailedToClose:
                case FxDoorOperationCancelReasons.DoorSecurallyLatched:
                case FxDoorOperationCancelReasons.ContainerDoorNotSelected:
                case FxDoorOperationCancelReasons.ContainerDoorSelectedForKitBin:
                case FxDoorOperationCancelReasons.None:
                default:
                    break;
            }

            // Hardware failures are accepted only when no tag scan is pending; otherwise the user
            // is told to finish the scan first, and the report is dropped.
            void RecordDoorCondition(ConditionCodes condition)
            {
                if (!mWaitingForTagScan) // "not scanned" is invalid selection if we're waiting for scan
                {
                    mDoorCondition = condition;

                    // The monitor is cancelled before the message appears. The stage goes on only
                    // when the user closes it, which removes the tools behind unopened doors and
                    // moves on with the doors closed.
                    mDoorMonitor.Cancel();

                    new MessageOverlayVM
                    (
                        GUIStrings.LockerHubIssueHardwareError,
                        mInfo,
                        () =>
                        {
                            RemoveIssuedToolsFromUnopenedDoors();
                            NextTask(closeDoors: true);
                        }
                    ).Launch();
                }
                else
                {
                    new MessageOverlayVM
                    (
                        GUIStrings.FinishRequiredScanBeforeErrorReport,
                        mInfo,
                        timeoutSeconds: 10
                    ).Launch();
                }
            }
        }
        
        /// <summary>
        /// The same three reasons are offered for every compartment; the address is not used.
        /// </summary>
        protected override List<FxDoorOperationCancelReasons> GetRemoveToolsFromBinWithStatusScreenSupportedUserErrors(int compartmentAddress)
        {
            return new List<FxDoorOperationCancelReasons>
            {
                FxDoorOperationCancelReasons.UnableToRemoveTool,
                FxDoorOperationCancelReasons.MechanicalFailure,
                FxDoorOperationCancelReasons.ElectricalFailure
            };
        }
    }
}
