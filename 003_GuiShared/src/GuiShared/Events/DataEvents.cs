/*
 * Event types that carry service data to subscribers: event log and file transfer request arrays,
 * notification and service parameter updates, and the employee or location for login and
 * current-user changes.
 */
using Common.EventAggregator.Events;
using ToolControlSystem.Wcf;

namespace GuiShared.Events
{
    //  Published with the rows themselves
    public class EventUpdateEvent : PubSubEvent<WcfEventLog[]> { }
    public class FileTransferRequestUpdateEvent : PubSubEvent<WcfFileTransferRequest[]> { }
    public class NotificationUpdateEvent : PubSubEvent<WcfNotificationUpdate> { }
    public class ServiceParametersUpdateEvent : PubSubEvent<WcfServiceParameters> { }
    public class LogInStartEvent : PubSubEvent<WcfEmployee> { }
    public class CurrentEmployeeUpdatedEvent : PubSubEvent<WcfEmployee> { }
    public class CurrentLocationUpdatedEvent : PubSubEvent<WcfLocation> { }
}
