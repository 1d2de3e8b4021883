using System;
using System.Windows.Input;
using Common;
using GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared.ViewModels
{
    //  A question with two answers; the callback gets true for the first, false for the second or a time-out
    public class DialogOverlayVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        private readonly object mCallbackLock = new object();
        private readonly bool mWriteToFile;
        private readonly bool mSpeakMessage;
        private Action<bool> mCallback;

        /// <param name="writeToFile">log the question and the answer</param>
        /// <param name="speakMessage">have the question spoken when it shows</param>
        /// <param name="dialogHeight">height the view gives the dialog, 0 for its own</param>
        /// <param name="overlayWidth">width the view gives the dialog, 0 for its own</param>
        /// <param name="buttonCount">answer buttons the view puts in one row, 0 for all</param>
        /// <param name="width">width the view gives the dialog at least, 0 for its own</param>
        public DialogOverlayVM(string message, IDisplayManagerBase info, Action<bool> callback, string yesText = null, string noText = null,
            int timeoutSeconds = 0, bool writeToFile = true, bool speakMessage = false, double dialogHeight = 0, double overlayWidth = 0, int buttonCount = 0, double width = 0)
            : base(info, timeoutSeconds)
        {
            Message = message;
            YesText = yesText ?? GUIStrings.Yes;
            NoText = noText ?? GUIStrings.No;
            DialogHeight = dialogHeight;
            OverlayWidth = overlayWidth;
            ButtonCount = buttonCount;
            DialogWidth = width;
            mCallback = callback;
            mWriteToFile = writeToFile;
            mSpeakMessage = speakMessage;
            YesCommand = info.CommandFactory.Create(x => Answer(true), ConditionLocations.SelectCommand, HandlerType.DisplayOverlay_Background, writeToFile);
            NoCommand = info.CommandFactory.Create(x => Answer(false), ConditionLocations.SelectCommand, HandlerType.DisplayOverlay_Background, writeToFile);
        }

        public DialogOverlayVM(string message, IDisplayManagerBase info, Action<bool> callback, int timeoutSeconds, bool writeToFile, double dialogHeight)
            : this(message, info, callback, null, null, timeoutSeconds, writeToFile, false, dialogHeight)
        {
        }

        /// <param name="dialogType">YesNoCancel: the callback gets true for yes, false for cancel</param>
        public DialogOverlayVM(string message, IDisplayManagerBase info, Action<bool> callback, DialogType dialogType)
            : this(message, info, callback, GUIStrings.Yes, GUIStrings.Cancel)
        {
        }

        public string Message { get; }
        public string YesText { get; }
        public string NoText { get; }
        public double DialogHeight { get; }
        public double OverlayWidth { get; }
        public int ButtonCount { get; }
        public double DialogWidth { get; }
        public ICommand YesCommand { get; }
        public ICommand NoCommand { get; }

        public override void Activate()
        {
            if (mWriteToFile)
            {
                Log.Write($"Dialog: {Message}");
            }
            if (mSpeakMessage)
            {
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.talking_kiosk, Message, SoundInfo.PlayOptions.Once));
            }
            base.Activate();
        }

        private void Answer(bool answer)
        {
            OnFinished();
            InvokeCallback(answer);
        }

        protected override void OnFinished()
        {
            base.OnFinished();
            if (FinishType == OverlayFinishTypes.ChildVmTimedOut || FinishType == OverlayFinishTypes.Upgrading)
            {
                InvokeCallback(false);
            }
        }

        private void InvokeCallback(bool answer)
        {
            Action<bool> callback;
            lock (mCallbackLock)
            {
                callback = mCallback;
                mCallback = null;
            }
            if (callback != null)
            {
                if (mWriteToFile)
                {
                    Log.Write($"Dialog answer: {(answer ? YesText : NoText)}");
                }
                callback(answer);
            }
        }
    }
}
