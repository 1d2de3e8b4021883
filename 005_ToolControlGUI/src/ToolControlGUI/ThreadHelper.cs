/*
 * UI-thread and background helpers over BaseThreadHelper and ErrorHandlerFactory. Synchronous
 * variants go through the base LaunchOnUIThreadWithExceptionsOnCallingThread, while the async
 * variants post to UIContext and report the outcome through a task, or run on the thread pool when
 * there is no UI context. RefreshOnUIThread is reachable three ways: on ThreadHelper, as an
 * extension on ICollectionView, and as a static member added to BaseThreadHelper.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControlOperations;
using ToolControlSystem.Enums;

namespace ToolControlGUI
{
    public class ThreadHelper : BaseThreadHelper
    {
        public static T LaunchOnUIThreadWithExceptionsOnCallingThread<T>(Func<T> function)
        {
            // The Action overload cannot return a value, so the function writes its result into
            // this captured local.
            T result = default(T);
            LaunchOnUIThreadWithExceptionsOnCallingThread(() => { result = function(); });
            return result;
        }

        public static Task BackgroundTaskWithDisplayHandler(ConditionLocations location, IDisplayManagerBase info, Action action, Action errorCallback = null)
        {
            return ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(location, info, action, errorCallback);
        }

        public static Task BackgroundTaskWithErrorCallback(ConditionLocations location, Action<ToolControlSystem.ConditionInfo> errorCallback, Action action)
        {
            return ErrorHandlerFactory.BackgroundTaskWithErrorCallback(location, errorCallback, action);
        }

        public static Task LaunchOnUIThreadNoExceptionHandlingAsync(Action action)
        {
            var context = UIContext;
            if (context == null)
            {
                // Without a UI context the action runs on the thread pool, and its exceptions
                // fault the returned task.
                return Task.Run(action);
            }
            var done = new TaskCompletionSource<bool>();
            // Post returns immediately; the completion source lets callers await the action and
            // receive its exception as a faulted task instead of it being thrown on the UI thread.
            context.Post(x =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            return done.Task;
        }

        public static Task LaunchOnUIThreadWithExceptionLoggingAsync(Action action)
        {
            return LaunchOnUIThreadNoExceptionHandlingAsync(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Exceptions are logged and swallowed, so the returned task completes normally
                    // even when the action fails.
                    Log.Write(e);
                }
            });
        }

        public static void RefreshCommandCanExecute()
        {
            LaunchOnUIThreadWithExceptionsOnCallingThread(CommandManager.InvalidateRequerySuggested);
        }

        public static void MoveCurrentToOnUIThread(ICollectionView view, object item)
        {
            LaunchOnUIThreadWithExceptionsOnCallingThread(() => view?.MoveCurrentTo(item));
        }

        public static void RefreshOnUIThread(ICollectionView view, bool asynchronous = false, Action onRefreshed = null)
        {
            if (view == null)
            {
                return;
            }
            Action refresh = () =>
            {
                view.Refresh();
                onRefreshed?.Invoke();
            };
            // The asynchronous path is fire-and-forget: the caller is not told when the refresh
            // and onRefreshed run or whether they failed. With no UI context it falls back to the
            // synchronous path.
            if (asynchronous && UIContext != null)
            {
                UIContext.Post(x => refresh(), null);
                return;
            }
            LaunchOnUIThreadWithExceptionsOnCallingThread(refresh);
        }
    }

    public static class ThreadHelperExtensions
    {
        public static void RefreshOnUIThread(this ICollectionView view, bool asynchronous = false, Action onRefreshed = null)
        {
            ThreadHelper.RefreshOnUIThread(view, asynchronous, onRefreshed);
        }
    }

    public static class BaseThreadHelperExtensions
    {
        /// <summary>
        /// An extension block that adds a static RefreshOnUIThread to BaseThreadHelper, so
        /// BaseThreadHelper.RefreshOnUIThread(view) can be called.
        /// </summary>
        extension(BaseThreadHelper)
        {
            public static void RefreshOnUIThread(ICollectionView view, bool asynchronous = false, Action onRefreshed = null)
            {
                ThreadHelper.RefreshOnUIThread(view, asynchronous, onRefreshed);
            }
        }
    }
}
