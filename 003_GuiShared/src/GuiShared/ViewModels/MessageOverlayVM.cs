using System;
using System.Windows.Input;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    //  A message with an OK button; the callback runs when the user closes it or it times out
    public class MessageOverlayVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        private readonly object mCallbackLock = new object();
        private Action mCallback;

        public MessageOverlayVM(string message, IDisplayManagerBase info, Action callback = null, int messageAutoTimeout = 0)
            : base(info, messageAutoTimeout)
        {
            Message = message;
            mCallback = callback;
            CloseCommand = info.CommandFactory.Create(x => Close(), ConditionLocations.SelectCommand, HandlerType.DisplayOverlay_Background, true);
        }

        public string Message { get; protected set; }
        public ICommand CloseCommand { get; }

        private void Close()
        {
            OnFinished();
            InvokeCallback();
        }

        protected override void OnFinished()
        {
            base.OnFinished();
            if (FinishType == OverlayFinishTypes.ChildVmTimedOut || FinishType == OverlayFinishTypes.Upgrading)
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
