/*
 * Two switches that turn off GZip and BinaryFormatter streaming.
 */
namespace ToolControlSystem.ServiceInterface
{
    public class ServicePreferences
    {
        public bool DisableGZipStreaming { get; set; }

        public bool DisableBinaryFormatterStreaming { get; set; }
    }
}
