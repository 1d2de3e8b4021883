using System;
using ToolControlSystem.Enums;

namespace GuiShared
{
    //  info.ErrorHandlerFactory.Get(...): the work wrapped in the program's error handler, to run later (a callback)
    public static class ErrorHandlerDelegateExtensions
    {
        public static Action Get(this ErrorHandlerDelegate handler, Action action, ConditionLocations location, HandlerType handlerType = HandlerType.DisplayOverlay)
        {
            return () => handler(action, location, handlerType);
        }

        public static Action<T> Get<T>(this ErrorHandlerDelegate handler, Action<T> action, ConditionLocations location, HandlerType handlerType = HandlerType.DisplayOverlay)
        {
            return x => handler(() => action(x), location, handlerType);
        }
    }
}
