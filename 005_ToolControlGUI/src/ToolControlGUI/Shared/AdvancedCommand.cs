using System;
using System.Windows.Input;
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class AdvancedCommand : ICommand
    {
        private readonly ErrorHandlerDelegate mErrorHandler;
        private readonly ConditionLocations mLocation;
        private readonly HandlerType mHandlerType;
        private readonly bool mMainThreadOnly;

        public AdvancedCommand(ErrorHandlerDelegate errorHandler, ConditionLocations location, HandlerType exceptionHandler = HandlerType.DisplayOverlay, bool mainThreadOnly = false)
        {
            mErrorHandler = errorHandler;
            mLocation = location;
            mHandlerType = exceptionHandler;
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
            return CanExecuteDelegate == null || CanExecuteDelegate(parameter);
        }

        public void Execute(object parameter)
        {
            if (mMainThreadOnly)
            {
                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mErrorHandler(() => ExecuteDelegate?.Invoke(parameter), mLocation, mHandlerType));
                return;
            }
            mErrorHandler(() => ExecuteDelegate?.Invoke(parameter), mLocation, mHandlerType);
        }
    }
}
