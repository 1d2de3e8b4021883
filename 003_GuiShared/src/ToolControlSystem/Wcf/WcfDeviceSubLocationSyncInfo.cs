using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    //  The sub-locations right under a joining device's location, with the ids they have on the device
    [DataContract]
    public class WcfDeviceSubLocationSyncInfo
    {
        [DataMember]
        public int LocationId { get; set; }

        [DataMember]
        public List<WcfDeviceLocationSyncInfo> SubLocations { get; set; }
    }

    //  One location of a device: its device ids, and the update that carries the id the service gives it
    [DataContract]
    public class WcfDeviceLocationSyncInfo
    {
        [DataMember]
        public int LocalLocationId { get; set; }

        [DataMember]
        public int LocalParentId { get; set; }

        [DataMember]
        public WcfLocationUpdate LocationUpdate { get; set; }
    }
}
