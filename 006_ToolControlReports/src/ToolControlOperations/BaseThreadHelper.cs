using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Common;

namespace ToolControlOperations
{
    /// <summary>
    /// Runs work in the background or on the UI thread. The program sets UIContext from its UI thread at start;
    /// without one, UI work runs on the calling thread.
    /// </summary>
    public class BaseThreadHelper
    {
        public static SynchronizationContext UIContext { get; set; }

        public static Task BackgroundTaskWithExceptionLoggingAsync(Action action)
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

        public static void LaunchOnUIThreadWithExceptionsOnCallingThread(Action action)
        {
            var context = UIContext;
            if (context == null || context == SynchronizationContext.Current)
            {
                action();
                return;
            }

            ExceptionDispatchInfo error = null;
            context.Send(x =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
            }, null);
            error?.Throw();
        }
    }
}
