// Stand-in for the RFIDeas badge reader (a USB device read through the maker's SDK): no reader can be attached here,
// so none is found and no badge scan arrives from it.
using System;
using Common;
using ToolControlGUI;
using ToolControlSystem.Wcf;

namespace GuiShared.BadgeScanners
{
    public class RFIDeasBadgeScanner : IDisposable
    {
        public RFIDeasBadgeScanner(IDisplayManagerInfo info, bool isLogInReader, WcfBadgeScannerFormat badgeScannerFormat, int secondaryDeviceId)
        {
            Log.Write(Log.Type.Warning, $"No RFIDeas badge reader found (secondary reader {secondaryDeviceId})");
        }

        public void Dispose()
        {
        }
    }
}
