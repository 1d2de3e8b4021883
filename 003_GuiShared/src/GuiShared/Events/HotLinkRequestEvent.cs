/*
 * Defines the event that carries hot-link navigation info to its subscribers.
 */
using Common.EventAggregator.Events;
using ToolControlSystem.DisplayClasses;

namespace GuiShared.Events
{
    public class HotLinkRequestEvent : PubSubEvent<HotLinkNavigationInfo> { }
}
