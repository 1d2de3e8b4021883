using System.IO;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.FileManagement
{
    //  A file to read from the local copy or from the service; see FileGetter.ExecuteGetter
    public interface IFileGetter
    {
        IStreamingInfo StreamInfo { get; }
        WcfFileTransferRequest FileInfo { get; }
        bool ExtractFromZip { get; }
        bool ForceServiceUpdate { get; }
        bool LocalSaveOverride { get; }

        //  The stream to read instead of asking the service for the file, or null
        Stream GetStream();
        void ProcessStream(Stream theStream);
        void Cleanup();
    }
}
