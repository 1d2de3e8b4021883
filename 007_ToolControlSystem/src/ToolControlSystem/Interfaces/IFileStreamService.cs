using System.IO;
using System.ServiceModel;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    //  The service's streaming contract: data sets and files go as streams, the stream token authorises them
    [ServiceContract]
    public interface IFileStreamService
    {
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        Stream DbStream(WcfDbStreamRequest request, string token);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        Stream DownloadFile(WcfFileTransferRequest request, string token);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void UploadFile(FileUploadMessage upload);
    }
}
