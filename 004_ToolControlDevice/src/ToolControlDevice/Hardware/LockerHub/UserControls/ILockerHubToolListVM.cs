using System.Collections.Generic;
using ToolControlOperations;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    //  The locker hub's tool list as its work flows read it: the tools at the hub and the tools in process in its compartments
    public interface ILockerHubToolListVM : IAbstractToolInventoryListVM
    {
        ToolDisplayCache ToolDisplayCache { get; }
        ObservableCollectionRange<ToolDisplay> ToolInventory { get; }
        List<(WcfToolInProcess ToolInProcess, IDropOffToolDisplay ToolDisplay)> ToolsInProcess { get; }
    }
}
