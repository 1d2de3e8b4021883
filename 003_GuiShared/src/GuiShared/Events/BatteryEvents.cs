/*
 * Two event types carry battery state: one with the control status, one with the status monitor.
 */
using Common.EventAggregator.Events;
using GuiShared.Device.Hardware.BatteryStatus;

namespace GuiShared.Events
{
    public class BatteryStatusUpdatedEvent : PubSubEvent<BatteryControlStatus> { }
    public class BatteryStatusNoteableChangeEvent : PubSubEvent<BatteryStatusMonitor> { }
}
