using System;
using System.Windows.Input;
using GuiShared;
using ToolControlOperations;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    //  A command that runs its work through the program's error handler (mainThreadOnly: on the UI thread);
    //  WPF asks it again whether it can run when the user acts
    public class AdvancedCommand : ICommand
    {
        private readonly ErrorHandlerDelegate mErrorHandler;
        private readonly ConditionLocations mLocation;
        private readonly HandlerType mExceptionHandler;
        private readonly bool mMainThreadOnly;

        public AdvancedCommand(ErrorHandlerDelegate errorHandler, ConditionLocations location, HandlerType exceptionHandler = HandlerType.DisplayOverlay, bool mainThreadOnly = false)
        {
            mErrorHandler = errorHandler;
            mLocation = location;
            mExceptionHandler = exceptionHandler;
            mMainThreadOnly = mainThreadOnly;
        }

        public AdvancedCommand(ErrorHandlerDelegate errorHandler, ConditionLocations location, bool mainThreadOnly)
            : this(errorHandler, location, HandlerType.DisplayOverlay, mainThreadOnly)
        {
        }

        public Predicate<object> CanExecuteDelegate { get; set; }
        public Action<object> ExecuteDelegate { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteDelegate?.Invoke(parameter) ?? true;
        }

        public void Execute(object parameter)
        {
            Action work = () => mErrorHandler(() => ExecuteDelegate?.Invoke(parameter), mLocation, mExceptionHandler);
            if (mMainThreadOnly)
            {
                BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(work);
            }
            else
            {
                work();
            }
        }
    }
}
