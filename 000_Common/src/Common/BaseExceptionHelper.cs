using System;
using System.Threading.Tasks;

namespace Common
{
    public static class BaseExceptionHelper
    {
        /// <summary>
        /// Runs the action on a pool thread; an exception it throws is logged, not lost.
        /// </summary>
        public static Task BackgroundTaskWithExceptionLoggingAsync(this Action action)
        {
            return Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }
            });
        }
    }
}
