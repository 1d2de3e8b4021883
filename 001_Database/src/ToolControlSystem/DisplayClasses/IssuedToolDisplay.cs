using System;
using System.Linq;
using Common;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    /// <summary>
    /// A tool's issue as a screen edits it: the issue as stored (IssuedTool) and the employee, locations,
    /// work order and time it is being changed to
    /// </summary>
    public class IssuedToolDisplay : NotifyPropertyChangedBase
    {
        public IssuedToolDisplay(WcfIssuedTool issuedTool, WcfEmployee employee, WcfLocation location, WcfLocationGeneric locationGeneric)
        {
            IssuedTool = issuedTool;
            Employee = employee;
            Location = location;
            LocationGeneric = locationGeneric;
            WorkOrder = issuedTool.WorkOrder;
            IssuedTime = issuedTool.IssuedTime;
        }

        public IssuedToolDisplay(WcfIssuedToolDisplay issuedTool)
            : this(issuedTool.IssuedTool, issuedTool.Employee, issuedTool.Location, issuedTool.LocationGeneric)
        {
        }

        public WcfIssuedTool IssuedTool { get; }

        public WcfEmployee Employee { get; private set; }

        public WcfLocation Location { get; private set; }

        public WcfLocationGeneric LocationGeneric { get; private set; }

        public string WorkOrder { get; private set; }

        public DateTime IssuedTime { get; private set; }

        public void Update(WcfEmployee employee, DateTime issuedTime, WcfLocation location, WcfLocationGeneric locationGeneric, string workOrder)
        {
            Employee = employee;
            IssuedTime = issuedTime;
            Location = location;
            LocationGeneric = locationGeneric;
            WorkOrder = workOrder;
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Where a tool is issued to: the work location, its generic location and the work order, those given
        /// </summary>
        public static string FormatWorkLocationInfoString(string workLocationName, string genericLocationName, string workOrder)
        {
            var info = string.Join(" / ", new[] { workLocationName, genericLocationName }.Where(n => !string.IsNullOrWhiteSpace(n)));
            if (!string.IsNullOrWhiteSpace(workOrder))
            {
                info = (info.Length > 0 ? info + " " : string.Empty) + $"({GUIStrings.WorkOrder}: {workOrder})";
            }
            return info;
        }
    }
}
