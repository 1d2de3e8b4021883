/*
 * Holds the root location id that builders log as the parent location.
 */
namespace ToolControlSystem.EventLog
{
    public static partial class EventLog
    {
        public const int ROOT_LOCATION_ID = 1;
    }
}
