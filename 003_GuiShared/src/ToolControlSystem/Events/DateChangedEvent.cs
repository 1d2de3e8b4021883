/*
 * A pub-sub event with an object payload, for date changes.
 */
using Common.EventAggregator.Events;

namespace ToolControlSystem.Events
{
    public class DateChangedEvent : PubSubEvent<object> { }
}
