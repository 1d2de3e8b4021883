using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;

namespace ToolControlDevice
{
    //  Settings a technician gives one device in a file downloaded to it (FileTypes.DeviceConfigOverride); no file, no overrides
    public class ConfigOverrides
    {
        public bool SkipDeviceHardDriveCacheSettingsCheck { get; set; }

        public static ConfigOverrides Load()
        {
            return XmlReaderSafe.ReadFromXmlFile<ConfigOverrides>(new FileTypesLocator(FileTypes.DeviceConfigOverride).FullPath);
        }
    }
}
