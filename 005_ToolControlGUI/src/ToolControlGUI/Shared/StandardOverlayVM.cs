/*
 * Wraps an arbitrary content object in the standard device overlay; the Finish command is enabled
 * only if isComplete was passed true, and that stays fixed for the overlay's lifetime. When the
 * overlay first finishes, disposable content is disposed and the optional callback gets the finish
 * type.
 */
using System;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    //  The device's standard frame around a content view model: a title, cancel, and finish once the content is complete
    public class StandardOverlayVM : AbstractStandardDeviceOverlayVM
    {
        private readonly bool mIsComplete;
        private readonly Action<object> mCallback;

        public StandardOverlayVM(IDisplayManagerInfo info, string title, object content, bool writeToFile = true, HelpMenuKey helpfileKeyToUse = HelpMenuKey.None,
            bool showKeyboard = false, int inactivityTimeoutSeconds = 0, bool isComplete = false, Action<object> callback = null)
            : base(title, info, helpfileKeyToUse, writeToFile, inactivityTimeoutSeconds, showKeyboard)
        {
            Content = content;
            mIsComplete = isComplete;
            mCallback = callback;
        }

        public object Content { get; }

        protected override bool FinishCommandCanExecute() => mIsComplete;

        protected override void OnFinished()
        {
            // IsFinished is read before the base call so that a repeated finish neither disposes
            // the content nor calls back a second time.
            bool wasFinished = IsFinished;
            base.OnFinished();
            if (!wasFinished)
            {
                (Content as IDisposable)?.Dispose();
                mCallback?.Invoke(FinishType);
            }
        }
    }
}
