using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    //  A data set the service streams: the kind of rows, and the key that selects them (a location id)
    [DataContract]
    [KnownType(typeof(WcfDbToolQuantityMonitorStreamRequest)), KnownType(typeof(WcfCustomizationStreamRequest))]
    [KnownType(typeof(WcfToolDisplay_DropOffCandidate_StreamRequest)), KnownType(typeof(WcfToolDisplay_IssuedToolLockOut_StreamRequest))]
    public class WcfDbStreamRequest
    {
        [DataMember]
        public DbStreamDataTypes DataType { get; set; }

        [DataMember]
        public int? DataKey { get; set; }

        [DataMember]
        public WcfDbEventStreamRequest EventData { get; set; }
    }
}
