using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    //  The tools issued to an employee that lock them out of further issues
    [DataContract]
    public class WcfToolDisplay_IssuedToolLockOut_StreamRequest : WcfDbStreamRequest
    {
        public WcfToolDisplay_IssuedToolLockOut_StreamRequest(int filterByEmployeeId)
        {
            DataType = DbStreamDataTypes.ToolDisplayDownload;
            FilterByEmployeeId = filterByEmployeeId;
        }

        [DataMember]
        public int FilterByEmployeeId { get; set; }
    }
}
