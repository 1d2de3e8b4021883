/*
 * Fetches an event object by its type; EventManager implements it.
 */
using Common.EventAggregator.Events;

namespace Common.EventAggregator
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }
}
