/*
 * Overlay for confirming a tool's status changes. It shows the tool's ID card and a
 * ToolChangeStatusVM, and reports the outcome through a callback taking the tool and whether
 * changes were saved. Saving finishes the overlay and reports true, while undoing, or an
 * inactivity timeout, reverts the tool's status changes and reports false. While open, the overlay
 * refreshes the status editor whenever the tool signals a change, and it removes that subscription
 * in OnFinished. Two further constructors map other parameter sets onto the main constructor.
 * Optional diagnostics, cancel and skip-one actions are each enabled only when their callback is
 * supplied.
 */
using System;
using System.Windows.Input;
using Database;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.ToolStatus {
    public class ToolConfirmAndStatusChangeVM : AbstractOverlayVM {
        #region Private
        private readonly Action<ToolDisplay, bool> mCallback;
        private readonly ToolDisplay mTool;
        private readonly Action mDiagnosticsCallback;
        private readonly Action mCancelCallback;
        private readonly Action mSkipOneCallback;
        #endregion Private

        #region Constructors
        public ToolConfirmAndStatusChangeVM(
            ToolDisplay returnTool,
            IDisplayManagerInfo info,
            ToolControl.Database.DisplayClasses.ToolDisplayCache toolDisplayCache,
            bool[] toolPermissions,
            Action<ToolDisplay, bool> callback, 
            int inactivityTimeoutSeconds = 0,
            string primaryInstructionsOverride = null,
            string secondaryInstructionsOverride = null,
            bool enableStandardResponse = true,
            string customCancelText = null,
            Action diagnosticsCallback = null,
            Action cancelCallback = null,
            Action skipOneCallback = null) : base(info, inactivityTimeoutSeconds) {
            mCallback = callback;
            mTool = returnTool;
            mDiagnosticsCallback = diagnosticsCallback;
            mCancelCallback = cancelCallback;
            mSkipOneCallback = skipOneCallback;

            // Null overrides fall back to the standard drop-off prompt and the
            // press-check-to-continue text.
            PrimaryInstructions = primaryInstructionsOverride ?? GUIStrings.ToolDropOffStatusSelectPrompt;
            SecondaryInstructions = secondaryInstructionsOverride ?? GUIStrings.PressCheckToContinue;
            EnableStandardResponse = enableStandardResponse;
            // The custom cancel option is shown only when cancel text is supplied.
            EnableCustomCancel = customCancelText != null;
            CustomCancelMessage = customCancelText;

            // ChangeTool must run before CreateViews, because the views are built from the tool it
            // selects.
            StatusChange = new ToolChangeStatusVM(Info, toolDisplayCache);
            StatusChange.ChangeTool(mTool, toolPermissions);
            StatusChange.CreateViews();
            // The callback is keyed by this class's name so that OnFinished can remove it by the
            // same key.
            mTool.ChangedCallbacks.Add(nameof(ToolConfirmAndStatusChangeVM), x => {
                StatusChange.Refresh();
            });

            IdCard = new ToolIdCardVM(info);
            // Drop-off tools show their home location path on the ID card; other tools show their
            // current location info.
            if (mTool is DropOffToolDisplay) {
                IdCard.ChangeSelection(mTool, mTool.HomeLocationPath);
            } else {
                IdCard.ChangeSelection(mTool, mTool.LocationInfo);
            }

            // Commands
            SaveChangesCommand = new AdvancedCommand(
                mInfo.ErrorHandlerFactory,
                ConditionLocations.ToolConfirmAndStatusChangeViewModel_SaveChangesCommand,
                HandlerType.Feedback,
                true) {
                CanExecuteDelegate = x => SaveUndoChangesCommandsCanExecute(),
                ExecuteDelegate = x => SaveChangesCommandExecute()
            };

            UndoChangesCommand = new AdvancedCommand(
                mInfo.ErrorHandlerFactory,
                ConditionLocations.ToolConfirmAndStatusChangeViewModel_UndoChangesCommand,
                HandlerType.Feedback,
                true) {
                CanExecuteDelegate = x => SaveUndoChangesCommandsCanExecute(),
                ExecuteDelegate = x => UndoChangesCommandExecute()
            };

            DiagnosticsCommand = new AdvancedCommand(
                mInfo.ErrorHandlerFactory,
                ConditionLocations.ToolConfirmAndStatusChangeViewModel_DiagnosticsCommand,
                HandlerType.Feedback,
                false) {
                CanExecuteDelegate = x => mDiagnosticsCallback != null,
                ExecuteDelegate = x => mDiagnosticsCallback?.Invoke()
            };

            CancelCommand = new AdvancedCommand(
                mInfo.ErrorHandlerFactory,
                ConditionLocations.ToolConfirmAndStatusChangeViewModel_CancelCommand,
                HandlerType.Feedback,
                true) {
                CanExecuteDelegate = x => mCancelCallback != null,
                ExecuteDelegate = x => CancelCommandExecute()
            };

            SkipOneCommand = new AdvancedCommand(
                mInfo.ErrorHandlerFactory,
                ConditionLocations.ToolConfirmAndStatusChangeViewModel_SkipOneCommand,
                HandlerType.Feedback,
                true) {
                CanExecuteDelegate = x => mSkipOneCallback != null,
                ExecuteDelegate = x => mSkipOneCallback?.Invoke()
            };
        }

        /// <summary>
        /// This constructor maps its parameters onto the main one as follows. accessControl
        /// replaces toolPermissions when it is non-null, and immediateCountdown becomes the
        /// inactivity timeout. headerTextKey and noteText become the primary and secondary
        /// instructions, and the standard response is enabled unless clockAndTagAreDisabled. No
        /// custom cancel text is passed, escapeKeyActionOverride becomes the cancel callback, and
        /// doorEventCallbackOverride becomes the skip-one callback.
        /// </summary>
        public ToolConfirmAndStatusChangeVM(
            ToolDisplay returnTool,
            IDisplayManagerInfo info,
            ToolControl.Database.DisplayClasses.ToolDisplayCache toolDisplayCache,
            bool[] toolPermissions,
            Action<ToolDisplay, bool> callback,
            int immediateCountdown,
            string headerTextKey,
            string noteText,
            bool clockAndTagAreDisabled,
            bool[] accessControl,
            Action diagnosticButtonCallback,
            Action escapeKeyActionOverride,
            Action doorEventCallbackOverride)
            : this(returnTool, info, toolDisplayCache, accessControl ?? toolPermissions, callback, immediateCountdown, headerTextKey, noteText,
                !clockAndTagAreDisabled, (string)null, diagnosticButtonCallback, escapeKeyActionOverride, doorEventCallbackOverride) {
        }

        /// <summary>
        /// No result callback is passed, so save and undo report to nobody. transactionElapsedSec
        /// becomes the timeout, and upperPromptMsg becomes custom cancel text, which shows the
        /// cancel option. The cancel callback is null, so CancelCommand cannot execute.
        /// userErrorReportingCallback drives diagnostics, and skippedVM drives skip-one.
        /// </summary>
        public ToolConfirmAndStatusChangeVM(
            ToolDisplay returnTool,
            IDisplayManagerInfo info,
            ToolControl.Database.DisplayClasses.ToolDisplayCache toolDisplayCache,
            bool[] toolPermissions,
            Action skippedVM,
            int transactionElapsedSec,
            string stepTitle,
            string stepMsg,
            string upperPromptMsg,
            Action userErrorReportingCallback)
            : this(returnTool, info, toolDisplayCache, toolPermissions, null, transactionElapsedSec, stepTitle, stepMsg,
                true, upperPromptMsg, userErrorReportingCallback, null, skippedVM) {
        }
        #endregion Constructors

        #region Public
        /// <summary>
        /// The check-what-changed sound is requested before the base activation runs.
        /// </summary>
        public override void Activate() {
            Info.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>()
                .Publish(new SoundInfo(SoundFiles.CheckWhatChanged));
            base.Activate();
        }
        
        public ToolChangeStatusVM StatusChange { get; }

        public ToolIdCardVM IdCard { get; }

        public ICommand SaveChangesCommand { get; }

        public ICommand UndoChangesCommand { get; }

        public ICommand DiagnosticsCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand SkipOneCommand { get; }

        public string PrimaryInstructions { get; }

        public string SecondaryInstructions { get; }

        public bool EnableStandardResponse { get; }

        public bool EnableCustomCancel { get; }

        public string CustomCancelMessage { get; }
        #endregion Public

        #region Overrides
        /// <summary>
        /// The subscription is removed first, so the finished overlay no longer refreshes when the
        /// tool changes.
        /// </summary>
        protected override void OnFinished() {
            mTool.ChangedCallbacks.Remove(nameof(ToolConfirmAndStatusChangeVM));
            base.OnFinished();
        }
        #endregion Overrides

        #region Private
        /// <summary>
        /// The overlay finishes before the callback runs, so the callback sees it already closed
        /// and the subscription removed.
        /// </summary>
        private void SaveChangesCommandExecute() {
            OnFinished();
            mCallback?.Invoke(mTool, true);
        }

        private bool SaveUndoChangesCommandsCanExecute() {
            return true;
        }

        /// <summary>
        /// Status changes are reverted on the tool before finishing, so the callback receives the
        /// tool in its restored state along with false.
        /// </summary>
        private void UndoChangesCommandExecute() {
            mTool.UndoStatusChanges();
            OnFinished();
            mCallback?.Invoke(mTool, false);
        }

        /// <summary>
        /// A timeout is marked as such and then follows the undo path, so unsaved status changes
        /// are discarded and the callback receives false.
        /// </summary>
        protected override void OnInactivityTimerExpired() {
            Common.Log.Write("Inactivity timeout (" + GetType().Name + ")");
            FinishType = OverlayFinishTypes.Timeout;
            UndoChangesCommandExecute();
        }

        /// <summary>
        /// Cancelling is not immediate; the user must first confirm in a dialog.
        /// </summary>
        private void CancelCommandExecute() {
            new DialogOverlayVM(
                    GUIStrings.VerifyFlexHubToolReturnCancel,
                    Info,
                    OnCancelVerificationResponse)
                .Launch();
        }

        private void OnCancelVerificationResponse(bool response) {
            // The cancel callback runs only on a yes answer and only when one was supplied.
            if (response && mCancelCallback != null) {
                mCancelCallback();
            }
        }

        #endregion Private
    }
}
