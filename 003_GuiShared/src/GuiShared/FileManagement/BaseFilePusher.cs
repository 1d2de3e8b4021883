/*
 * Bundles one upload: the transfer request, the local source path and the streaming endpoint. Push
 * hands the whole object to FilePusher.ExecutePusher, which passes GetStream to the endpoint's
 * PushFileToService as a delegate, so that call decides when the file is opened.
 */
using ToolControlSystem.Wcf;
using ToolControlSystem.FileTransfer;
using System.IO;
using ToolControlSystem.Interfaces;

namespace GuiShared.FileManagement
{
    public class BaseFilePusher : IFilePusher
    {
        /// <summary>
        /// File Path from which to push
        /// </summary>
        public string FilePath { get; }
        public IStreamingInfo StreamInfo { get; }
        public WcfFileTransferRequest FileInfo { get; }

        public BaseFilePusher(WcfFileTransferRequest fileInfo, string filePath, IStreamingInfo streamInfo)
        {
            StreamInfo = streamInfo;
            FilePath = filePath;
            FileInfo = fileInfo;
        }

        public void Push()
        {
            FilePusher.ExecutePusher(this);
        }

        /// <returns><see cref="ImagePusher.FilePath"/></returns>
        public Stream GetStream()
        {
            // The file is opened read-only with read sharing; if the path does not exist,
            // File.Open throws here rather than at construction.
            return FilePusher.GetFileStream(FilePath);
        }
    }
}
