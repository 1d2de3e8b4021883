/*
 * Wraps a System.Threading.Timer that is created stopped. Start, Reset and their overloads all set
 * the due time, and a repeating subclass also sets the period to the same interval. Every call on
 * the timer is made under one lock, and Dispose nulls the timer so later Start or Stop calls do
 * nothing.
 */
using System;
using System.Threading;

namespace Common.Timers
{
    /// <summary>
    /// A timer that calls back on a pool thread once its interval has passed; Start after Stop begins again.
    /// </summary>
    public abstract class AbstractTimer : IDisposable
    {
        private readonly object mLock = new object();
        private readonly Action<AbstractTimer> mCallback;
        private Timer mTimer;
        private int mIntervalMs;

        protected AbstractTimer(Action callback, int intervalMs)
            : this(timer => callback(), intervalMs)
        {
        }

        protected AbstractTimer(Action<AbstractTimer> callback, int intervalMs)
        {
            mCallback = callback;
            mIntervalMs = intervalMs;
            mTimer = new Timer(OnElapsed);
        }

        protected abstract bool Repeats { get; }

        public void Start()
        {
            Start(mIntervalMs);
        }

        public void Start(int intervalMs)
        {
            lock (mLock)
            {
                mIntervalMs = intervalMs;
                // Calling again before it fires pushes the due time out; an interval of 0 fires at
                // once.
                mTimer?.Change(intervalMs, Repeats ? intervalMs : Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (mLock)
            {
                mTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        public void Reset()
        {
            Start(mIntervalMs);
        }

        public void Reset(int intervalMs)
        {
            Start(intervalMs);
        }

        public void Dispose()
        {
            lock (mLock)
            {
                mTimer?.Dispose();
                mTimer = null;
            }
        }

        private void OnElapsed(object state)
        {
            try
            {
                // A throwing callback is logged so the exception does not escape on the pool
                // thread.
                mCallback(this);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }
    }
}
