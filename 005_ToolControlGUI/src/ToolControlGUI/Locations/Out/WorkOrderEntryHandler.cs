using System;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.Out
{
    //  Asks the user to scan the work order of a transaction; the callback takes the scan (empty when none came)
    public static class WorkOrderEntryHandler
    {
        public static void GatherWorkOrder(IDisplayManagerInfo info, WorkOrderUiOptions workOrderUiOption, Action<string> callback)
        {
            new UserScanRequestVM(GUIStrings.ScanWorkOrder, callback, info).Launch();
        }
    }
}
