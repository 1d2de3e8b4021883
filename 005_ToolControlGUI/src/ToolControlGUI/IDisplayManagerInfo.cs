using System.Collections.Generic;
using GuiShared;
using GuiShared.Printers;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI
{
    //  The admin client's info object as its screens use it
    public interface IDisplayManagerInfo : IDisplayManagerBase
    {
        WcfLocation CurrentLocation { get; }
        EventLogInfo EventInfo { get; }
        string SelectedLanguage { get; }
        List<PrinterConfig> Printers { get; }
    }
}
