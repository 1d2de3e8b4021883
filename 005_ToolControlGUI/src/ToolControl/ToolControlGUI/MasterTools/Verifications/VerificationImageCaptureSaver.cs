/*
 * Saves a captured verification image as a JPEG through WebCamImageSaver, under a file name built
 * from the time stamp, device serial number, tool id and verification id. It returns whatever
 * transfer request that saver produces.
 */
using System;
using System.Globalization;
using System.Windows.Media.Imaging;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    internal static class VerificationImageCaptureSaver
    {
        internal static WcfFileTransferRequest SaveImage(BitmapSource image, int toolId, int verificationId, IDisplayManagerInfo info,
            DateTime timeStamp, string deviceSerialNumber, int imageQuality = 75, string title = null, bool generateFileTransferRequest = true)
        {
            // A null serial number or title gets fixed fallback text, and Subject records the
            // current local time rather than timeStamp.
            var metadata = new BitmapMetadata("jpg")
            {
                ApplicationName = deviceSerialNumber ?? "Undefined serial number",
                Title =  title ??  $"Verification Image Capture: tid {toolId} vid {verificationId}",
                Subject = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
            };

            return WebCamImageSaver.SaveImage(image, ArchiveImageFileOps.GetFileName(timeStamp, deviceSerialNumber, toolId, verificationId), timeStamp, info, imageQuality, metadata, generateFileTransferRequest);
        }
    }
}
