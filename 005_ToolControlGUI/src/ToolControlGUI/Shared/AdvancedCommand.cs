/*
 * Adapts a pair of delegates to WPF's ICommand. CanExecute calls the predicate and, if it throws,
 * logs the exception and falls back to a fixed answer. Execute optionally logs the use, then hands
 * the work to the error-handler delegate with the command's location and handler type, wrapping it
 * in a UI-thread launch first when mainThreadOnly is set. CanExecuteChanged is forwarded to
 * CommandManager.RequerySuggested, so the enabled state is re-read on WPF's general requery rather
 * than raised by the command itself.
 */
using System;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    //  A command whose work runs through the program's error handler at its location; WPF asks again whether it can run
    public class AdvancedCommand : ICommand
    {
        private readonly ErrorHandlerDelegate mErrorHandler;
        private readonly ConditionLocations mLocation;
        private readonly HandlerType mHandlerType;
        private readonly bool mTrack;
        private readonly bool mMainThreadOnly;
        private readonly bool mTryShowEnabled;

        public Action<object> ExecuteDelegate { get; set; }
        public Predicate<object> CanExecuteDelegate { get; set; }

        /// <param name="track">log each use of the command</param>
        /// <param name="mainThreadOnly">the work runs on the UI thread</param>
        /// <param name="tryShowEnabled">shown enabled when asking whether it can run fails</param>
        public AdvancedCommand(ErrorHandlerDelegate errorHandler, ConditionLocations location, HandlerType exceptionHandler = HandlerType.DisplayOverlay,
            bool track = false, bool mainThreadOnly = false, bool tryShowEnabled = false)
        {
            mErrorHandler = errorHandler;
            mLocation = location;
            mHandlerType = exceptionHandler;
            mTrack = track;
            mMainThreadOnly = mainThreadOnly;
            mTryShowEnabled = tryShowEnabled;
        }

        public AdvancedCommand(ErrorHandlerDelegate errorHandler, ConditionLocations location, bool track)
            : this(errorHandler, location, HandlerType.DisplayOverlay, track)
        {
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            try
            {
                // With no predicate the command counts as runnable. For example, LogoutCommand in
                // the session summary sets only ExecuteDelegate and is always enabled.
                return CanExecuteDelegate?.Invoke(parameter) ?? true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                // A throwing predicate leaves the command enabled only when tryShowEnabled was
                // set. With the default false it shows disabled.
                return mTryShowEnabled;
            }
        }

        public void Execute(object parameter)
        {
            if (mTrack)
            {
                Log.Write(Log.Type.Activity, $"Command {mLocation}");
            }
            // The parameter is captured so both paths run the same work. A null ExecuteDelegate
            // makes the work a no-op that still passes through the error handler.
            Action work = () => ExecuteDelegate?.Invoke(parameter);
            if (mMainThreadOnly)
            {
                // On this path the error handler wraps the call that launches the work on the UI
                // thread, rather than wrapping the work directly.
                mErrorHandler(() => ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(work), mLocation, mHandlerType);
            }
            else
            {
                mErrorHandler(work, mLocation, mHandlerType);
            }
        }
    }
}
