using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    //  The service's answer to a device connecting: the software version devices run, and its streaming port
    [DataContract]
    public class WcfBasicConnectionInfo
    {
        [DataMember]
        public string SoftwareVersion { get; set; }

        [DataMember]
        public int StreamingPort { get; set; }
    }
}
