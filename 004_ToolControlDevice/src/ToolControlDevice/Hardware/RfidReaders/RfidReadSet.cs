using System.Collections.Generic;

namespace ToolControlDevice.Hardware.RfidReaders
{
    //  The tags one read of the RFID readers found
    public class RfidReadSet
    {
        public List<ReadTagInfo> ReadTagInfoList { get; } = new List<ReadTagInfo>();
    }

    public class ReadTagInfo
    {
        public string EpcTag { get; set; }
    }
}
