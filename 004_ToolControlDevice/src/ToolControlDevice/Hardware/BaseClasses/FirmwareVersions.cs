using System.Reflection;

namespace ToolControlDevice.Hardware.BaseClasses
{
    //  The versions of the device program and of the boards it started, for the log
    public class FirmwareVersions
    {
        public string Application { get; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
        public string BatteryControlBoard { get; set; }

        public string LogInfo()
        {
            return $"{nameof(Application)}={Application}; {nameof(BatteryControlBoard)}={BatteryControlBoard};";
        }
    }
}
