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

        public Throttler(Action action, int delayMs = DEFAULT_DELAY_MS)
        {
            mTimer = new OneShotTimer(action, delayMs);
        }

        public void RequestAction()
        {
            mTimer.Reset();
        }

        public void Dispose()
        {
            mTimer.Dispose();
        }
    }
}
