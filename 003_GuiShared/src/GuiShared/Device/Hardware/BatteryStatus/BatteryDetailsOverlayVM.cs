using GuiShared.ViewModels;
using ToolControlSystem.LocalizedText;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    //  The batteries in detail: the monitor's battery list, the selected battery's error and the battery replace mode
    public class BatteryDetailsOverlayVM : AbstractStandardDeviceOverlayBaseVM
    {
        public BatteryDetailsOverlayVM(BatteryStatusMonitor monitor, IDeviceInfoBase info)
            : base(GUIStrings.Batteries, info)
        {
            Monitor = monitor;
        }

        public BatteryStatusMonitor Monitor { get; }
    }
}
