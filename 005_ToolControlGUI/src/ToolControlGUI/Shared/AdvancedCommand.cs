using System;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class AdvancedCommand : ICommand
    {
        private readonly ErrorHandlerDelegate mErrorHandler;
        private readonly ConditionLocations mLocation;
        private readonly HandlerType mHandlerType;
        private readonly bool mTrack;

        public AdvancedCommand(ErrorHandlerDelegate errorHandler, ConditionLocations location, HandlerType handlerType = HandlerType.DisplayOverlay, bool track = false)
        {
            mErrorHandler = errorHandler;
            mLocation = location;
            mHandlerType = handlerType;
            mTrack = track;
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
            if (mTrack)
            {
                Log.Write(Log.Type.Activity, $"Command {mLocation}");
            }
            mErrorHandler(() => ExecuteDelegate?.Invoke(parameter), mLocation, mHandlerType);
        }
    }
}
