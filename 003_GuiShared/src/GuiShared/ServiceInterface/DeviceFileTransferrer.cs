using System;
using System.IO;
using Common;
using Common.EventAggregator;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using GuiShared.FileManagement;

namespace GuiShared.ServiceInterface
{
    //  Carries out a file transfer request between this machine's file for the request and the service
    public static class DeviceFileTransferrer
    {
        /// <returns>what to run once the request is done, or null</returns>
        public static Action<IEventAggregator> PerformFileTransferRequest(WcfFileTransferRequest request, IStreamingInfo streamInfo)
        {
            var locator = new FileTypesLocator(request);
            if (request.DownloadFromService)
            {
                Log.Write($"Downloading {locator.FullPath}: {request.LogInfo()}");
                using (Stream download = streamInfo.PullFileFromService(request))
                {
                    new FileReceiver(new FileTransferInfo(locator.FileName, locator.Directory, false, 300300), null, null, null).Push(download);
                }
            }
            else
            {
                Log.Write($"Uploading {locator.FullPath}: {request.LogInfo()}");
                streamInfo.PushFileToService(request, () => FilePusher.GetFileStream(locator.FullPath));
            }
            return null;
        }
    }
}
