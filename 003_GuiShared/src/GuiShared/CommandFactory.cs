/*
 * Builds ICommand objects whose execution always goes through the factory's error handler,
 * together with the command's condition location and handler type. The factory remembers the
 * SynchronizationContext that is current when it is built. It keeps weak references to every
 * command it makes, so RefreshCommandCanExecute can make each live command raise CanExecuteChanged
 * on that context without keeping any command alive. Commands tied to a source also raise
 * CanExecuteChanged again on each PropertyChanged of that source.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using Common;
using ToolControlSystem.Enums;

namespace GuiShared
{
    //  Makes the commands the screens bind (info.CommandFactory): each runs its work through the program's
    //  error handler, and one tied to a property of its source says again whether it can run when that source changes
    public class CommandFactory
    {
        private readonly ErrorHandlerDelegate mErrorHandler;
        /// <summary>
        /// Captured at construction, so build the factory on the UI thread; with no context, the
        /// events and posts below run on whatever thread calls them.
        /// </summary>
        private readonly SynchronizationContext mUiContext;
        private readonly Action mRefreshOtherCommands;
        private readonly System.Collections.Generic.List<WeakReference<FactoryCommand>> mCommands = new System.Collections.Generic.List<WeakReference<FactoryCommand>>();

        public CommandFactory(ErrorHandlerDelegate errorHandler, Action refreshOtherCommands = null)
        {
            mErrorHandler = errorHandler;
            mRefreshOtherCommands = refreshOtherCommands;
            mUiContext = SynchronizationContext.Current;
        }

        /// <param name="tracK">log each use of the command</param>
        /// <param name="withParam">whether the command can run at all</param>
        /// <param name="requiresSelection">the command runs only with a parameter (a selected item)</param>
        /// <param name="localOverlayInstance">the overlay the command launches is made on this program's UI thread, whichever thread runs the command</param>
        public ICommand Create(Action<object> executeMethod, ConditionLocations valueLocation, HandlerType handlerType = HandlerType.DisplayOverlay,
            bool tracK = false, bool withParam = true, bool requiresSelection = false, bool localOverlayInstance = false)
        {
            // Example: requiresSelection true with a null parameter gives false; requiresSelection
            // false ignores the parameter.
            return new FactoryCommand(this, executeMethod, p => withParam && (!requiresSelection || p != null), valueLocation, handlerType, tracK, localOverlayInstance);
        }

        public ICommand Create<TSource, TProperty>(Action<object> executeMethod, TSource source, Func<TSource, TProperty> property, Func<TProperty, bool> canExecute,
            ConditionLocations valueLocation, HandlerType handlerType = HandlerType.DisplayOverlay, bool tracK = false)
            where TSource : INotifyPropertyChanged
        {
            var command = new FactoryCommand(this, executeMethod, p => canExecute(property(source)), valueLocation, handlerType, tracK);
            // Any property change raises CanExecuteChanged again, not only a change to the
            // property read here; the handler holds the command, so the source keeps it alive.
            source.PropertyChanged += (s, e) => command.RaiseCanExecuteChanged();
            return command;
        }

        public ICommand Create<TSource, TProperty>(Action executeMethod, TSource source, Func<TSource, TProperty> property, Func<TProperty, bool> canExecute,
            ConditionLocations valueLocation, HandlerType handlerType = HandlerType.DisplayOverlay, bool tracK = false)
            where TSource : INotifyPropertyChanged
        {
            return Create(p => executeMethod(), source, property, canExecute, valueLocation, handlerType, tracK);
        }

        /// <summary>
        /// Runs the extra refresh action first, then drops commands already collected and raises
        /// CanExecuteChanged on the rest.
        /// </summary>
        public void RefreshCommandCanExecute()
        {
            mRefreshOtherCommands?.Invoke();
            lock (mCommands)
            {
                mCommands.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var reference in mCommands)
                {
                    // A command can still be collected between RemoveAll and this point, so its
                    // target is tested again here.
                    if (reference.TryGetTarget(out var command))
                    {
                        command.RaiseCanExecuteChanged();
                    }
                }
            }
        }

        private class FactoryCommand : ICommand
        {
            private readonly CommandFactory mFactory;
            private readonly Action<object> mExecute;
            private readonly Predicate<object> mCanExecute;
            private readonly ConditionLocations mLocation;
            private readonly HandlerType mHandlerType;
            private readonly bool mTrack;
            private readonly bool mLocalOverlayInstance;

            public event EventHandler CanExecuteChanged;

            public FactoryCommand(CommandFactory factory, Action<object> execute, Predicate<object> canExecute, ConditionLocations location, HandlerType handlerType, bool track,
                bool localOverlayInstance = false)
            {
                mFactory = factory;
                mExecute = execute;
                mCanExecute = canExecute;
                mLocation = location;
                mHandlerType = handlerType;
                mTrack = track;
                mLocalOverlayInstance = localOverlayInstance;
                lock (factory.mCommands)
                {
                    // Held weakly, so a command the screens no longer hold can be collected even
                    // though the factory lists it.
                    factory.mCommands.Add(new WeakReference<FactoryCommand>(this));
                }
            }

            public bool CanExecute(object parameter)
            {
                return mCanExecute(parameter);
            }

            public void Execute(object parameter)
            {
                var context = mFactory.mUiContext;
                // Off the captured UI thread, the whole call is posted back to that thread and
                // this call returns at once, before the work runs; on that thread the work runs
                // straight away.
                if (mLocalOverlayInstance && context != null && context != SynchronizationContext.Current)
                {
                    context.Post(s => Execute(parameter), null);
                    return;
                }
                if (mTrack)
                {
                    Log.Write(Log.Type.Activity, $"Command {mLocation}");
                }
                // The work itself runs inside the error handler, which decides how failures are
                // shown for this location and handler type.
                mFactory.mErrorHandler(() => mExecute(parameter), mLocation, mHandlerType);
            }

            public void RaiseCanExecuteChanged()
            {
                var context = mFactory.mUiContext;
                // With no captured context, or when already on it, the handlers run now; otherwise
                // the event is posted and raised later on the UI thread.
                if (context == null || context == SynchronizationContext.Current)
                {
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    context.Post(s => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
                }
            }
        }
    }
}
