using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    //  The service's answer to a drop-off device's log in
    [DataContract]
    public class WcfDropOffDeviceLogInInfo
    {
        [DataMember]
        public WcfEmployee Employee { get; set; }
    }
}
