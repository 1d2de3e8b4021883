using Common.EventAggregator.Events;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Events
{
    //  A tool in process at the locker hub moved a step (dropped off, delivered, received)
    public class TipProcessTransitionEvent : PubSubEvent<TipProcessTransitions> { }
}
