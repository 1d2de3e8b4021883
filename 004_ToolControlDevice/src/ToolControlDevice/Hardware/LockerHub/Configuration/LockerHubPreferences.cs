/*
 * GetFilePath asks FileTypesLocator for the full path of the serial number plus ".xml" under the
 * LockerHubPreferences file type. LoadFromFile and SaveToFile read and write this whole object as
 * XML at that path through XmlReaderSafe. LogInfo reports the module item count, which is 0 when
 * FxConfig or its list is null.
 */
using System;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
    //  The locker hub's preferences file (FileTypes.LockerHubPreferences), one per device serial number
    [Serializable]
    public class LockerHubPreferences
    {
        public FxSetupInfo FxConfig { get; set; }

        private static string GetFilePath(string deviceSerialNumber)
        {
            return new FileTypesLocator(new WcfFileTransferRequest { Type = FileTypes.LockerHubPreferences, FileName = deviceSerialNumber + ".xml" }).FullPath;
        }

        public static LockerHubPreferences LoadFromFile(string deviceSerialNumber)
        {
            return XmlReaderSafe.ReadFromXmlFile<LockerHubPreferences>(GetFilePath(deviceSerialNumber));
        }

        public void SaveToFile(string deviceSerialNumber)
        {
            XmlReaderSafe.WriteToXmlFile(this, GetFilePath(deviceSerialNumber));
        }

        public string LogInfo()
        {
            return $"LockerHub preferences: {FxConfig?.ModuleItems?.Count ?? 0} module items";
        }
    }
}
