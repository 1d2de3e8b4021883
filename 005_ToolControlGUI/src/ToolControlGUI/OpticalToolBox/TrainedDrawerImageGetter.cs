using System.Windows.Media;
using ToolControlGUI.Shared.Images;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.OpticalToolBox
{
    /// <summary>
    /// The image a device took of one of its drawers when the drawer was trained, named by the device's serial number and the drawer
    /// </summary>
    public class TrainedDrawerImageGetter : AbstractImageGetter
    {
        public TrainedDrawerImageGetter(int drawer, string deviceSerialNumber, IStreamingInfo streamInfo, string filePathOverride = null)
            : base(streamInfo, filePathOverride)
        {
            FileInfo = new WcfFileTransferRequest
            {
                Type = FileTypes.TrainedDrawerImage,
                TypeIndex = drawer,
                SerialNumber = deviceSerialNumber,
                FileName = $"{deviceSerialNumber}-{drawer}"
            };
        }

        protected override ImageSource DefaultImage => null;
    }
}
