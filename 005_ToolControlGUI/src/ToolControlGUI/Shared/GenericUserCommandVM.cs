/*
 * Describes one user choice for display and wraps its action in an AdvancedCommand that logs each
 * use and runs under the given error-handler location and handler type.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    //  A choice offered to the user on a screen: its symbol, its text, its colour and what it does
    public interface IGenericUserFunction
    {
        string Symbol { get; }
        string Text { get; }
        Brush Background { get; }
        ICommand Command { get; }
    }

    public class GenericUserCommandVM : IGenericUserFunction
    {
        public string Symbol { get; }
        public string Text { get; }
        public Brush Background { get; }
        public ICommand Command { get; }

        public GenericUserCommandVM(string symbol, string text, Brush background, Action action, IDisplayManagerInfo info, ConditionLocations location, HandlerType handlerType)
        {
            Symbol = symbol;
            Text = text;
            Background = background;
            // No can-execute predicate is set, so the command is always enabled; each run is
            // logged and passed through the error handler.
            Command = new AdvancedCommand(info.ErrorHandlerFactory, location, handlerType, true)
            {
                ExecuteDelegate = x => action()
            };
        }
    }
}
