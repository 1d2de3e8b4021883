/*
 * Describes an update download for FileGetter.ExecuteGetter: no local stream, no zip extraction, a
 * forced service fetch and no local save override. Its request names only the update file type.
 * Cleanup deletes any file already at the path that FileTypesLocator gives for that request.
 * CheckForUpdateCompatibility is separate: it compares two version strings and returns a condition
 * only when the update cannot be taken.
 */
using System;
using System.IO;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.FileManagement
{
    //  Downloads the program's software update from the service into its place (FileTypesLocator), replacing an older download
    public class UpdateFileGetter : IFileGetter
    {
        public IStreamingInfo StreamInfo { get; }
        public WcfFileTransferRequest FileInfo { get; }
        public bool ExtractFromZip => false;
        public bool ForceServiceUpdate => true;
        public bool LocalSaveOverride => false;

        public UpdateFileGetter(FileTypes updateFileType, IStreamingInfo streamInfo)
        {
            StreamInfo = streamInfo;
            FileInfo = new WcfFileTransferRequest { Type = updateFileType };
        }

        public void Execute()
        {
            FileGetter.ExecuteGetter(this);
        }

        //  An update the device cannot install by itself: another major version (the first number), or a version it cannot read
        public static ConditionInfo CheckForUpdateCompatibility(string currentVersion, string newVersion, IDeviceInfoBase info)
        {
            // Version.TryParse needs two to four numeric parts. A value such as "5" or "5.2-beta"
            // therefore yields InvalidArgument, with both strings in the details.
            if (!Version.TryParse(currentVersion, out var current) || !Version.TryParse(newVersion, out var offered))
            {
                return new ConditionInfo(ConditionCodes.InvalidArgument, ConditionLocations.SERVICE_CONNECTION, $"{currentVersion} => {newVersion}");
            }
            // Only the major parts are compared: 4.2 to 4.9 returns null, while 4.9 to 5.0, and
            // equally 5.0 to 4.9, return DeviceVersionOutdated.
            if (current.Major != offered.Major)
            {
                return new ConditionInfo(ConditionCodes.DeviceVersionOutdated, ConditionLocations.SERVICE_CONNECTION, $"{currentVersion} => {newVersion}");
            }
            return null;
        }

        public Stream GetStream()
        {
            return null;
        }

        public void ProcessStream(Stream theStream)
        {
        }

        public void Cleanup()
        {
            // The path is resolved from the request, which holds only the update file type.
            var oldDownload = new FileTypesLocator(FileInfo).FullPath;
            if (File.Exists(oldDownload))
            {
                File.Delete(oldDownload);
            }
        }
    }
}
