/*
 * Encodes an image as a JPEG at the path that FileTypesLocator derives from a file transfer
 * request. By default it also stores that request in the database and returns it.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Common;
using GuiShared;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    //  Writes a camera image as a JPEG into this machine's archive images; the request that sends it to the service is queued on request
    public static class WebCamImageSaver
    {
        public static WcfFileTransferRequest SaveImage(BitmapSource image, string fileName, DateTime timeStamp, IDisplayManagerBase info, int imageQuality,
            BitmapMetadata metadata, bool generateFileTransferRequest = true)
        {
            var request = new WcfFileTransferRequest { Type = FileTypes.TJpgFile, FileName = fileName, TimeStampTicks = timeStamp.Ticks };
            // The request's type, file name and timestamp decide where the file is written.
            var locator = new FileTypesLocator(request);
            Directory.CreateDirectory(locator.Directory);
            var encoder = new JpegBitmapEncoder { QualityLevel = imageQuality };
            encoder.Frames.Add(BitmapFrame.Create(image, null, metadata, null));
            // File.Create replaces any existing file at the same path.
            using (var stream = File.Create(locator.FullPath))
            {
                encoder.Save(stream);
            }
            Log.Write($"Image saved: {locator.FullPath}");
            if (!generateFileTransferRequest)
            {
                return null;
            }
            // The image is already on disk before its request is stored.
            using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                new FileTransferRequestDb(conn).Add(request);
            }
            return request;
        }
    }
}
