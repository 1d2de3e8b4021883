/*
 * Published with the employee for whom the front door is to be unlocked.
 */
using Common.EventAggregator.Events;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Events
{
    public class FrontDoorUnlockRequestEvent : PubSubEvent<WcfEmployee> { }
}
