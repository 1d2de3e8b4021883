using System;
using System.Collections.Generic;
using System.Windows.Input;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Tools
{
    //  A rolled up line that hands itself to the callback when chosen; detail is the text shown beside it
    public class ToolDisplayRollupSelectCallback : ToolDisplayRollup
    {
        public ToolDisplayRollupSelectCallback(List<ToolDisplay> toolDisplays, IDeviceInfo deviceInfo, Action<ToolDisplayRollup> selectCallback, string detail)
            : base(toolDisplays, deviceInfo)
        {
            Detail = detail;
            SelectCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.ToolSelect_SelectCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => selectCallback?.Invoke(this)
            };
        }

        public string Detail { get; }
        public ICommand SelectCommand { get; }
    }
}
