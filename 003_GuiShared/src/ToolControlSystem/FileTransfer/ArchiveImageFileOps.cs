using System;
using System.Globalization;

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
    }
}
