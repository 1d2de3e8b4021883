using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    //  The event logs a history view asks the service for (WcfDbStreamRequest.EventData)
    [DataContract]
    public class WcfDbEventStreamRequest
    {
    }
}
