/*
 * Carries a shutdown request: its type, who asked for it, and whether to show a message and which
 * one; a software update request also carries the new version and the update file type.
 */
using ToolControlSystem.Enums;

namespace GuiShared
{
    public class ShutdownRequestInfo
    {
        public ShutdownTypes ShutdownType { get; }
        public string RequestedBy { get; }
        public bool ShowMessage { get; }
        public string Message { get; }
        public string NewSoftwareVersion { get; }
        public FileTypes UpdateFileType { get; }

        /// <summary>
        /// Leaves NewSoftwareVersion null and UpdateFileType at the enum's default; only the update
        /// constructor sets them.
        /// </summary>
        public ShutdownRequestInfo(ShutdownTypes shutdownType, string requestedBy, bool showMessage = true, string message = null)
        {
            ShutdownType = shutdownType;
            RequestedBy = requestedBy;
            ShowMessage = showMessage;
            Message = message;
        }

        //  Shut down to install the software update
        public ShutdownRequestInfo(string requestedBy, string newSoftwareVersion, FileTypes updateFileType)
            : this(ShutdownTypes.SoftwareUpdate, requestedBy)
        {
            NewSoftwareVersion = newSoftwareVersion;
            UpdateFileType = updateFileType;
        }
    }
}
