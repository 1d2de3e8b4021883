using Common.EventAggregator.Events;

namespace ToolControlDevice.Events
{
    //  The lock changed without a command: true when it locked, false when it unlocked
    public class SpontaneousLockStateChangeEvent : PubSubEvent<bool> { }
}
