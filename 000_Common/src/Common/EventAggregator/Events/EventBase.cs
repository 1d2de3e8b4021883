/*
 * Base of every event; carries the aggregator's UI synchronization context.
 */
using System.Threading;

namespace Common.EventAggregator.Events
{
    public abstract class EventBase
    {
        internal SynchronizationContext UiContext { get; set; }
    }
}
