/*
 * Events for tool detection: summary data available, a drawer's processing complete, and a
 * drawer's training signatures updated, carrying an int.
 */
using Common.EventAggregator.Events;
using ToolControlDevice.Hardware.CameraBoard;
using ToolDetectionMonitor;

namespace ToolControlDevice.Events
{
    public class ToolDetectionDataAvailableEvent : PubSubEvent<ToolDetectionSummaryData> { }
    public class ToolDetectionDataProcessingCompleteEvent : PubSubEvent<ToolBoxDrawerProcessingCompleteEventData> { }
    public class DrawerTrainingSignaturesUpdatedEvent : PubSubEvent<int> { }
}
