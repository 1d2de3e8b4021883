using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Tools
{
    //  The tools of one master tool shown as one line: how many there are and how much of it is available
    public class ToolDisplayRollup : NotifyPropertyChangedBase
    {
        protected readonly IDeviceInfo mDeviceInfo;

        public ToolDisplayRollup(List<ToolDisplay> toolDisplays, IDeviceInfo deviceInfo)
        {
            ToolDisplays = toolDisplays;
            mDeviceInfo = deviceInfo;
        }

        public List<ToolDisplay> ToolDisplays { get; }
        public WcfMasterTool MasterTool => ToolDisplays.First().MasterTool;
        public string DisplayName => ToolDisplays.First().DisplayName;
        public decimal QuantityAvailable => ToolDisplays.Sum(td => td.QuantityAvailable);

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
