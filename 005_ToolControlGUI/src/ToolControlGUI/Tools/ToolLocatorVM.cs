/*
 * Get-only data for a locator overlay, all set once in the constructor.
 */
using System.Collections.Generic;
using ToolControlGUI.Shared;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    //  Shows where a tool belongs: its drawer and pockets (regions), its serial number, a prompt and the user's choices
    public class ToolLocatorVM : AbstractOverlayVM
    {
        public List<WcfRoi> Rois { get; }
        public int DrawerNumber { get; }
        public string SerialNumber { get; }
        public string UserPrompt { get; }
        public bool ShowRois { get; }
        public bool ShowSerialNumber { get; }
        public string VariationImage { get; }
        public List<IGenericUserFunction> UserFunctions { get; }

        public ToolLocatorVM(IDisplayManagerInfo info, List<WcfRoi> roiList, int drawerNumber, string serialNumber, string userPrompt, bool showRois, bool showSerialNumber,
            string varationImage = null, List<IGenericUserFunction> userFunctions = null)
            : base(info)
        {
            // Null lists become empty, so the view can bind to them without null checks.
            Rois = roiList ?? new List<WcfRoi>();
            DrawerNumber = drawerNumber;
            SerialNumber = serialNumber;
            UserPrompt = userPrompt;
            ShowRois = showRois;
            ShowSerialNumber = showSerialNumber;
            // The varationImage parameter, spelled as it stands, feeds VariationImage; it is null
            // when not given.
            VariationImage = varationImage;
            // Null becomes an empty list, just like the regions.
            UserFunctions = userFunctions ?? new List<IGenericUserFunction>();
        }
    }
}
