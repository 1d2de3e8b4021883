using System;
using Common;
using Common.Timers;
using ToolControlSystem.Wcf;

namespace GuiShared.Device.LogoutMonitor
{
    //  Ends a session left alone: while an employee is logged in (CurrentEmployeeUpdatedEvent) the timer runs for the subclass's
    //  interval and starts again on a reset; when it runs out the subclass may take it as its own timeout (a condition that
    //  holds until the next reset), else InactivityTimeoutEvent is raised
    public abstract class AbstractLogoutMonitor : IDisposable
    {
        protected readonly IDisplayManagerBase mInfo;
        protected readonly object mLockObject = new object();
        protected bool mIsIgnoreMode;

        private readonly OneShotTimer mTimer;
        private bool mIsEmployeeLoggedIn;
        private bool mIsRunning;
        private bool mIsTimeoutConditionActive;

        public event SimpleDelegate InactivityTimeoutEvent;
        public event SimpleDelegate TimeoutConditionClearedEvent;

        //  -1: no timeout at all; above 0: the timeout is never shorter
        public int EnforcedMinimumTimeoutSeconds { get; set; }

        protected AbstractLogoutMonitor(IDisplayManagerBase info)
        {
            mInfo = info;
            mTimer = new OneShotTimer(OnTimerElapsed, int.MaxValue);
            mInfo.EventManager.GetEvent<Events.CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdated);
        }

        public virtual void Dispose()
        {
            mInfo.EventManager.GetEvent<Events.CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdated);
            mTimer.Dispose();
        }

        protected abstract int GetIntervalInSeconds();

        //  true when the subclass takes the timeout as its own
        protected virtual bool SpecialTimerElapsedHandler()
        {
            return false;
        }

        private void OnCurrentEmployeeUpdated(WcfEmployee employee)
        {
            lock (mLockObject)
            {
                mIsEmployeeLoggedIn = employee != null && employee.Id != EmployeeDefaults.EmployeeLocked.Id;
                if (mIsEmployeeLoggedIn)
                {
                    Reset_NonStatic(true);
                }
                else
                {
                    Stop(true);
                }
            }
        }

        //  Starts the time again (a stopped timer only when startStopped), ending a subclass's timeout condition
        protected void Reset_NonStatic(bool startStopped = false)
        {
            bool conditionCleared;
            lock (mLockObject)
            {
                conditionCleared = ClearTimeoutCondition();
                if (mIsEmployeeLoggedIn && !mIsIgnoreMode && (mIsRunning || startStopped))
                {
                    int seconds = EnforcedMinimumTimeoutSeconds < 0 ? 0 : Math.Max(GetIntervalInSeconds(), EnforcedMinimumTimeoutSeconds);
                    mIsRunning = seconds > 0;
                    if (mIsRunning)
                    {
                        mTimer.Start(seconds * 1000);
                    }
                    else
                    {
                        mTimer.Stop();
                    }
                }
            }
            if (conditionCleared)
            {
                TimeoutConditionClearedEvent?.Invoke();
            }
        }

        protected void Stop(bool clearTimeoutCondition)
        {
            bool conditionCleared = false;
            lock (mLockObject)
            {
                mIsRunning = false;
                mTimer.Stop();
                if (clearTimeoutCondition)
                {
                    conditionCleared = ClearTimeoutCondition();
                }
            }
            if (conditionCleared)
            {
                TimeoutConditionClearedEvent?.Invoke();
            }
        }

        private bool ClearTimeoutCondition()
        {
            bool wasActive = mIsTimeoutConditionActive;
            mIsTimeoutConditionActive = false;
            return wasActive;
        }

        private void OnTimerElapsed()
        {
            lock (mLockObject)
            {
                if (SpecialTimerElapsedHandler())
                {
                    mIsTimeoutConditionActive = true;
                    return;
                }
                mIsRunning = false;
            }
            Log.Write("Timer elapsed: inactivity timeout");
            InactivityTimeoutEvent?.Invoke();
        }
    }
}
