using System;
using System.Collections.Generic;
using System.Threading;
using Common.EventAggregator.Events;

namespace Common.EventAggregator
{
    /// <summary>
    /// Holds one instance of each event type. Subscribers asking for the UI thread are called
    /// on the synchronization context that was current when the aggregator was created.
    /// </summary>
    public class EventManager : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> mEvents = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext mUiContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (mEvents)
            {
                if (!mEvents.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType { UiContext = mUiContext };
                    mEvents[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }
}
