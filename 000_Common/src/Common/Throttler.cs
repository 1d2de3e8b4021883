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
            mDelayMs = delayMs;
            mTimer = new OneShotTimer(action, delayMs);
        }

        public void RequestAction()
        {
            RequestAction(false);
        }

        /// <summary>
        /// immediate runs the action now on a pool thread instead of after the quiet time
        /// </summary>
        public void RequestAction(bool immediate)
        {
            mTimer.Reset(immediate ? 0 : mDelayMs);
        }

        public void Dispose()
        {
            mTimer.Dispose();
        }
    }
}
