/*
 * The tool list is filtered once at construction by
 * AbstractToolDisplayListVM.ToolDisplayViewFilter with the employee id and kept in mTools, and
 * Results starts as that whole list. Setting SearchText rebuilds Results from mTools with a
 * case-insensitive substring match on four fields. Select closes the overlay as successful and
 * opens a CommitToolOverlayVM for the tool with the stored employee, while Cancel closes it as
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    //  The device's tools found by the text typed (part number, serial number, customer id or tag); with an employee id only
    //  the tools issued to that employee; the one chosen opens in the tool editor
    public class ToolSearchAtDeviceVM : AbstractOverlayVM
    {
        private readonly List<ToolDisplay> mTools;
        private readonly IDisplayManagerInfo mInfo;
        private readonly WcfEmployee mEmployee;
        private string mSearchText = string.Empty;

        public ToolSearchAtDeviceVM(IEnumerable<ToolDisplay> tools, IDisplayManagerInfo info, FilterInventoryPreActivateModes mode, int? employeeId, WcfEmployee employee)
            : base(info)
        {
            mInfo = info;
            mEmployee = employee;
            // Filtered once; later searches narrow this list, never the caller's source.
            mTools = tools.Where(t => AbstractToolDisplayListVM.ToolDisplayViewFilter(t, employeeId)).ToList();
            Results = new ObservableCollection<ToolDisplay>(mTools);

            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSelect_SelectCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => SelectCommandExecute(x as ToolDisplay)
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => HardCancel(OverlayFinishTypes.Cancelled)
            };
        }

        public ObservableCollection<ToolDisplay> Results { get; }

        public ICommand SelectCommand { get; }

        public ICommand CancelCommand { get; }

        public string SearchText
        {
            get { return mSearchText; }
            set
            {
                // Null is stored as an empty string, so IsMatch never passes null to IndexOf.
                mSearchText = value ?? string.Empty;
                OnPropertyChanged(nameof(SearchText));
                // Cleared and refilled in place, so the same bound collection instance stays in
                // use and raises its own change events.
                Results.Clear();
                foreach (ToolDisplay tool in mTools.Where(IsMatch))
                {
                    Results.Add(tool);
                }
            }
        }

        private bool IsMatch(ToolDisplay tool)
        {
            // A null field is skipped, since a null result compared with >= 0 is false. Search
            // text "ab" matches the tag "XAB-1" because case is ignored.
            return new[] { tool.DisplayName, tool.ToolInfo.SerialNumber, tool.ToolInfo.CustomerID, tool.ToolInfo.Tag }
                .Any(s => s?.IndexOf(mSearchText, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void SelectCommandExecute(ToolDisplay tool)
        {
            // A null parameter, or one that is not a ToolDisplay, does nothing and leaves the
            // overlay open.
            if (tool == null)
            {
                return;
            }
            // The search overlay closes before the editor launches.
            HardCancel(OverlayFinishTypes.Success);
            new CommitToolOverlayVM(mInfo, mEmployee, tool.Id).Launch();
        }
    }
}
