/*
 * Runs a locker-hub tool issue as an ordered list of steps. Each step ends by calling NextTask:
 * choose tools, choose a work location once, take the next batch, open and watch its compartment
 * doors, commit the issue, then show a summary, clean up and pass on any stored door condition.
 * Selected tools wait in mSelectedToolsForIssue until DetermineToolsToProcessNext moves a batch
 * into mCurrentlyProcessingTools. With issue tag scanning on, each tagged tool is its own batch
 * and cannot finish until its tag is scanned. The step list is rebuilt to repeat the cycle when
 * tools remain after a commit or a compartment is scanned on the summary. Scan events arrive on a
 * background thread and share state with the door-monitor callback, so door bookkeeping and scan
 * handling each take their own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.CommandsAutoCrib;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.Devices;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.ToolCrib;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Devices;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Issue
   {
   public class ToolIssueStateManager : AbstractToolReturnWorkFlow
      {
      #region Constructor

      /// <summary>
      /// Reads the tag-scan and summary-scan options once from the device configuration. It also
      /// loads four door brushes from application resources, so a door's colour shows both open or
      /// closed and whether a tag scan is still owed.
      /// </summary>
      public ToolIssueStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache,
                                   List<ToolDisplay>? preSelectedTools = null)
       : base(info)
         {
         mPreselectedIssueTools = preSelectedTools;

         mToolDisplayCache = toolDisplayCache;
         mToolList = new DelayedCommitToolDisplayListVM(mInfo, mInfo.SessionEmployee, mInfo.DeviceLocation.Id);

         mForceIssueTagScan = mInfo.DeviceConfig.ToolConfirms.HasFlag(ToolConfirmOptions.IssueScan);
         mAllowSummaryScan = mInfo.DeviceConfig.ToolScanActions.HasFlag(ToolScanActionOptions.SummaryScan);
         Color alert = (Color)Application.Current.FindResource("StdAlertColor");
         Color warning = (Color)Application.Current.FindResource("StdWarningColor");
         mDoorOpenAndNotScannedBrush = FxLockerVM.GetBrush((alert, warning));
         mDoorClosedAndNotScannedBrush = FxLockerVM.GetBrush((alert, alert));
         mDoorOpenBrush = (Brush)Application.Current.FindResource("StdWarningBrush");
         mDoorClosedBrush = (Brush)Application.Current.FindResource("StdOkayBrush");
         }

      #endregion

      #region Fields and Properties

      private readonly ToolDisplayCache mToolDisplayCache;
      private readonly DelayedCommitToolDisplayListVM mToolList;
      /// <summary>
      /// Tools to select without showing the picker; a compartment scan on the summary screen
      /// replaces this list.
      /// </summary>
      private List<ToolDisplay>? mPreselectedIssueTools;
      /// <summary>
      /// The batch whose doors are being opened; before commit it is trimmed to the doors that were
      /// actually seen open.
      /// </summary>
      private List<ToolDisplay>? mCurrentlyProcessingTools;
      /// <summary>
      /// Ordered selection not yet moved into a batch; null when nothing is left.
      /// </summary>
      private List<ToolDisplay>? mSelectedToolsForIssue;
      private readonly bool mForceIssueTagScan;
      private readonly bool mAllowSummaryScan;
      /// <summary>
      /// Set after the first successful location choice, so later batches in the same session reuse
      /// that location.
      /// </summary>
      private bool mWorkLocationSelected;
      private readonly Brush mDoorOpenBrush;
      private readonly Brush mDoorClosedBrush;
      private readonly Brush mDoorOpenAndNotScannedBrush;
      private readonly Brush mDoorClosedAndNotScannedBrush;
      private List<int>? mDoorAddressesToOpen;
      /// <summary>
      /// Doors seen open in at least one monitor update; read and written under
      /// mDoorsReportedOpenLock because the monitor callback and the unopened-door cleanup both use
      /// it.
      /// </summary>
      private List<int>? mDoorsReportedOpenAtLeastOnce;
      /// <summary>
      /// Collects commit updates across every batch for the summary screen and the receipt check.
      /// </summary>
      private List<WcfToolChangeUpdate> mUpdateList = new List<WcfToolChangeUpdate>();
      private List<ToolDisplay> mIssuedCompleteTools = new List<ToolDisplay>();
      /// <summary>
      /// Set by a user cancel so the batch can complete even if some doors never opened.
      /// </summary>
      private bool mDoorOpenFailureReported;
      private DoorMonitor? mDoorMonitor;
      /// <summary>
      /// Condition stored by a user hardware report; it is handed on by ReportPendingHardwareError
      /// and disables the declare-empty option unless it equals Success.
      /// </summary>
      private ConditionCodes mDoorCondition;
      private readonly object mDoorsReportedOpenLock = new object();
      /// <summary>
      /// Volatile because the background scan handler clears it while the door-monitor callback
      /// reads it.
      /// </summary>
      private volatile bool mWaitingForTagScan;
      private bool mTagScanWarningPlayed;
      /// <summary>
      /// Id of the tool whose tag scan is awaited, or -1; UnsubscribeFromProcessedScanEvent only
      /// unsubscribes while this is above zero.
      /// </summary>
      private int mExpectedTagId = -1;
      private bool mOpenDoorsCompleted;
      private readonly object mScanLock = new object();
      private ToolDisplayWithOptionsVM? mIncorrectTagOverlay;

      #endregion

      #region Methods

      /// <summary>
      /// Order matters: HandleToolIssue runs after RemoveToolsFromBin, so only tools whose doors
      /// opened get committed. Rebuilding this list repeats the cycle.
      /// </summary>
      protected override List<Action> MakeTaskList()
         {
         return new List<Action>
                {
                SelectToolsForIssue, SelectWorkLocation, DetermineToolsToProcessNext, RemoveToolsFromBin,
                HandleToolIssue, ShowSummary, CleanUp, ReportPendingHardwareError
                };
         }

      /// <summary>
      /// Failure handler for the guarded steps. It drops any selection and batch, then tidies up.
      /// The finally block advances with a general exception condition even if cleanup throws.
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
         ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolIssueStateManager_SelectToolsForIssue, mInfo, () =>
         {
         // On a rebuilt step list the remaining selection is already known, so the picker is
         // skipped.
         if (mSelectedToolsForIssue?.Count > 0)
            {
            // Complete this step
            NextTask();
            return;
            }

         List<ToolDisplay> possibleToolSelectionList = GetListOfCandidatesForIssue();

         List<ToolDisplay>? preselectedList = null;
         if (mPreselectedIssueTools?.Count > 0)
            {
            // First select is usually the one that triggered a call to this method (e.g. user scan)
            preselectedList = new List<ToolDisplay>();
            // Preselected tools are matched by Id against the unissued candidates and moved out of
            // that list. A preselected tool that is already issued or has no compartment is
            // silently dropped.
            foreach (ToolDisplay preselect in mPreselectedIssueTools)
               {
               ToolDisplay? tool = possibleToolSelectionList.FirstOrDefault(c => c.Id == preselect.Id);
               if (tool != null)
                  {
                  preselectedList.Add(tool);
                  possibleToolSelectionList.Remove(tool);
                  }
               }

            // Preselection skips the picker. If the lockout check takes its second callback, the
            // preselection is cleared and mSelectedToolsForIssue stays null, so every later issue
            // step finds nothing to do.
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

         string message = $"Showing user {possibleToolSelectionList.Count} options for issue with {preselectedList?.Count.ToString() ?? "0"} preselected";
         Log.Write(message);

         // Picker path: whatever the user confirms, including nothing, becomes the selection
         // before moving on.
         new IssueToolSelectVM(mInfo, possibleToolSelectionList, preselectedList, mToolList.Tools.ToList(), true,
                               t =>
                               {
                               Log.Write($"User selected {t?.Count.ToString() ?? "0"} tools for issue");
                               AssignSelectedIssuedTools(t);
                               NextTask();
                               }, 15).Launch();

         }, TaskLaunchExceptionHandler);
         }

      /// <summary>
      /// Example with tag scanning on: compartments 7 (untagged), 2 (tagged), 5 (tagged) and 1
      /// (untagged) are ordered 2, 5, 1, 7. With it off they are ordered 1, 2, 5, 7. An empty or
      /// null pick leaves no selection.
      /// </summary>
      private void AssignSelectedIssuedTools(List<ToolDisplay>? selectedTools)
         {
         if (selectedTools?.Count > 0)
            {
            if (mForceIssueTagScan)
               {
               // Tools with a tag are processed first
               mSelectedToolsForIssue = selectedTools
                                       .OrderByDescending(t => t.ToolInfo.Tag is not null) // Tagged tools first (true sorts first)
                                       .ThenBy(t => t.CompartmentInfo.CompartmentNumber)
                                       .ToList();
               }
            else
               {
               mSelectedToolsForIssue = selectedTools.OrderBy(t => t.CompartmentInfo.CompartmentNumber).ToList();
               }
            }
         else
            {
            mSelectedToolsForIssue = null;
            }
         }

      /// <summary>
      /// Continuing the example: the batches become [2], then [5], then [1, 7]. Each tagged tool is
      /// taken alone, and the first untagged tool takes the whole remainder.
      /// </summary>
      private void DetermineToolsToProcessNext()
         {
         if (mSelectedToolsForIssue?.Count > 0)
            {
            if (mForceIssueTagScan && mSelectedToolsForIssue[0].ToolInfo.Tag is not null)
               {
               // A tool with a tag is processed on its own
               mCurrentlyProcessingTools = new List<ToolDisplay> { mSelectedToolsForIssue[0] };
               mSelectedToolsForIssue.RemoveAt(0);
               }
            else
               {
               mCurrentlyProcessingTools = mSelectedToolsForIssue;
               mSelectedToolsForIssue = null;
               }
            }
         else
            {
            mCurrentlyProcessingTools = null;
            }

         NextTask();
         }

      private void SelectWorkLocation()
         {
         ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolIssueStateManager_SelectWorkLocation, mInfo, () =>
         {
         // Runs only when there is a selection and no location has been chosen yet this session.
         if (mSelectedToolsForIssue != null && !mWorkLocationSelected)
            {
            new WorkLocationSelectManager(mInfo, mInfo.DeviceLocation.Id, mInfo.CurrentEmployee, mInfo.EventInfo.DeviceParentLocationId,
                                          (employee, workLocationParentId, workLocation, locationGeneric, workOrder) =>
                                          {
                                          // A null employee is treated as a failed choice and
                                          // advances with a general exception condition.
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

      /// <summary>
      /// Marks each tool in the batch as issued to the session employee and updates its children.
      /// It then commits the whole tool list, and OnTransactionProcessCompleted takes over.
      /// </summary>
      private void HandleToolIssue()
         {
         ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolIssueStateManager_HandleToolIssue, mInfo, () =>
         {
         if (mCurrentlyProcessingTools != null)
            {
            foreach (ToolDisplay tool in mCurrentlyProcessingTools)
               {
               tool.IssueOne(mInfo.SessionEmployee, mInfo.EventInfo);
               mToolList.HandleChildrenWhenParentChanges(tool);
               }

            Log.Write("Issuing tools (ID/DOOR): " + string.Join(",", mCurrentlyProcessingTools.Select(it => $"{it.Id}/{it.CompartmentInfo?.CompartmentNumber}")));
            new ToolCribTransactionCommitProcess(mToolList.Tools.ToList(), new List<IToolDisplay>(0), mInfo, mInfo.DeviceLocation.Id,
                                                 mInfo.SessionEmployee, mInfo.DeviceConfig).Start(OnTransactionProcessCompleted);
            }
         else
            {
            NextTask();
            }
         }, TaskLaunchExceptionHandler);
         }

      /// <summary>
      /// Updates and the batch's tools are recorded only when the commit returned an update list.
      /// The batch tools feed the receipt.
      /// </summary>
      private void OnTransactionProcessCompleted(CommitProcessResults results)
         {
         if (results?.UpdateList != null)
            {
            mUpdateList.AddRange(results.UpdateList);
            mIssuedCompleteTools.AddRange(mCurrentlyProcessingTools!);
            }

         mToolList.ReloadAllChangedTools();
         // Selected tools still waiting for a batch cause the step list to be rebuilt before
         // advancing.
         if (mSelectedToolsForIssue?.Count > 0)
            {
            AlterTaskList(MakeTaskList()); // More tools to process
            }

         NextTask(results.Result);
         }

      private void RemoveToolsFromBin()
         {
         ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolIssueStateManager_RemoveToolsFromBin, mInfo, () =>
         {
         if (mCurrentlyProcessingTools == null)
            {
            NextTask();
            return;
            }

         // Allows one "scan tag" warning sound for each new batch.
         mTagScanWarningPlayed = false;
         List<FxDoorOperationCancelReasons> selectableErrors = new List<FxDoorOperationCancelReasons>
                                                               {
                                                               FxDoorOperationCancelReasons.ReportedDoorOpenFailure,
                                                               FxDoorOperationCancelReasons.UserReportedCableIssue,
                                                               FxDoorOperationCancelReasons.UserReportedOther
                                                               };
         string waitMessage = $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}.";
         List<LegendItem> process;
         // Tag path: expects the batch's single tool to be scanned before the door may complete.
         // It adds cancel reasons that only apply to a tag wait.
         if (mForceIssueTagScan && mCurrentlyProcessingTools[0].ToolInfo.Tag != null)
            {
            // Ensure no event handler from previous scans are still intercepting scans
            UnsubscribeFromProcessedScanEvent();
            // The wait flag and expected Id are set before subscribing, so a scan arriving right
            // away is checked against this tool.
            mWaitingForTagScan = true;
            mExpectedTagId = mCurrentlyProcessingTools[0].Id;
            mInfo.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnProcessedScanEvent, ThreadOption.BackgroundThread, true);
            process = new List<LegendItem>
                      {
                      new LegendItem(mDoorOpenAndNotScannedBrush, $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.ScanTag}", false),
                      new LegendItem(mDoorOpenBrush, GUIStrings.CloseDoor, false),
                      new LegendItem(mDoorClosedAndNotScannedBrush, GUIStrings.ScanTag, false)
                      };
            waitMessage = $"{GUIStrings.RemoveTool}.  🠊 {GUIStrings.ScanTag}. 🠊 {GUIStrings.CloseDoor}.";
            selectableErrors.Add(FxDoorOperationCancelReasons.UserRequestedCorrectToolToBePlaced);
            selectableErrors.Add(FxDoorOperationCancelReasons.UserReportedPre2013HGFault);
            }
         else
            {
            mExpectedTagId = -1;
            mWaitingForTagScan = false;
            process = new List<LegendItem>
                      {
                      new LegendItem(mDoorOpenBrush, $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}", false),
                      new LegendItem(mDoorClosedBrush, GUIStrings.Complete, false)
                      };
            waitMessage = $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}.";
            }

         // Resets per-batch door state; the door list is the batch's compartment numbers, which
         // the opened-door check later compares against.
         mDoorOpenFailureReported = false;
         mDoorAddressesToOpen = mCurrentlyProcessingTools.Select(it => it.CompartmentInfo!.CompartmentNumber).ToList();
         lock (mDoorsReportedOpenLock)
            {
            mDoorsReportedOpenAtLeastOnce = new List<int>();
            }

         Log.Write("About to open doors: " + string.Join(",", mDoorAddressesToOpen));
         mOpenDoorsCompleted = false;
         // Door LEDs are set to amber fast blink first, and the doors are opened and monitored
         // only once that LED call completes.
         DoorOperations.SetLeds(mInfo, mDoorAddressesToOpen, LedStatesAutoCrib.AmberFastBlink, LedStatesAutoCrib.AmberFastBlink, () =>
         {
         mDoorMonitor = DoorOperations.OpenDoorsAndMonitor(mInfo, mDoorAddressesToOpen, waitMessage, (update, doorHighlighter) =>
         {
         // Any cancel reason the user picked is handled before the door states in this update.
         HandleUserReportedDoorCondition(update.UserReportedError, doorHighlighter);
         if (update.OpenDoors != null)
            {
            using ManualResetEvent resetEvent = new ManualResetEvent(false);
            // For each door in the batch, colour and LED follow its state. Open means amber and is
            // recorded as seen open. Closed means green, using the "not scanned" brush while a tag
            // scan is owed.
            foreach (int door in mDoorAddressesToOpen)
               {
               Brush brush;
               LedStatesAutoCrib led;
               if (update.OpenDoors.Contains(door))
                  {
                  brush = mWaitingForTagScan ? mDoorOpenAndNotScannedBrush : mDoorOpenBrush;
                  led = LedStatesAutoCrib.AmberFastBlink;
                  lock (mDoorsReportedOpenLock)
                     {
                     if (!mDoorsReportedOpenAtLeastOnce.Contains(door))
                        {
                        mDoorsReportedOpenAtLeastOnce.Add(door);
                        }
                     }
                  }
               else
                  {
                  // The first closed door seen while a scan is still owed plays one warning sound;
                  // an incorrect scan re-arms it.
                  if (mWaitingForTagScan && !mTagScanWarningPlayed)
                     {
                     mTagScanWarningPlayed = true;
                     mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.ScanTag));
                     }

                  brush = mWaitingForTagScan ? mDoorClosedAndNotScannedBrush : mDoorClosedBrush;
                  led = LedStatesAutoCrib.GreenSolid;
                  }

               doorHighlighter.SetDoorBackgroundBrush(door, brush);
               // Waits for each LED call to finish before the next door, so LED commands go out
               // one at a time. Reset re-arms the event, otherwise the next WaitOne would return
               // at once.
               DoorOperations.SetLeds(mInfo, door, led, led, () =>
               {
               resetEvent.Set();
               });
               resetEvent.WaitOne();
               resetEvent.Reset();
               }

            // Example with doors 3 and 5: updates {3}, then {3, 5} mark both as seen and set
            // mOpenDoorsCompleted. A later {} with no scan owed trims the batch and advances. This
            // is the only path that returns false.
            if (update.OpenDoors.Count == 0 && mOpenDoorsCompleted && !mWaitingForTagScan)
               {
               // All doors are closed again: drop tools from doors that were never opened and commit
               RemoveIssuedToolsFromUnopenedDoors();
               UnsubscribeFromProcessedScanEvent();
               NextTask();
               return false;
               }

            // Doors count as done once every one has been seen open, or once the user cancelled.
            // The check runs after the close check, so completion takes effect from the next
            // update.
            if (!mOpenDoorsCompleted)
               {
               lock (mDoorsReportedOpenLock)
                  {
                  if (mDoorsReportedOpenAtLeastOnce.Count == mDoorAddressesToOpen.Count || mDoorOpenFailureReported)
                     {
                     mOpenDoorsCompleted = true;
                     }
                  }
               }
            }

         return true;
         }, selectableErrors, process);
         }, LedStatesAutoCrib.Off, LedStatesAutoCrib.Off);
         }, TaskLaunchExceptionHandler);
         }

      /// <summary>
      /// Keyed on mExpectedTagId, so calling it twice, or when no tag wait started, does nothing.
      /// </summary>
      private void UnsubscribeFromProcessedScanEvent()
         {
         if (mExpectedTagId > 0)
            {
            mExpectedTagId = -1;
            mInfo.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedScanEvent);
            }
         }

      /// <summary>
      /// Shares mScanLock with the summary scan handler.
      /// </summary>
      private void OnProcessedScanEvent(UserScanData processedData)
         {
         lock (mScanLock)
            {
            // Any incorrect-tool overlay from an earlier scan is dismissed first, whatever this
            // scan holds.
            mIncorrectTagOverlay?.HardCancel();
            mIncorrectTagOverlay = null;
            if (mExpectedTagId > 0)
               {
               // Have reason to expect a tag had to be scanned
               if (processedData is BarCodeScanData<ToolDisplay> toolScan)
                  {
                  ToolDisplay? tool = toolScan.Item;
                  if (tool != null)
                     {
                     // A valid Tool was scanned
                     if (tool.Id == mExpectedTagId)
                        {
                        // Tool was expected
                        mWaitingForTagScan = false;
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.ExpectedToolScanned));
                        // The expected tool's missing-tool status display is cleared, if present.
                        ToolDisplay? expectedTool = mCurrentlyProcessingTools!.FirstOrDefault(t => t.Id == mExpectedTagId);
                        if (expectedTool != null)
                           {
                           ToolStatusDisplay? toolStatus = expectedTool.GetToolStatusDisplay(ToolStatuses.ToolMissing);
                           toolStatus?.Clear();
                           }

                        return;
                        }

                     // Actual tool scanned was not expected
                     mWaitingForTagScan = true;
                     mTagScanWarningPlayed = false;
                     mIncorrectTagOverlay = new ToolDisplayWithOptionsVM(GUIStrings.IncorrectToolScanned, null, mInfo, tool,
                                                                         new List<ScreenObjectSelectorDisplay>
                                                                         {
                                                                         new ScreenObjectSelectorDisplay(GUIStrings.OK, () => { }, mInfo)
                                                                         });
                     mIncorrectTagOverlay.Launch();
                     mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.IncorrectToolScanned));
                     return;
                     }

                  // A tool scan with no tool, or any other kind of scan, only plays the
                  // unrecognized sound and leaves the wait unchanged.
                  mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.UnrecognizedToolScanned));
                  }
               else
                  {
                  mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.UnrecognizedToolScanned));
                  }
               }
            }
         }

      /// <summary>
      /// Keeps only batch tools whose compartment is in the seen-open list. Example: batch doors 3
      /// and 5, only 3 seen open, so only the tool in 3 is committed.
      /// </summary>
      private void RemoveIssuedToolsFromUnopenedDoors()
         {
         Log.Write("Checking for requested issue tools from doors that were never opened");
         lock (mDoorsReportedOpenLock)
            {
            List<ToolDisplay> cleanUp = mCurrentlyProcessingTools!
                                       .Where(it => mDoorsReportedOpenAtLeastOnce.Contains(it.CompartmentInfo!.CompartmentNumber)).ToList();
            mCurrentlyProcessingTools = cleanUp;
            }

         Log.Write($"Issued tool count now {mCurrentlyProcessingTools.Count}");
         }

      /// <summary>
      /// Called on every monitor update; a reason with no case here, such as NoCancel, changes
      /// nothing.
      /// </summary>
      private void HandleUserReportedDoorCondition(FxDoorOperationCancelReasons reportedCondition, ItemHighlighterVM displayVM)
         {
         switch (reportedCondition)
            {
            case FxDoorOperationCancelReasons.ReportedDoorOpenFailure:
               // Reopens the batch's doors; any new reason the user picks during that is passed to
               // the running monitor's error reporter.
               DoorOperations.OpenDoors(mInfo, mDoorAddressesToOpen, u =>
               {
               if (u.UserReportedError != FxDoorOperationCancelReasons.NoCancel)
                  {
                  mDoorMonitor!.UserErrorReporter.UserError = u.UserReportedError;
                  }
               });
               break;

            case FxDoorOperationCancelReasons.UserReportedCableIssue:
               RecordDoorCondition(ConditionCodes.UserIndicatedCableIssue);
               break;

            case FxDoorOperationCancelReasons.UserReportedOther:
               RecordDoorCondition(ConditionCodes.HardwareError);
               break;

            // Lets the done check pass without all doors opening and stops the tag wait. Unopened
            // doors are then dropped from the batch once all doors are closed.
            case FxDoorOperationCancelReasons.Cancel:
               mDoorOpenFailureReported = true;
               mWaitingForTagScan = false;
               break;

            // Marks every batch tool missing and empties the batch, so HandleToolIssue issues none
            // of them. It then asks for the tool back and reopens the doors.
            case FxDoorOperationCancelReasons.UserReportedPre2013HGFault:
               UnsubscribeFromProcessedScanEvent();
               mCurrentlyProcessingTools!.ForEach(t => t.ActivateStatus(ToolStatuses.ToolMissing, mInfo.CurrentEmployee, null, StatusLogReasons.UserReported));
               mOpenDoorsCompleted = false;
               mWaitingForTagScan = false;
               mCurrentlyProcessingTools.Clear();
               displayVM.UpdateUserInstructions(GUIStrings.ReturnToolAndCloseDoor);
               HandleUserReportedDoorCondition(FxDoorOperationCancelReasons.ReportedDoorOpenFailure, displayVM);
               break;

            // Acts only during a tag wait: stops listening for scans, marks the batch tools
            // missing and ends the wait, so closing the door completes the step.
            case FxDoorOperationCancelReasons.UserRequestedCorrectToolToBePlaced:
               if (mWaitingForTagScan)
                  {
                  UnsubscribeFromProcessedScanEvent();
                  mCurrentlyProcessingTools!.ForEach(t => t.ActivateStatus(ToolStatuses.ToolMissing, mInfo.CurrentEmployee, null, StatusLogReasons.UserReported));
                  mWaitingForTagScan = false;
                  }
               break;
            }

         // Hardware reports are refused while a tag scan is owed. Otherwise the condition is
         // stored, monitoring is cancelled, and dismissing the message trims unopened doors and
         // advances.
         void RecordDoorCondition(ConditionCodes condition)
            {
            if (!mWaitingForTagScan)
               {
               mDoorCondition = condition;
               mDoorMonitor!.Cancel();
               new MessageOverlayVM(GUIStrings.LockerHubIssueHardwareError, mInfo, () =>
               {
               // Remove any tools that were not unlocked because they were yet to be opened
               RemoveIssuedToolsFromUnopenedDoors();
               NextTask();
               }).Launch();
               }
            else
               {
               new MessageOverlayVM(GUIStrings.FinishRequiredScanBeforeErrorReport, mInfo, null, 10).Launch();
               }
            }
         }

      /// <summary>
      /// Runs as a background task; the finally block advances even if building the summary throws.
      /// </summary>
      private void ShowSummary()
         {
         ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolIssueStateManager_ShowSummary, mInfo, () =>
         {
         try
            {
            Action? printReceiptCallback = null;
            if (ReceiptMaker.IsPrintSupported(mInfo.Printers, out string printerName))
               {
               printReceiptCallback = () => PrintToolIssueReceipt(printerName);
               }

            Func<UserScanData, bool>? scanCallback = null;
            if (mAllowSummaryScan)
               {
               scanCallback = HandleSummaryScan;
               }

            // With no commit updates there is nothing to print, so the receipt option is removed.
            mUpdateList ??= new List<WcfToolChangeUpdate>(0);
            if (mUpdateList.Count == 0)
               {
               printReceiptCallback = null;
               }

            // Counts all tools held by the current employee that are not managed out of the box,
            // not just tools from this session.
            int numberOfToolsIssued = mToolList.Tools.Count(t => t.IsIssuedForEmployee(mInfo.CurrentEmployee.Id) && !t.IsManagedOutOfBox);
            string userStatusText;
            Brush userStatusBackground;
            if (numberOfToolsIssued == 0)
               {
               userStatusText = "✓ " + GUIStrings.NoToolsIssuedToYou;
               userStatusBackground = (Brush)Application.Current.FindResource("StdOkayBrush");
               }
            else
               {
               userStatusText = $"{"🔧"} {numberOfToolsIssued} {GUIStrings.TotalIssuedToYou}";
               userStatusBackground = (Brush)Application.Current.FindResource("StdWarningBrush");
               }

            LaunchSummaryScreenAndWait(x =>
            {
            // Declare-empty is offered only when no hardware condition was recorded.
            Func<bool>? declareEmptyCallback = mDoorCondition == ConditionCodes.Success ? x.declareEmptyCallback : null;
            return SessionSummaryFactory.CreateToolIssueSessionSummaryVM(mUpdateList, mInfo, new List<IToolDisplay>(), 5,
                                                                         x.endingCallback, printReceiptCallback, declareEmptyCallback,
                                                                         scanCallback: scanCallback, customText: userStatusText, customTextBackground: userStatusBackground);
            });
            }
         finally
            {
            NextTask();
            }
         });
         }

      /// <summary>
      /// Cleanup errors are logged and the workflow still advances.
      /// </summary>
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
            NextTask();
            }
         }

      /// <summary>
      /// Disposes the tool list and clears the work-location data, so this must run after the
      /// summary is built. It also drops any overlay and scan subscription.
      /// </summary>
      private void CleanupTasks()
         {
         mIncorrectTagOverlay?.HardCancel();
         mIncorrectTagOverlay = null;
         mToolList?.Dispose();
         mInfo.EventInfo.UpdateWorkLocationData(null, null, null, null);
         UnsubscribeFromProcessedScanEvent();
         }

      /// <summary>
      /// Always advances with the stored door condition, which is set only by a user hardware
      /// report.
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
                                                      mIssuedCompleteTools);
         });
         }

      /// <summary>
      /// Unissued tools that have a compartment. A new list is built each call, so removing entries
      /// does not affect mToolList.
      /// </summary>
      private List<ToolDisplay> GetListOfCandidatesForIssue()
         {
         List<ToolDisplay> possibleToolSelectionList = mToolList!.Tools.Where(t => t.CompartmentInfo != null && !t.IsIssued).ToList();
         return possibleToolSelectionList;
         }

      /// <summary>
      /// Returns true only when the scanned tool compartment holds an unissued tool. That tool
      /// becomes the preselection and the steps are rebuilt.
      /// </summary>
      private bool HandleSummaryScan(UserScanData scanData)
         {
         lock (mScanLock)
            {
            if (scanData is BarCodeScanData<WcfCompartment> barCodeScanData)
               {
               WcfCompartment? compartment = barCodeScanData.Item;
               if (compartment != null)
                  {
                  // Valid Compartment Scanned
                  CompartmentTypes type = compartment.Type;
                  int? toolId = compartment.ToolID;
                  if (type == CompartmentTypes.Tool)
                     {
                     if (toolId != null)
                        {
                        ToolDisplay? preselect = GetListOfCandidatesForIssue().FirstOrDefault(c => c.Id == toolId.Value);
                        if (preselect != null)
                           {
                           mPreselectedIssueTools = new List<ToolDisplay> { preselect };
                           AlterTaskList(MakeTaskList());
                           return true;
                           }

                        // The compartment's tool is not among the candidates, which covers tools
                        // already issued.
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.ToolsIssuedPreviously));
                        }
                     else
                        {
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.ToolNotAssignedToCompartment));
                        }
                     }
                  else
                     {
                     // A scanned compartment that is not a tool compartment gets its own error
                     // sound and message.
                     mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error, GUIStrings.LockerHubAuditDropOffCompartmentMessage));
                     }
                  }
               }

            return false;
            }
         }

      #endregion
      }
   }
