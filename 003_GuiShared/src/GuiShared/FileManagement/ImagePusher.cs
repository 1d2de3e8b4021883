/*
 * Pushes an image file to the service, taking the transfer request from the item's
 * GetImageFileTransferInfo; everything else is inherited from BaseFilePusher.
 */
using Common;
using GuiShared.ServiceInterface;
using System.ServiceModel;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.FileManagement
{
    public class ImagePusher : BaseFilePusher
    {
        public ImagePusher(IImagePusherInfo item, string filePath, IStreamingInfo streamInfo)
            :base(item.GetImageFileTransferInfo(), filePath, streamInfo)
        {
        }
    }
}
