/*
 * Starts the device kiosk: OnStartup reads the database path, serial number and hardware type from
 * the command line, builds DeviceInfo and the main window, and shows it. If setup throws, it logs
 * the error, closes the service connection, deletes a database file this start would have created,
 * shows a message and exits with code 1. OnExit flushes the log.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Common;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice
{
    //  The device kiosk: App [database file] [serial number] [hardware type]; serial number and hardware type set up a new database
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ThreadHelper.UIContext = SynchronizationContext.Current;
            var args = e.Args;
            // With no arguments, the database is Device.db in a ToolControl folder under the
            // user's local application data.
            string databaseFile = args.Length > 0 ? args[0]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ToolControl", "Device.db");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databaseFile)));
            string serialNumber = args.Length > 1 ? args[1] : null;
            string hardwareType = args.Length > 2 ? args[2] : string.Empty;
            // Parsing ignores case; a missing or unknown type becomes Unrecognized, as when there
            // is no third argument and the empty string fails to parse.
            var hardwareConfig = Enum.TryParse(hardwareType, true, out DeviceHardwareTypes type) ? type : DeviceHardwareTypes.Unrecognized;
            // Checked before DeviceInfo runs, so a failed start deletes only a file it created
            // itself, never a database that was already there.
            bool isNew = !File.Exists(databaseFile);
            Log.Write(Log.Type.IMPORTANT, $"Device starting on {databaseFile}");

            DeviceInfo info = null;
            try
            {
                info = new DeviceInfo(databaseFile, serialNumber, hardwareConfig);
                MainWindow = new MainWindow(info);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                info?.CloseServiceConnection();
                if (isNew)
                {
                    File.Delete(databaseFile);
                }
                MessageBox.Show(ex is ToolControlValidationException validation ? string.Join("\n", validation.ValidationErrors.Select(v => v.ToDisplayString()))
                    : ex is NotImplementedException ? $"{GUIStrings.HardwareTypeNotSupported}: {(isNew ? hardwareType : info?.DeviceParameters.HardwareConfig.ToString())}"
                    : ex.Message);
                Shutdown(1);
                return;
            }
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.Flush();
            base.OnExit(e);
        }
    }
}
