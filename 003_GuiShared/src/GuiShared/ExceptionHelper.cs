using System;
using Common;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// Runs the work on this thread; a failure is logged and shown in an error overlay, and errorCallback
        /// runs when the user closes it.
        /// </summary>
        public static void ExceptionDisplayHandler(ConditionLocations location, IDisplayManagerBase info, Action action, Action errorCallback = null)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var condition = (e as ToolControlException)?.Condition ?? new ConditionInfo(ConditionCodes.SoftwareFailure, location, e.Message);
                Log.Write(Log.Type.Error, $"{condition.DevInfo()}{Environment.NewLine}{e}");
                new ErrorMessageOverlayVM(condition, info, errorCallback).Launch();
            }
        }
    }
}
