using Common.EventAggregator.Events;
using GuiShared.ViewModels;

namespace GuiShared.Events
{
    //  An overlay asks the program to show it (the program activates it, and drops it when it finishes)
    public class OverlayLaunchRequestEvent : PubSubEvent<AbstractOverlayBaseVM> { }
}
