using System.IO;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.FileManagement
{
    //  A local file to send to the service; see FilePusher.ExecutePusher
    public interface IFilePusher
    {
        string FilePath { get; }
        IStreamingInfo StreamInfo { get; }
        WcfFileTransferRequest FileInfo { get; }

        Stream GetStream();
    }
}
