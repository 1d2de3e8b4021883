/*
 * Lets a subclass follow another object's property changes, keeping a table of the handlers it
 * attached so each can be detached again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Common
{
    public partial class NotifyPropertyChangedBase
    {
        /// <summary>
        /// Not serialized, since the handlers belong to live objects; it is created on the first
        /// add.
        /// </summary>
        [NonSerialized]
        private Dictionary<INotifyPropertyChanged, PropertyChangedEventHandler> mPropertyChangeHandlers;

        //  Runs onChange whenever a property of the source changes, until removed
        protected void AddPropertyChangeHandler(INotifyPropertyChanged source, Action onChange)
        {
            // Detaching first keeps at most one handler per source, so adding twice does not run
            // onChange twice.
            RemovePropertyChangeHandler(source);
            PropertyChangedEventHandler handler = (sender, e) => onChange();
            mPropertyChangeHandlers = mPropertyChangeHandlers ?? new Dictionary<INotifyPropertyChanged, PropertyChangedEventHandler>();
            mPropertyChangeHandlers[source] = handler;
            source.PropertyChanged += handler;
        }

        protected void RemovePropertyChangeHandler(INotifyPropertyChanged source)
        {
            if (source != null && mPropertyChangeHandlers != null && mPropertyChangeHandlers.TryGetValue(source, out var handler))
            {
                source.PropertyChanged -= handler;
                mPropertyChangeHandlers.Remove(source);
            }
        }
    }
}
