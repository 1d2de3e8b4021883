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

        /// <summary>
        /// Runs the work; a failure that is not a ToolControlException already becomes one, at the location given
        /// </summary>
        public static void ConvertToToolControlWrapper(ConditionLocations location, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e) when (!(e is ToolControlException))
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.SoftwareFailure, location, e.Message), e);
            }
        }

        //  The text a user is shown for a condition: its short display, and its details when it has any
        public static string DisplayStringForConditionInfo(ConditionInfo condition)
        {
            return string.IsNullOrEmpty(condition.Details) ? condition.ShortDisplay : condition.ShortDisplay + Environment.NewLine + condition.Details;
        }

        public static string DisplayStringForToolControlException(ToolControlException e)
        {
            return DisplayStringForConditionInfo(e.Condition);
        }
    }
}
