/*
 * AbstractTimer that fires its callback once per Start or Reset, after the interval.
 */
using System;

namespace Common.Timers
{
    public class OneShotTimer : AbstractTimer
    {
        public OneShotTimer(Action callback, int intervalMs)
            : base(callback, intervalMs)
        {
        }

        public OneShotTimer(Action<AbstractTimer> callback, int intervalMs)
            : base(callback, intervalMs)
        {
        }

        protected override bool Repeats => false;
    }
}
