namespace ToolControlSystem.Interfaces
{
    //  What a file getter or pusher needs to reach the service's streams
    public interface IStreamingInfo
    {
        IFileStreamService StreamInterface { get; }
        string StreamToken { get; }
    }
}
