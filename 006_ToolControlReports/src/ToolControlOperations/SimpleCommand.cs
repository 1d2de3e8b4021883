/*
 * Wraps two optional delegates as an ICommand: with no CanExecuteDelegate the command may always
 * run, and with no ExecuteDelegate, Execute does nothing.
 */
using System;
using System.Windows.Input;

namespace ToolControlOperations
{
    public class SimpleCommand : ICommand
    {
        public Predicate<object> CanExecuteDelegate { get; set; }

        public Action<object> ExecuteDelegate { get; set; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return CanExecuteDelegate == null || CanExecuteDelegate(parameter);
        }

        public void Execute(object parameter)
        {
            ExecuteDelegate?.Invoke(parameter);
        }
    }
}
