using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    //  The quantity monitors of a location, for one part number or all of them
    [DataContract]
    public class WcfDbToolQuantityMonitorStreamRequest : WcfDbStreamRequest
    {
        [DataMember]
        public int LocationId { get; set; }

        [DataMember]
        public int? MasterToolId { get; set; }
    }
}
