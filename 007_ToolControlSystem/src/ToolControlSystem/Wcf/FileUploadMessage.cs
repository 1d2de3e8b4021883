using System.IO;
using System.ServiceModel;

namespace ToolControlSystem.Wcf
{
    //  A file sent to the service: the request and token travel as headers, the file as the streamed body
    [MessageContract]
    public class FileUploadMessage
    {
        [MessageHeader]
        public WcfFileTransferRequest FileInfo { get; set; }

        [MessageHeader]
        public string Token { get; set; }

        [MessageBodyMember]
        public Stream Data { get; set; }
    }
}
