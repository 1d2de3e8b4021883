using System;
using System.IO;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    public static class StreamingInfoExtensions
    {
        public static Stream PullFileFromService(this IStreamingInfo streamInfo, WcfFileTransferRequest request)
        {
            return streamInfo.StreamInterface.DownloadFile(request, streamInfo.StreamToken);
        }

        public static void PushFileToService(this IStreamingInfo streamInfo, WcfFileTransferRequest request, Func<Stream> getStream)
        {
            using (Stream data = getStream())
            {
                streamInfo.StreamInterface.UploadFile(new FileUploadMessage { FileInfo = request, Token = streamInfo.StreamToken, Data = data });
            }
        }
    }
}
