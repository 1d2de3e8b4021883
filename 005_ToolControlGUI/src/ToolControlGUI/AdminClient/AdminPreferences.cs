using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared.Printers;

namespace ToolControlGUI.AdminClient
{
    //  What the admin client keeps on this machine (the AdminPreferences file)
    [Serializable]
    public class AdminPreferences
    {
        public List<PrinterConfig> Printers { get; set; } = new List<PrinterConfig>();

        public string LogInfo()
        {
            return $"{nameof(Printers)} = {string.Join(", ", (Printers ?? new List<PrinterConfig>()).Select(p => $"{p.Name} ({p.Type})"))}; ";
        }
    }
}
