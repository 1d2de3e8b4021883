/*
 * Recomputes all counts from the caller's inputs and then raises a change notification for each of
 * the five properties, so bindings update together. Null inputs count as zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    //  The counts shown over a device's tool list: its tools, those issued, those needing verification, the tools in process,
    //  and whether the device status is without alerts
    public class ToolListStatsVM : NotifyPropertyChangedBase
    {
        public int ToolCount { get; private set; }
        public int IssuedCount { get; private set; }
        public int NeedsVerificationCount { get; private set; }
        public int ToolsInProcessCount { get; private set; }
        public bool DeviceStatusOk { get; private set; }

        public void Refresh(IEnumerable<ToolDisplay> tools, Func<int> needsVerificationCount,
            List<(WcfToolInProcess ToolInProcess, IDropOffToolDisplay ToolDisplay)> toolsInProcess, bool deviceStatusOk)
        {
            // Materialised once so that both counts enumerate the same list; a null input becomes
            // an empty list, giving 0 tools and 0 issued.
            var toolList = tools?.ToList() ?? new List<ToolDisplay>();
            ToolCount = toolList.Count;
            IssuedCount = toolList.Count(t => t.IsIssued);
            // The caller's function runs only when a refresh happens; a null function gives 0.
            NeedsVerificationCount = needsVerificationCount?.Invoke() ?? 0;
            // A null list gives 0.
            ToolsInProcessCount = toolsInProcess?.Count ?? 0;
            DeviceStatusOk = deviceStatusOk;
            OnPropertyChanged(nameof(ToolCount));
            OnPropertyChanged(nameof(IssuedCount));
            OnPropertyChanged(nameof(NeedsVerificationCount));
            OnPropertyChanged(nameof(ToolsInProcessCount));
            OnPropertyChanged(nameof(DeviceStatusOk));
        }
    }
}
