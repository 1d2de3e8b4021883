/*
 * Overlay for picking one employee, using a filter that lists active employees only.
 */
using System;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Employees
{
    public class EmployeeSelectorOverlayVM : AbstractFilteredSelectorOverlayVM
    {
        public override string Title => GUIStrings.Employee;

        public EmployeeSelectorOverlayVM(IDisplayManagerInfo info, Action<IScreenObject> callback)
            : base(info, callback)
        { }

        protected override ConditionLocations ConditionLocation_CancelCommand => ConditionLocations.EmployeeSelector_CancelCommand;

        protected override AbstractComboBoxFilterVM GetMakeFilter(Action changeCallback)
        {
            // includeDeactivated keeps its default of false, so deactivated employees are never
            // offered here.
            return new EmployeeFilterVM(Info, changeCallback);
        }
    }
}
