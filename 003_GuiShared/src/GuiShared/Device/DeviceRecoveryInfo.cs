using System;
using System.IO;
using Common;
using Newtonsoft.Json;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace GuiShared.Device
{
    //  What restores a device whose database is lost: its serial number and service, and whether recovery is under way;
    //  kept in its own file (FileTypes.DeviceRecoveryInfo), apart from the database
    public class DeviceRecoveryInfo
    {
        public bool DeviceRecoveryIsActive { get; set; }
        public string DeviceSerialNumber { get; set; }
        public ServiceConnectionParameters ServiceConnectionParams { get; set; }

        public ServiceConnectionParameters GetServiceConnectionParameters()
        {
            return ServiceConnectionParams?.Clone();
        }

        //  null when there is no readable file
        public static DeviceRecoveryInfo GetFromFile()
        {
            var path = new FileTypesLocator(FileTypes.DeviceRecoveryInfo).FullPath;
            try
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<DeviceRecoveryInfo>(File.ReadAllText(path)) : null;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        public void WriteToFile()
        {
            var locator = new FileTypesLocator(FileTypes.DeviceRecoveryInfo);
            Directory.CreateDirectory(locator.Directory);
            File.WriteAllText(locator.FullPath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
