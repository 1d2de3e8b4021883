using System;
using System.Collections.Generic;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.Interfaces;
using System.Windows.Input;
using ToolControl.Database.DisplayClasses;

namespace ToolControlDevice.Hardware.LockerHub.Delivery
{
    /// <summary>
    /// View model used to accept the delivery of tools by an employee.
    /// </summary>
    public class ToolDeliverySelectVM : ToolSelectVM<IDropOffToolDisplay>
    {
        /// <summary>
        /// The title is the Deliver text followed by the employee's name. With selectAll the full
        /// tool list is passed as the initial selection, and null means nothing is preselected.
        /// Tapping an unselected tool runs SelectCommand; tapping a selected one runs ClearCommand.
        /// </summary>
        public ToolDeliverySelectVM(IDeviceInfo info, List<IDropOffToolDisplay> tools, bool selectAll, SelectableScreenObject employee,
            Action<List<IDropOffToolDisplay>> callback, int inactivityTimeoutSeconds = 0)
            : base(info, GUIStrings.Deliver + ": " + employee.DisplayName, GUIStrings.Tools, GUIStrings.SelectedItems, GUIStrings.Deliver,
                tools, inactivityTimeoutSeconds, selectAll ? tools : null, callback)
        {
        }

        /// <summary>
        /// Gets edit not selected instance command.
        /// </summary>
        /// <value>
        /// Command used to select a tool.
        /// </value>
        public override ICommand EditNotSelectedInstanceCommand => SelectCommand;

        /// <summary>
        /// Gets EditSelectedInstanceCommand.
        /// </summary>
        /// <value>
        /// Command used to clear selection.
        /// </value>
        public override ICommand EditSelectedInstanceCommand => ClearCommand;
    }
}
