using ToolControlSystem.Interfaces;

namespace GuiShared.ServiceInterface
{
    //  A stream channel and its token, for a getter used before the program's info object holds them
    public class StreamingInfoBasic : IStreamingInfo
    {
        public IFileStreamService StreamInterface { get; }
        public string StreamToken { get; }

        public StreamingInfoBasic(IFileStreamService streamInterface, string streamToken)
        {
            StreamInterface = streamInterface;
            StreamToken = streamToken;
        }
    }
}
