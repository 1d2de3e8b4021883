using System;
using System.Windows.Input;
using Common;
using GuiShared.Events;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    //  A message with an OK button; the callback runs when the user closes it or it times out
    public class MessageOverlayVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        private readonly object mCallbackLock = new object();
        private readonly bool mWriteToFile;
        private readonly bool mSpeakMessage;
        private readonly bool mClearSelectionOnClose;
        private Action mCallback;

        /// <param name="writeToFile">log the message (as DialogOverlayVM)</param>
        /// <param name="speakMessage">have the message spoken when it shows</param>
        /// <param name="touchButtonText">the message itself is the button that closes it</param>
        /// <param name="clearSelectionOnClose">the callback clears the selection the message is about: it runs however the message closes</param>
        public MessageOverlayVM(string message, IDisplayManagerBase info, Action callback = null, int messageAutoTimeout = 0,
            bool writeToFile = true, bool speakMessage = false, bool touchButtonText = false, bool clearSelectionOnClose = false)
            : base(info, messageAutoTimeout)
        {
            Message = message;
            mCallback = callback;
            mWriteToFile = writeToFile;
            mSpeakMessage = speakMessage;
            TouchButtonText = touchButtonText;
            mClearSelectionOnClose = clearSelectionOnClose;
            CloseCommand = info.CommandFactory.Create(x => Close(), ConditionLocations.SelectCommand, HandlerType.DisplayOverlay_Background, writeToFile);
        }

        public MessageOverlayVM(string message, IDisplayManagerBase info, int timeoutSeconds, Action callback = null)
            : this(message, info, callback, timeoutSeconds)
        {
        }

        public string Message { get; protected set; }
        public bool TouchButtonText { get; }
        public ICommand CloseCommand { get; }

        public override void Activate()
        {
            if (mWriteToFile)
            {
                Log.Write($"Message: {Message}");
            }
            if (mSpeakMessage)
            {
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.talking_kiosk, Message, SoundInfo.PlayOptions.Once));
            }
            base.Activate();
        }

        private void Close()
        {
            OnFinished();
            InvokeCallback();
        }

        protected override void OnFinished()
        {
            base.OnFinished();
            if (mClearSelectionOnClose || FinishType == OverlayFinishTypes.ChildVmTimedOut || FinishType == OverlayFinishTypes.Upgrading)
            {
                InvokeCallback();
            }
        }

        private void InvokeCallback()
        {
            Action callback;
            lock (mCallbackLock)
            {
                callback = mCallback;
                mCallback = null;
            }
            callback?.Invoke();
        }
    }
}
