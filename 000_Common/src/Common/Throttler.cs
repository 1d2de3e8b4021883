using System;
using Common.Timers;

namespace Common
{
    /// <summary>
    /// Runs the action once a quiet time after the last of a burst of requests.
    /// </summary>
    public class Throttler : IDisposable
    {
        private const int DEFAULT_DELAY_MS = 500;

        private readonly OneShotTimer mTimer;
        private readonly int mDelayMs;

        public Throttler(Action action, int delayMs = DEFAULT_DELAY_MS)
        {
            mTimer = new OneShotTimer(action, delayMs);
            mDelayMs = delayMs;
        }

        public void RequestAction()
        {
            RequestAction(false);
        }

        //  immediate: run the action now rather than after the quiet time
        public void RequestAction(bool immediate)
        {
            mTimer.Start(immediate ? 0 : mDelayMs);
        }

        public void Dispose()
        {
            mTimer.Dispose();
        }
    }
}
