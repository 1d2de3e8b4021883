/*
 * AbstractTimer that, once started, fires its callback every interval until Stop or Dispose.
 */
using System;

namespace Common.Timers
{
    public class PeriodicTimer : AbstractTimer
    {
        public PeriodicTimer(Action callback, int intervalMs)
            : base(callback, intervalMs)
        {
        }

        public PeriodicTimer(Action<AbstractTimer> callback, int intervalMs)
            : base(callback, intervalMs)
        {
        }

        protected override bool Repeats => true;
    }
}
