using System;
using Common;
using Microsoft.Win32;

namespace ToolControlDevice.Hardware
{
    //  A device that runs its own OS can lose power at any time: the write cache of its disks is kept off, so the
    //  database is on the disk when a write returns (Windows keeps the setting per disk in UserWriteCacheSetting)
    public static class HardDriveCacheDiagnostics
    {
        private const string ENUM_KEY = @"SYSTEM\CurrentControlSet\Enum";
        private const string CACHE_VALUE = "UserWriteCacheSetting";

        //  notifyUser: log what was found as important; repair: turn a disk's write cache off (takes effect after a restart)
        public static void CheckAndRepairCache(IDeviceInfo info, bool notifyUser, bool repair)
        {
            if (!OperatingSystem.IsWindows())
            {
                Log.Write("Hard disk write cache check only runs on Windows");
                return;
            }
            using (RegistryKey enumKey = Registry.LocalMachine.OpenSubKey(ENUM_KEY))
            {
                foreach (string bus in new[] { "SCSI", "IDE", "NVME" })
                {
                    using (RegistryKey busKey = enumKey?.OpenSubKey(bus))
                    {
                        if (busKey == null)
                            continue;
                        foreach (string device in busKey.GetSubKeyNames())
                        {
                            using (RegistryKey deviceKey = busKey.OpenSubKey(device))
                            {
                                foreach (string instance in deviceKey.GetSubKeyNames())
                                {
                                    string diskPath = $@"{ENUM_KEY}\{bus}\{device}\{instance}\Device Parameters\Disk";
                                    using (RegistryKey diskKey = Registry.LocalMachine.OpenSubKey(diskPath, repair))
                                    {
                                        if (diskKey == null || !(diskKey.GetValue(CACHE_VALUE) is int setting) || setting == 0)
                                            continue;
                                        Log.Write(notifyUser ? Log.Type.IMPORTANT : Log.Type.Event, $"Hard disk write cache enabled: {diskPath}");
                                        if (repair)
                                        {
                                            diskKey.SetValue(CACHE_VALUE, 0, RegistryValueKind.DWord);
                                            Log.Write(Log.Type.IMPORTANT, $"Hard disk write cache disabled: {diskPath}");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
