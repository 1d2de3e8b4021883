/*
 * Moves files to and from the service over the stream channel of an IStreamingInfo, and passes its
 * stream token with each request. A download hands back the service's stream. An upload sends the
 * caller's stream as one message and disposes of it afterwards.
 */
using System;
using System.IO;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    public static class StreamingInfoExtensions
    {
        public static Stream PullFileFromService(this IStreamingInfo streamInfo, WcfFileTransferRequest request)
        {
            return StreamInterface(streamInfo).DownloadFile(request, streamInfo.StreamToken);
        }

        public static void PushFileToService(this IStreamingInfo streamInfo, WcfFileTransferRequest request, Func<Stream> getStream)
        {
            // This check runs before getStream, so no local stream is opened when there is no
            // connection.
            var streamInterface = StreamInterface(streamInfo);
            using (Stream data = getStream())
            {
                streamInterface.UploadFile(new FileUploadMessage { FileInfo = request, Token = streamInfo.StreamToken, Data = data });
            }
        }

        //  No stream channel (no service connection): the file cannot go, as FileGetter reports it
        private static IFileStreamService StreamInterface(IStreamingInfo streamInfo)
        {
            return streamInfo.StreamInterface ?? throw new ToolControlException(new ConditionInfo(ConditionCodes.ConnectionNeeded, ConditionLocations.FILE_TRANSFER, GUIStrings.ServiceConnectionRequired));
        }
    }
}
