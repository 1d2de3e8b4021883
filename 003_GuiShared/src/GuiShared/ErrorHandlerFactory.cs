using System;
using System.Threading.Tasks;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared
{
    //  The program's error handler (info.ErrorHandlerFactory): runs the work and deals with a failure as handlerType says
    public delegate void ErrorHandlerDelegate(Action action, ConditionLocations location, HandlerType handlerType = HandlerType.DisplayOverlay);

    public static class ErrorHandlerFactory
    {
        /// <summary>
        /// Runs the work on a pool thread; a failure is logged and shown in an error overlay, and errorCallback
        /// runs when the user closes it.
        /// </summary>
        public static Task BackgroundTaskWithDisplayHandler(ConditionLocations location, IDisplayManagerBase info, Action action, Action errorCallback = null)
        {
            return Task.Run(() => ExceptionHelper.ExceptionDisplayHandler(location, info, action, errorCallback));
        }

        /// <summary>
        /// Runs the work on a pool thread; a failure is logged and given to errorCallback as a condition at the location given.
        /// </summary>
        public static Task BackgroundTaskWithErrorCallback(ConditionLocations location, Action<ConditionInfo> errorCallback, Action action)
        {
            return Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    var condition = (e as ToolControlException)?.Condition ?? new ConditionInfo(ConditionCodes.SoftwareFailure, location, e.Message);
                    Log.Write(Log.Type.Error, $"{condition.DevInfo()}{Environment.NewLine}{e}");
                    errorCallback(condition);
                }
            });
        }
    }
}
