/*
 * Overlay view model that shows a hardware start problem and offers three buttons. Each command
 * routes to Answer with its own value: true for diagnostics, false for continue and null for
 * cancel. Answer logs the choice together with the message. It then closes the overlay as
 * submitted or cancelled and passes the answer to the callback at most once. IsLogInAttempt and
 * the texts are only exposed for the view; this class does not act on them.
 */
using System;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    //  A hardware start's problem with the way to fix it: the callback gets true to go to the diagnostics, false to continue, null when cancelled
    public class DiagnosticsButtonDialogVM : AbstractOverlayVM
    {
        private Action<bool?> mCallback;

        public string Message { get; }
        public string ConditionText { get; }
        public string DiagnosticsText { get; }
        public string ContinueText { get; }
        public string CancelText { get; }
        public bool IsLogInAttempt { get; }
        public ICommand DiagnosticsCommand { get; }
        public ICommand ContinueCommand { get; }
        public ICommand CancelCommand { get; }

        public DiagnosticsButtonDialogVM(IDeviceInfo info, ConditionInfo condition, string message, string diagnosticsText, string continueText, string cancelText,
            bool isLogInAttempt, Action<bool?> callback)
            : base(info)
        {
            mCallback = callback;
            Message = message;
            // ConditionText stays null when no condition is given.
            ConditionText = condition?.DevInfo();
            DiagnosticsText = diagnosticsText;
            ContinueText = continueText;
            CancelText = cancelText;
            IsLogInAttempt = isLogInAttempt;
            // The three commands differ only in the value given to Answer and in the location used
            // for error reporting; cancel reports under CancelCommand.
            DiagnosticsCommand = info.CommandFactory.Create(x => Answer(true), ConditionLocations.SelectCommand, HandlerType.DisplayOverlay_Background, true);
            ContinueCommand = info.CommandFactory.Create(x => Answer(false), ConditionLocations.SelectCommand, HandlerType.DisplayOverlay_Background, true);
            CancelCommand = info.CommandFactory.Create(x => Answer(null), ConditionLocations.CancelCommand, HandlerType.DisplayOverlay_Background, true);
        }

        private void Answer(bool? answer)
        {
            Log.Write($"{Message}: {answer}");
            // A null answer closes the overlay as Cancelled; true or false close it as Submitted.
            HardCancel(answer == null ? OverlayFinishTypes.Cancelled : OverlayFinishTypes.Submitted);
            // The callback is taken and cleared before it is called, so a second button press
            // still closes the overlay but does not call the caller again.
            var callback = mCallback;
            mCallback = null;
            callback?.Invoke(answer);
        }
    }
}
