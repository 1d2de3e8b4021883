using ToolControlGUI.Tools;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Tools
{
    //  The tool editor at a device, opened on one tool for the employee at the device
    public class CommitToolOverlayDeviceVM : CommitToolOverlayVM
    {
        public CommitToolOverlayDeviceVM(IDeviceInfo info, WcfEmployee sessionEmployee, int toolId)
            : base(info, sessionEmployee, (int?)toolId)
        {
        }
    }
}
