using System;
using ToolControlSystem.Enums;
using System.Globalization;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.FileTransfer
{
    //  The names of the archive images a device keeps and sends the service
    public static class ArchiveImageFileOps
    {
        //  A session's end time as its images and its Sessions row name it (14 characters)
        public static string GetTimeStampString(DateTime timeStamp)
        {
            return timeStamp.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        //  A drawer's image taken as it opened or as it closed in a session
        public static string GetFileName(WcfSession session, int drawer, bool isClosedImage)
        {
            return $"{session.SerialNumber}_{session.EndTimeString}_{drawer}_{(isClosedImage ? "Closed" : "Open")}.jpg";
        }

        //  A camera image taken at a time, named by what took it
        public static string GetFileName(DateTime timeStamp, string serialNumber, string prefix)
        {
            return $"{prefix}_{serialNumber}_{GetTimeStampString(timeStamp)}.jpg";
        }

        //  A camera image of a tool at a time, named by what took it
        public static string GetFileName(DateTime timeStamp, string serialNumber, int toolId, string prefix)
        {
            return $"{prefix}_{serialNumber}_{GetTimeStampString(timeStamp)}_{toolId}.jpg";
        }

        //  A rotary tambour's image of a bin's tool, named by the image mode that took it
        public static string GetFileName(DateTime timeStamp, string serialNumber, int toolId, TambourImageModes mode)
        {
            return GetFileName(timeStamp, serialNumber, toolId, mode.ToString());
        }

        //  A verification's image of a tool
        public static string GetFileName(DateTime timeStamp, string serialNumber, int toolId, int verificationId)
        {
            return GetFileName(timeStamp, serialNumber, toolId, $"Verification{verificationId}");
        }
    }
}
