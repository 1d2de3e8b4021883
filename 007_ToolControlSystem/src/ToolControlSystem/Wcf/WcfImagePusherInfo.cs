using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    //  The image file of an employee, as pushed to the service
    public partial class WcfEmployee : IImagePusherInfo
    {
        public WcfFileTransferRequest GetImageFileTransferInfo()
        {
            return new WcfFileTransferRequest { Type = FileTypes.EmployeeImage, TypeIndex = Id, TimeStampTicks = ImageUpdated?.Ticks ?? 0 };
        }
    }

    //  The image file of a verification, as pushed to the service
    public partial class WcfVerification : IImagePusherInfo
    {
        public WcfFileTransferRequest GetImageFileTransferInfo()
        {
            return new WcfFileTransferRequest { Type = FileTypes.VerificationImages, TypeIndex = Id, TimeStampTicks = ImageUpdated?.Ticks ?? 0 };
        }
    }
}
