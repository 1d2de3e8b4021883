namespace ToolControlSystem.Interfaces
{
    //  What the service finds for a scanned tag the device does not know: a tool (WcfToolDisplay) or a tracking bag (WcfTrackingBag)
    public interface ITagLookupResult : ILoggable
    {
    }
}
