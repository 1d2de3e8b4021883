/*
 * Runs the audit of one locker-hub compartment. It lights the compartment's door LED, opens the
 * door and watches it, then builds a queue of the audits that apply to the compartment's tool and
 * steps through them as the operator confirms each one or records an exception. The constructor
 * starts the door operation. Activate then sets up the optional tag-scan and verification prompts,
 * builds the queue and shows the first audit. Several callbacks share a set of flags: the door
 * monitor, the background-thread scan handler, the verification completion and the commands. Those
 * flags decide when CheckForCompletion lets the process end, call OnFinished and pass success or
 * failure to the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Audit;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.Verifications;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlSystem.EventLog.Events.Device;

namespace ToolControlDevice.Hardware.LockerHub.Audit {
    /// <summary>
    /// Uses the base class's tool editing (ToolChangeVM, IsChanged, SaveChangesCommandExecute) for
    /// the compartment's tool and adds the audit sequence and door handling on top of it.
    /// </summary>
    public class SingleCompartmentAuditVM : CommitToolOverlayVM {
        /// <summary>
        /// Id of the selected tool whose tag must be scanned. A value here also means the
        /// ProcessedScanEvent subscription was made, which is why OnFinished checks it before
        /// unsubscribing.
        /// </summary>
        private int? mTagConfirmExpectedToolId;
        /// <summary>
        /// True while the expected tag is still unscanned. While set, a door close reopens the door
        /// and completion is blocked.
        /// </summary>
        private bool mWaitingForTagConfirm;
        /// <summary>
        /// Serialises scan handling, because the scan subscription delivers on a background thread.
        /// </summary>
        private readonly object mScanProcessLock = new object();
        /// <summary>
        /// The "incorrect tool scanned" overlay now shown, if any. Each new scan hard-cancels it
        /// first, so at most one stays open.
        /// </summary>
        private ToolDisplayWithOptionsVM mIncorrectTagOverlay;

        /// <summary>
        /// Asks the locker hub state manager for this compartment's door LED state, which depends
        /// on the selected tool. Only in SetLeds' completion action does it open the door and start
        /// monitoring with OnDoorMonitorResult as the handler. The cast throws if HardwareLayer is
        /// not a LockerHubStateManager. It is used at construction and again whenever a close must
        /// be undone.
        /// </summary>
        private void OpenDoorAndMonitor() =>
            DoorOperations.SetLeds(
                mDeviceInfo,
                new List<(int, LedStatesDralaNix, LedStatesDralaNix)>
                {
                    ((LockerHubStateManager)mDeviceInfo.HardwareLayer).GetDoorLedState(
                        mTargetCompartment.Compartment.CompartmentNumber,
                        ToolChangeVM.SelectedToolDisplay,
                        true
                    )
                },
                () =>
                {
                    // Door monitoring reports every state change back through OnDoorMonitorResult,
                    // which drives the whole audit flow.
                    DoorOperations.OpenDoorAndMonitor(
                        mDeviceInfo,
                        mTargetCompartment.Module.Address,
                        mDiagnosticsHandler,
                        OnDoorMonitorResult
                    );
                }
            );

        /// <summary>
        /// True when the tool-change view has a selected tool. The tag and verification prompts run
        /// only in that case.
        /// </summary>
        public bool HasInventoryTool { get; }
        public string AltMessage { get; }

        private readonly IDeviceInfo mDeviceInfo;
        private readonly ToolAuditMatchChecker mToolAuditMatchChecker;
        /// <summary>
        /// Receives true only when the audit ends with no cancel and no hardware error. It receives
        /// false on either of those, and on any exception in the door handler.
        /// </summary>
        private readonly Action<bool> mCallback;
        /// <summary>
        /// Filtered copy of mAuditList, built in Activate. GetNextAudit consumes it one audit at a
        /// time.
        /// </summary>
        private Queue<AuditScreenObject> mAuditQueue;
        /// <summary>
        /// Every audit handed in. It is searched for confirmation flags and filtered into
        /// mAuditQueue.
        /// </summary>
        private readonly List<AuditScreenObject> mAuditList;
        /// <summary>
        /// Limited to the six cancel reasons listed in the constructor. It is passed to door
        /// monitoring and opened by DiagnosticsCommand.
        /// </summary>
        private readonly FxUserErrorReportingVM mDiagnosticsHandler;
        /// <summary>
        /// Guards CheckForCompletion, which several callbacks can reach.
        /// </summary>
        private readonly object mResultsLock = new object();

        /// <summary>
        /// Null when no audit is pending, either because the queue ran out or because the operator
        /// cancelled.
        /// </summary>
        private AuditScreenObject mCurrentAudit;
        private bool mDoorClosed;
        private bool mCancelling;
        private bool mHardwareError;
        /// <summary>
        /// Set by the first Confirm or Exception on the current audit, so a repeated press only
        /// advances and does not log a second event.
        /// </summary>
        private bool mCurrentAuditResponded;
        /// <summary>
        /// Makes the close-door or confirm audio prompt play once. An operator cancel with the door
        /// open resets it so the prompt can play again.
        /// </summary>
        private bool mFinishPromptAudioHasPlayed;
        /// <summary>
        /// When true, closing the door with no response auto-confirms the last audit.
        /// </summary>
        private bool mAssumeConfirmAllowed;
        private readonly CompartmentDisplay mTargetCompartment;

        /// <summary>
        /// Volatile because the verification completion callback writes it and CheckForCompletion
        /// reads it from another path.
        /// </summary>
        private volatile bool mVerificationPromptActive;

        public SingleCompartmentAuditVM(IDeviceInfo deviceInfo, CompartmentDisplay targetCompartment, List<AuditScreenObject> auditList,
            ToolAuditMatchChecker toolAuditMatchChecker, Action<bool> callback)
            : base(deviceInfo, deviceInfo.CurrentEmployee, targetCompartment.Compartment.ToolID) {
            mDeviceInfo = deviceInfo;
            mTargetCompartment = targetCompartment;
            mAuditList = auditList;
            mToolAuditMatchChecker = toolAuditMatchChecker;
            mCallback = callback;
            // Reads the ToolChangeVM that the base constructor set up from the compartment's
            // ToolID.
            HasInventoryTool = ToolChangeVM.SelectedToolDisplay != null;
            AltMessage = $"{GUIStrings.Compartment}: {targetCompartment.Compartment.CompartmentNumber}";
            // Only these cancel reasons can be reported by the operator. OnDoorMonitorResult has a
            // case for each, and anything else is logged as unexpected.
            mDiagnosticsHandler = new FxUserErrorReportingVM(deviceInfo, new List<FxDoorOperationCancelReasons> {
                FxDoorOperationCancelReasons.Jam, FxDoorOperationCancelReasons.OperatorCancel, FxDoorOperationCancelReasons.ForceActivation,
                FxDoorOperationCancelReasons.MagnetError, FxDoorOperationCancelReasons.NoLatchStatus, FxDoorOperationCancelReasons.MotionTimeout
            });
            // Confirm and Exception share this error location and feedback handler. Both can run
            // only with no unsaved tool edits and a current audit.
            ConfirmCommand = new ToolControlGUI.Shared.AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubAuditProcessQueue, HandlerType.Feedback, true) {
                CanExecuteDelegate = x => ConfirmCommandCanExecute(),
                ExecuteDelegate = x => ConfirmCommandExecute()
            };
            ExceptionCommand = new ToolControlGUI.Shared.AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubAuditProcessQueue, HandlerType.Feedback, true) {
                CanExecuteDelegate = x => ExceptionCommandCanExecute(),
                ExecuteDelegate = x => ExceptionCommandExecute()
            };
            DiagnosticsCommand = new ToolControlGUI.Shared.AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubAuditProcessQueue, HandlerType.Feedback, true) {
                CanExecuteDelegate = x => DiagnosticsCommandCanExecute(),
                ExecuteDelegate = x => DiagnosticsCommandExecute()
            };
            // The door is opened here, before Activate builds the audit queue.
            OpenDoorAndMonitor();
        }

        /// <summary>
        /// The order matters. Tag confirmation is set up first, so an empty queue shows "scan tag"
        /// rather than "close door". The queue must exist before GetNextAudit dequeues from it.
        /// </summary>
        public override void Activate() {
            LaunchOptionalAuditConfirmations();
            ConstructAuditQueueFromApplicableAudits();
            GetNextAudit();
            base.Activate();
        }

        protected override void OnFinished() {
            // Unsubscribes under the same condition as the subscription, since the subscription is
            // made only when a tool id was recorded.
            if (mTagConfirmExpectedToolId.HasValue)
                mDeviceInfo.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedUserScanReceived);

            base.OnFinished();
        }

        /// <summary>
        /// Skips ConfirmAll audits. An audit whose tool type is exactly OpenDrawer is kept as is.
        /// The first ReportEmptySlot audit is kept only for an Inventory compartment, and it ends
        /// the scan, so later audits are never checked. Any other audit is kept if the match
        /// checker accepts the selected tool. Example: [OpenDrawer, ReportEmptySlot, Damaged] on an
        /// Inventory compartment gives [OpenDrawer, ReportEmptySlot]; on another compartment type
        /// the ReportEmptySlot audit is skipped and Damaged goes to the checker.
        /// </summary>
        private void ConstructAuditQueueFromApplicableAudits() {
            var possibleAudits = mAuditList
                .Where(a => !a.AuditType.ConfirmationType.HasFlag(AuditConfirmationTypes.ConfirmAll)).ToList();

            var ret = new List<AuditScreenObject>();
            foreach (var a in possibleAudits) {
                if (a.AuditType.ToolType == AuditToolTypes.OpenDrawer) {
                    ret.Add(a);
                    continue;
                }

                if (a.AuditType.ToolType.HasFlag(AuditToolTypes.ReportEmptySlot)) {
                    if (mTargetCompartment.Compartment.Type != CompartmentTypes.Inventory)
                        continue;

                    ret.Add(a); // because an empty tool can be represented by an "available" or "checked-out" tool.
                    break;
                }

                // The checker holds the audit type between calls, so it must be set before each
                // match.
                mToolAuditMatchChecker.SetAuditTypeForCheck(a.AuditType);
                if (mToolAuditMatchChecker.DoesToolMatchCurrentAuditType(ToolChangeVM.SelectedToolDisplay)) {
                    ret.Add(a);
                }

            }
            // Queue order follows the order of mAuditList.
            mAuditQueue = new Queue<AuditScreenObject>(ret);
        }

        /// <summary>
        /// Runs only for a selected tool that is not issued. A ConfirmProperSlot audit starts the
        /// tag wait if the tool has a non-empty tag. A VerifyIssue audit builds at most one request
        /// that combines the issue and return verifications the master tool defines.
        /// </summary>
        private void LaunchOptionalAuditConfirmations() {
            if (HasInventoryTool && !ToolChangeVM.SelectedToolDisplay.IsIssued) {
                if (mAuditList.Any(a => a.AuditType.ConfirmationType.HasFlag(AuditConfirmationTypes.ConfirmProperSlot))) {
                    if (!String.IsNullOrEmpty(ToolChangeVM.SelectedToolDisplay.ToolInfo.Tag)) {
                        mTagConfirmExpectedToolId = ToolChangeVM.SelectedToolDisplay.Id;
                        mWaitingForTagConfirm = true;
                        mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.ScanTag));
                        // The subscription delivers on a background thread, hence the lock in the
                        // handler.
                        mDeviceInfo.EventManager.GetEvent<ProcessedScanEvent>().Subscribe( OnProcessedUserScanReceived, ThreadOption.BackgroundThread, true);
                    }
                }

                if (mAuditList.Any(a => a.AuditType.ConfirmationType.HasFlag(AuditConfirmationTypes.VerifyIssue))) {
                    var verificationRequests = new List<VerificationRequest>();
                    var requestedVerifications = VerificationType.None;
                    var addRequest = false;

                    if (ToolChangeVM.SelectedToolDisplay.MasterTool.IssueVerify.HasValue) {
                        // Marks the tool's verification info as well as the request, so the tool
                        // display carries the requirement.
                        ToolChangeVM.SelectedToolDisplay.VerificationInfo |= VerificationStatusInfo.IssueVerifyRequired;
                        requestedVerifications |= VerificationType.IssueVerifyRequired;
                        addRequest = true;
                    }

                    if (ToolChangeVM.SelectedToolDisplay.MasterTool.ReturnVerify.HasValue) {
                        ToolChangeVM.SelectedToolDisplay.VerificationInfo |= VerificationStatusInfo.ReturnVerifyRequired;
                        requestedVerifications |= VerificationType.ReturnVerifyRequired;
                        addRequest = true;
                    }

                    if (addRequest)
                        verificationRequests.Add(new VerificationRequest(ToolChangeVM.SelectedToolDisplay, requestedVerifications));

                    if (verificationRequests.Count > 0) {
                        mVerificationPromptActive = true;
                        // When verification completes, the callback saves the tool changes. If the
                        // door has already closed, it plays the Confirm prompt when auto-confirm
                        // was pending and then clears auto-confirm, so the last audit needs an
                        // explicit response. The prompt flag is cleared last so completion stays
                        // blocked until then.
                        new ToolVerificationManager(mDeviceInfo, verificationRequests, vm => vm.Launch(), null, null, ft => {
                            SaveChangesCommandExecute();
                            if (mDoorClosed) {
                                if (mAssumeConfirmAllowed)
                                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.Confirm));
                                mAssumeConfirmAllowed = false;
                            }
                            mVerificationPromptActive = false;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// A scan of the expected tool clears the tag wait and refreshes the instructions. A scan
        /// of any other known tool keeps the wait and shows an overlay for that tool. A barcode
        /// with no resolved tool, or any other scan type, only plays the "unrecognized" prompt.
        /// </summary>
        private void OnProcessedUserScanReceived(UserScanData processedData) {
            lock (mScanProcessLock) {
                // Dismisses the previous incorrect-tag overlay before handling the new scan.
                mIncorrectTagOverlay?.HardCancel(OverlayFinishTypes.Other);
                mIncorrectTagOverlay = null;
                switch (processedData) {
                    case BarCodeScanData<ToolDisplay> tagScan: {
                        var scannedTool = tagScan.Item;
                        if (scannedTool != null) {
                            if (scannedTool.Id == mTagConfirmExpectedToolId) {
                                mWaitingForTagConfirm = false;
                                mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.ExpectedToolScanned));
                                UpdateCurrentAuditInstructions();
                            }
                            else {
                                mWaitingForTagConfirm = true;
                                // The overlay's only option is an OK button with an empty action,
                                // so it just informs.
                                mIncorrectTagOverlay = new ToolDisplayWithOptionsVM(GUIStrings.IncorrectToolScanned, null, mDeviceInfo, scannedTool, new List<ScreenObjectSelectorDisplay> {
                                    new ScreenObjectSelectorDisplay(GUIStrings.OK, () => { }, mDeviceInfo, null, true)
                                });
                                mIncorrectTagOverlay.Launch();
                                mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.IncorrectToolScanned));                                
                            }
                        }
                        else {
                            mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.UnrecognizedToolScanned));
                        }
                        break;
                    }
                    default: {
                        mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.UnrecognizedToolScanned));
                        break;
                    }
                }
            }
        }

        #region current audit prompt section

        private string mCurrentAuditInstructions;
        public string CurrentAuditInstructions {
            get => mCurrentAuditInstructions;
            set {
                mCurrentAuditInstructions = value;
                OnPropertyChanged(nameof(CurrentAuditInstructions));
            }
        }

        /// <summary>
        /// Shows the current audit's custom text when there is one. Otherwise, with the door open,
        /// it shows "scan tag" (its audio replays on every call) or "close door" (its audio plays
        /// once). With the door closed and no audit, the text stays as it was.
        /// </summary>
        private void UpdateCurrentAuditInstructions() {
            if (mCurrentAudit != null) {
                CurrentAuditInstructions = CurrentAuditType.CustomText.ToString();
            }
            else if (!mDoorClosed) {
                if (mWaitingForTagConfirm) {
                    CurrentAuditInstructions = GUIStrings.ScanTag;
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.ScanTag));
                }
                else {
                    CurrentAuditInstructions = GUIStrings.CloseDoor;
                    if (!mFinishPromptAudioHasPlayed) {
                        mFinishPromptAudioHasPlayed = true;
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.CloseDoor));
                    }
                }
            }
            // else nothing to talk about
        }

        private WcfAuditType mCurrentAuditType;
        public WcfAuditType CurrentAuditType {
            get => mCurrentAuditType;
            set {
                mCurrentAuditType = value;
                OnPropertyChanged(nameof(CurrentAuditType));
            }
        }

        /// <summary>
        /// An empty queue clears the current audit and refreshes the instructions. Otherwise it
        /// dequeues the next audit, resets the response flag and selects the tool-change tab that
        /// suits the audit. Out-of-service and damaged audits go to the status tab, maintenance-tag
        /// audits to the maintenance tab, and all others to the issued tab.
        /// </summary>
        private void GetNextAudit() {
            if (mAuditQueue.Count == 0) {
                mCurrentAudit = null;
                UpdateCurrentAuditInstructions();
                return;
            }

            mCurrentAudit = mAuditQueue.Dequeue();
            CurrentAuditType = mCurrentAudit.AuditType;
            UpdateCurrentAuditInstructions();
            // Drops log entries already on this audit for this compartment number, so only the
            // response recorded in this pass remains.
            mCurrentAudit.Eventlogs.RemoveAll(el => el.Drawer == mTargetCompartment.Compartment.CompartmentNumber);
            mCurrentAuditResponded = false;
            // Auto-confirm applies only to the last queued audit, only where the audit type allows
            // it for this location type, and only while the door is still open. Example: two
            // audits queued, so after the first dequeue Count is 1 and this is false.
            mAssumeConfirmAllowed = mAuditQueue.Count == 0 && CurrentAuditType.AssumeConfirmActive(mDeviceInfo.DeviceLocation.LocationType) && !mDoorClosed;
            if (CurrentAuditType.ToolType.HasFlag(AuditToolTypes.OutOfService) || CurrentAuditType.ToolType.HasFlag(AuditToolTypes.Damaged))
                ToolChangeVM.StatusTabSelected = true;
            else if (CurrentAuditType.ToolType.HasFlag(AuditToolTypes.MaintenanceTag))
                ToolChangeVM.MaintenanceTabSelected = true;
            else
                ToolChangeVM.IssuedTabSelected = true;
            // Plays the audio prompt chosen for the audit's tool type.
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(AuditLockerConfirmOverlayVM.GetAudioPrompt(mCurrentAudit.AuditType.ToolType));
        }

        #endregion

        #region Door Monitor Stuff

        /// <summary>
        /// Handles each door monitor update. It returns false after reopening the door or finishing
        /// the process, and true otherwise. Every path ends in CheckForCompletion unless it
        /// returned early.
        /// </summary>
        private bool OnDoorMonitorResult(DoorMonitorUpdateInfo update, ItemHighlighterVM a) {
            try {
                switch (update.UserReportedError) {
                    case FxDoorOperationCancelReasons.None: {
                        // A successful close while the tag is still unscanned does not count: the
                        // operator is told and the door is reopened, leaving mDoorClosed false.
                        if (update.TaskSuccessful && !mDoorClosed) {
                            if (mWaitingForTagConfirm) {
                                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.ToolTagScanRequired));
                                OpenDoorAndMonitor();
                                return false;
                            }
                            
                            mDoorClosed = true;
                            // Unsaved tool edits block completion, so the operator is reminded to
                            // save.
                            if (IsChanged) {
                                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.SaveChangesFirst));
                            }
                        }
                        break;
                    }
                    case FxDoorOperationCancelReasons.Jam: {
                        // A jam clears the closed state and retries the whole open-and-monitor
                        // sequence.
                        mDoorClosed = false;
                        OpenDoorAndMonitor();
                        return false;
                    }
                    // A cancel drops the current audit and the tag wait. If the door is still
                    // open, the close-door audio is allowed to replay so the operator is prompted
                    // to close it.
                    case FxDoorOperationCancelReasons.OperatorCancel: {
                        mCurrentAudit = null;
                        mWaitingForTagConfirm = false;
                        mCancelling = true;
                        if (!mDoorClosed) {
                            mFinishPromptAudioHasPlayed = false;
                            UpdateCurrentAuditInstructions();
                        }
                        break;
                    }
                    // With no tag pending, it only explains why forcing has no effect. With a tag
                    // pending and no unsaved edits, it sets the tool to InAdjust, saves, and lifts
                    // the wait in place of the scan.
                    case FxDoorOperationCancelReasons.ForceActivation: {
                        if (!mWaitingForTagConfirm) {
                            if (mTagConfirmExpectedToolId.HasValue) {
                                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.ExpectedToolAlreadyScanned));
                            }
                            else {
                                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.TagScanNotRequired));
                            }
                        }
                        else {
                            if (IsChanged) {

                                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.SaveChangesFirst));
                            }
                            else {
                                ToolChangeVM.SelectedToolDisplay.ActivateStatus(ToolStatuses.InAdjust, mDeviceInfo.CurrentEmployee);
                                SaveChangesCommandExecute();
                                mWaitingForTagConfirm = false;
                                UpdateCurrentAuditInstructions();
                            }
                        }
                        break;
                    }
                    // Hardware faults end the tag wait and count as a door close in
                    // CheckForCompletion, so the process can finish.
                    case FxDoorOperationCancelReasons.MagnetError:
                    case FxDoorOperationCancelReasons.NoLatchStatus:
                    case FxDoorOperationCancelReasons.MotionTimeout: {
                        mWaitingForTagConfirm = false;
                        mHardwareError = true;
                        break;
                    }
                    default: {
                        Log.Write(Log.Type.ERROR, $"unexpected error result reported: {update.UserReportedError}");
                        break;
                    }
                }

                // Success requires no hardware error and no cancel. For example, a door close
                // after the last audit was confirmed logs "audit complete" and passes true.
                if (CheckForCompletion()) {
                    var success = false;
                    if (mHardwareError)
                        Log.Write(Log.Type.ERROR, $"User reported hardware error for compartment# {mTargetCompartment.Compartment.CompartmentNumber}, aborting audit process");
                    else if (mCancelling)
                        Log.Write(Log.Type.WARNING, $"User requested audit cancel @ compartment# {mTargetCompartment.Compartment.CompartmentNumber}, aborting audit process");
                    else {
                        success = true;
                        Log.Write($"Compartment {mTargetCompartment.Compartment.CompartmentNumber} audit complete");
                    }
                    // Finishes the overlay before telling the caller the result.
                    OnFinished();
                    mCallback?.Invoke(success);
                    return false;
                }

                return true;
            }
            catch (Exception e) {
                Log.Write(e);
                mCallback?.Invoke(false);
                OnFinished();
                return false;
            }
        }

        /// <summary>
        /// Completion needs no verification prompt, no pending tag scan, a closed door or hardware
        /// error, and no unsaved edits. Cancel or hardware error then ends at once. With an empty
        /// queue it ends if the last audit was answered or none is current. Otherwise it
        /// auto-confirms when allowed, which logs and advances. With audits still queued it plays
        /// the Confirm prompt once and returns false.
        /// </summary>
        private bool CheckForCompletion() {
            lock (mResultsLock) {
                if (!mVerificationPromptActive && !mWaitingForTagConfirm && (mDoorClosed || mHardwareError) && !IsChanged) {
                    if (mCancelling || mHardwareError)
                        return true;
                    if (mAuditQueue.Count == 0) {
                        if (mCurrentAuditResponded || mCurrentAudit == null)
                            return true;
                        if (mAssumeConfirmAllowed) {
                            // Records a confirmation for the last audit and clears mCurrentAudit
                            // through GetNextAudit before reporting completion.
                            ConfirmCommandExecute();
                            return true;
                        }
                    }
                    else if (!mFinishPromptAudioHasPlayed) {
                        mFinishPromptAudioHasPlayed = true;
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.Confirm));
                    }
                }
                return false;
            }
        }

        #endregion

        public ICommand ConfirmCommand { get; }

        /// <summary>
        /// Blocked while tool edits are unsaved, so a response is not recorded against unsaved
        /// state.
        /// </summary>
        private bool ConfirmCommandCanExecute() => !IsChanged && mCurrentAudit != null;

        /// <summary>
        /// Logs a confirmation only on the first response to this audit, then moves to the next
        /// audit.
        /// </summary>
        private void ConfirmCommandExecute() {
            if (!mCurrentAuditResponded) {
                mCurrentAuditResponded = true;
                RecordAuditResponseEvent(true);
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.Confirmed));
            }
            GetNextAudit();
        }

        public ICommand ExceptionCommand { get; }

        private bool ExceptionCommandCanExecute() => !IsChanged && mCurrentAudit != null;

        /// <summary>
        /// Same flow as confirm, but records the audit as not confirmed and plays the exception
        /// prompt.
        /// </summary>
        private void ExceptionCommandExecute() {
            if (!mCurrentAuditResponded) {
                mCurrentAuditResponded = true;
                RecordAuditResponseEvent(false);
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VOICE_NOTIFY, GUIStrings.Exception));
            }
            GetNextAudit();
        }

        public ICommand DiagnosticsCommand { get; }

        /// <summary>
        /// Diagnostics are available at any point, including during door faults.
        /// </summary>
        private bool DiagnosticsCommandCanExecute() => true;

        private void DiagnosticsCommandExecute() => mDiagnosticsHandler.ShowUserErrorReportingOptions();

        /// <summary>
        /// Adds a compartment-audited entry to the current audit's event log. The employee,
        /// location, generic id and work order come from the issue record only when the selected
        /// tool is issued, and are null otherwise. The audit type is the one last set by
        /// GetNextAudit.
        /// </summary>
        private void RecordAuditResponseEvent(bool wasConfirmed) {
            var issueTool = ToolChangeVM.SelectedToolDisplay?.IsIssued == true ? ToolChangeVM.SelectedToolDisplay.IssuedTool.IssuedTool : null;
            mCurrentAudit.Eventlogs.Add(AuditLogBuilder.CompartmentAudited(wasConfirmed, mDeviceInfo.EventInfo, mTargetCompartment.Compartment.CompartmentNumber, mTargetCompartment.Compartment.ToolID, issueTool?.EmployeeId, issueTool?.LocationId, null, issueTool?.GenericId, issueTool?.WorkOrder, mCurrentAuditType));
        }
    }
}
