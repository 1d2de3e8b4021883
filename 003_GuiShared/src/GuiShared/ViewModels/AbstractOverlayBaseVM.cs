using System;
using Common;
using Common.Timers;
using GuiShared.Events;

namespace GuiShared.ViewModels
{
    //  A screen shown over the program's main screen: Launch asks the program to show it (OverlayLaunchRequestEvent),
    //  the program calls Activate, and drops it when Finished is raised
    public abstract class AbstractOverlayBaseVM : NotifyPropertyChangedBase
    {
        private readonly object mFinishLock = new object();
        private readonly IDisplayManagerBase mBaseInfo;
        private readonly Action<OverlayFinishTypes> mClosedCallback;
        private OneShotTimer mInactivityTimer;

        public event EventHandler Finished;

        protected AbstractOverlayBaseVM(IDisplayManagerBase info, int inactivityTimeoutSeconds, Action<OverlayFinishTypes> closedCallback)
        {
            mBaseInfo = info;
            InactivityTimeoutSeconds = inactivityTimeoutSeconds;
            mClosedCallback = closedCallback;
        }

        public int InactivityTimeoutSeconds { get; }
        public bool IsActive { get; private set; }
        public bool IsFinished { get; private set; }
        public OverlayFinishTypes FinishType { get; protected set; }
        public virtual bool IsChanged { get; set; }

        /// <summary>
        /// The overlay is the one shown on top of the others (the program's overlay manager keeps it)
        /// </summary>
        public bool IsTop { get; set; }

        /// <summary>
        /// The overlay can save or drop its changes when the program leaves it (SaveChanges, ClearChanges)
        /// </summary>
        public virtual bool SupportsSaveClearChanges => false;

        /// <summary>
        /// True when the changes were saved
        /// </summary>
        public virtual bool SaveChanges() => false;

        public virtual void ClearChanges()
        {
        }

        public void Launch()
        {
            mBaseInfo.EventManager.GetEvent<OverlayLaunchRequestEvent>().Publish(this);
        }

        public virtual void Activate()
        {
            IsActive = true;
            if (InactivityTimeoutSeconds > 0 && mInactivityTimer == null)
            {
                mInactivityTimer = new OneShotTimer(OnInactivityTimerExpired, InactivityTimeoutSeconds * 1000);
                mInactivityTimer.Start();
            }
            OnPropertyChanged(nameof(IsActive));
        }

        /// <summary>
        /// The user acted: the inactivity time starts again
        /// </summary>
        public void ResetInactivityTimer()
        {
            mInactivityTimer?.Reset();
        }

        /// <summary>
        /// No input for InactivityTimeoutSeconds: the overlay ends as timed out
        /// </summary>
        protected virtual void OnInactivityTimerExpired()
        {
            HardCancel(OverlayFinishTypes.ChildVmTimedOut);
        }

        /// <summary>
        /// Ends the overlay from outside, as finishType says
        /// </summary>
        public void HardCancel(OverlayFinishTypes finishType = OverlayFinishTypes.Cancelled)
        {
            if (!IsFinished)
            {
                FinishType = finishType;
                OnFinished();
            }
        }

        protected virtual void OnFinished()
        {
            lock (mFinishLock)
            {
                if (IsFinished)
                {
                    return;
                }
                IsFinished = true;
                IsActive = false;
            }
            mInactivityTimer?.Dispose();
            mInactivityTimer = null;
            Finished?.Invoke(this, EventArgs.Empty);
            mClosedCallback?.Invoke(FinishType);
            OnPropertyChanged(nameof(IsActive));
        }
    }

    public abstract class AbstractOverlayBaseVM<T> : AbstractOverlayBaseVM where T : IDisplayManagerBase
    {
        protected AbstractOverlayBaseVM(T info, int inactivityTimeoutSeconds = 0, Action<OverlayFinishTypes> closedCallback = null)
            : base(info, inactivityTimeoutSeconds, closedCallback)
        {
            Info = info;
        }

        public T Info { get; }
    }
}
