using System;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    //  The badge scanner format of a device: its config file is fetched by its time stamp
    [DataContract]
    public class WcfBadgeScannerFormat
    {
        [DataMember]
        public DateTime ConfigFileTimeStamp { get; set; }
    }
}
