/*
 * Saves a tambour camera image as a JPEG through WebCamImageSaver. The metadata identifies the
 * device serial number, the title and the image mode. The file name is built from the timestamp,
 * serial number, tool id and mode.
 */
using System;
using System.Globalization;
using System.Windows.Media.Imaging;
using GuiShared;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    internal static class TambourImageSaver
    {
        internal static void SaveImage(BitmapSource image, int toolId, TambourImageModes mode,
            IDeviceInfo deviceInfo, DateTime timeStamp, int imageQuality = 75, string title = null,
            bool generateFileTransferRequest = true)
        {//>---------------------------------------------
            // Missing values fall back to default text. Subject is the current local time when the
            // call is made. Comment gives the mode as both number and name; for example, a mode
            // with value 2 produces "Mode = (2)" followed by its name.
            BitmapMetadata metadata = new BitmapMetadata("jpg")
            {
                ApplicationName = deviceInfo?.Device?.SerialNumber ?? "Undefined serial number",
                Title = title ?? "Tambour camera",
                Subject = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                ,Comment = $"Mode = ({(int)mode}) {mode}"
            };

            WebCamImageSaver.SaveImage(image,
                ArchiveImageFileOps.GetFileName(timeStamp, deviceInfo.Device.SerialNumber, toolId, mode),
                timeStamp, deviceInfo, imageQuality, metadata, generateFileTransferRequest: generateFileTransferRequest);
        }//>---------------------------------------------       
    }
}
