/*
 * Event that carries updated admin preferences to its subscribers.
 */
using Common.EventAggregator.Events;

namespace ToolControlGUI.AdminClient
{
    public class AdminPreferencesUpdateEvent : PubSubEvent<AdminPreferences> { }
}
