using System;
using System.Reflection;

namespace ToolControl.Tests.GuiShared
{
    //  A contract played by a test (the service, the info object): each call is answered from the operation's name and arguments
    public class Answers : DispatchProxy
    {
        public Func<string, object[], object> Answer;

        /// <summary>
        /// Property reads and writes arrive here too, as their accessor methods, so answers must
        /// match names like get_X.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) => Answer(method.Name, args);

        public static T Create<T>(Func<string, object[], object> answer)
        {
            var proxy = DispatchProxy.Create<T, Answers>();
            ((Answers)(object)proxy).Answer = answer;
            return proxy;
        }
    }
}
