// Stand-in for the TorqCheck torque tester's diagnostics screen: the TorqCheck device and its code are not in the
// repository, so the screen reports the tester as not available.
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.TorqCheck
{
    public class DiagnosticsVM
    {
        public DiagnosticsVM(IDeviceInfo info)
        {
            Status = "TorqCheck: " + GUIStrings.NotAvailable;
        }

        public string Status { get; }
    }
}
