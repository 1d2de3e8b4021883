using Common;
using GuiShared.ServiceInterface;
using System.IO;
using ToolControlSystem;
using ToolControlSystem.Interfaces;

namespace GuiShared.FileManagement
{
    /// <summary>
    /// Pushes an IFilePusher's file to the service.
    /// </summary>
    public static class FilePusher
    {
        /// <summary>
        /// Executes the desired File Pusher
        /// </summary>
        /// <param name="pusher">File pusher to execute</param>
        /// <exception cref="ToolControlException">If the push fails or the service connection fails</exception>
        public static void ExecutePusher(IFilePusher pusher)
        {
            // Service faults come back as ToolControlException.
            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
            {
                Log.Write("Pushing " + pusher.FilePath + " to service for " + pusher.FileInfo.LogInfo());
                // GetStream goes as a delegate, so the file is opened when the service call asks
                // for it rather than beforehand.
                pusher.StreamInfo.PushFileToService(pusher.FileInfo, pusher.GetStream);
            });
        }

        /// <param name="filePath">File path, i.e. "C:/Downloads/installer.exe"</param>
        /// <returns>opens the file at the given path</returns>
        public static Stream GetFileStream(string filePath)
        {
            // FileShare.Read lets other readers open the file during the push but not writers.
            return File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
