using System;
using System.IO;
using System.Windows;
using Common;
using ToolControlSystem.Enums;

namespace ToolControlDevice
{
    //  The device kiosk: App [database file] [serial number] [hardware type]; serial number and hardware type set up a new database
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var args = e.Args;
            string databaseFile = args.Length > 0 ? args[0]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ToolControl", "Device.db");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databaseFile)));
            string serialNumber = args.Length > 1 ? args[1] : null;
            var hardwareConfig = args.Length > 2 && Enum.TryParse(args[2], out DeviceHardwareTypes type) ? type : DeviceHardwareTypes.Unrecognized;
            Log.Write(Log.Type.IMPORTANT, $"Device starting on {databaseFile}");

            var info = new DeviceInfo(databaseFile, serialNumber, hardwareConfig);
            MainWindow = new MainWindow(info);
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.Flush();
            base.OnExit(e);
        }
    }
}
