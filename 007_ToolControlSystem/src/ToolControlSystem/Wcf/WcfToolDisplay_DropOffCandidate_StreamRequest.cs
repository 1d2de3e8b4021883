using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    //  The tools issued to an employee that another employee may drop off for them
    [DataContract]
    public class WcfToolDisplay_DropOffCandidate_StreamRequest : WcfDbStreamRequest
    {
        public WcfToolDisplay_DropOffCandidate_StreamRequest(int filterByEmployeeId, int requestingEmployeeId)
        {
            DataType = DbStreamDataTypes.ToolDisplayDownload;
            FilterByEmployeeId = filterByEmployeeId;
            RequestingEmployeeId = requestingEmployeeId;
        }

        [DataMember]
        public int FilterByEmployeeId { get; set; }

        [DataMember]
        public int RequestingEmployeeId { get; set; }
    }
}
