/*
 * Where a subscriber runs: publisher's thread, UI context, or pool thread.
 */
namespace Common.EventAggregator.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread,
    }
}
