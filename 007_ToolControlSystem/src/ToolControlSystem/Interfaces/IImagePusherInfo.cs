/*
 * Gives the file transfer request that describes an image to push.
 */
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    public interface IImagePusherInfo
    {
        WcfFileTransferRequest GetImageFileTransferInfo();
    }
}
