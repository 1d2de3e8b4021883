using System;
using System.ComponentModel;
using ToolControlOperations;

namespace ToolControlGUI
{
    public class ThreadHelper : BaseThreadHelper
    {
        public static T LaunchOnUIThreadWithExceptionsOnCallingThread<T>(Func<T> function)
        {
            T result = default(T);
            LaunchOnUIThreadWithExceptionsOnCallingThread(() => { result = function(); });
            return result;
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
        extension(BaseThreadHelper)
        {
            public static void RefreshOnUIThread(ICollectionView view, bool asynchronous = false, Action onRefreshed = null)
            {
                ThreadHelper.RefreshOnUIThread(view, asynchronous, onRefreshed);
            }
        }
    }
}
