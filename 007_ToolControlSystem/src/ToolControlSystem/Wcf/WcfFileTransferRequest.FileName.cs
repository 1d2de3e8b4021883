using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    public partial class WcfFileTransferRequest
    {
        [DataMember]
        public string FileName { get; set; }
    }
}
