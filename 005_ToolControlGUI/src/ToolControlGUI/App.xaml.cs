/*
 * Starts the admin client: it reads the optional command-line arguments, builds the
 * display-manager info from them and opens the main window; on exit it flushes the log.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using Common;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Wcf;

namespace ToolControlGUI
{
    //  The admin client: App [database file] [service computer] [service port] [https]
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Captured before any window is created, so ThreadHelper can post back to the WPF UI
            // thread.
            ThreadHelper.UIContext = SynchronizationContext.Current;
            var args = e.Args;
            string databaseFile = args.Length > 0 ? args[0]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ToolControl", "AdminClient.db");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databaseFile)));
            // Missing or unparsable arguments fall back to no computer name, port 0 and https
            // false; for example "App a.db host x True" gives port 0 and https true.
            var serviceParameters = new ServiceConnectionParameters(args.Length > 1 ? args[1] : null,
                args.Length > 2 && int.TryParse(args[2], out int port) ? port : 0,
                args.Length > 3 && bool.TryParse(args[3], out bool https) && https);
            Log.Write(Log.Type.IMPORTANT, $"Admin client starting on {databaseFile}");

            var info = new AdminDisplayManagerInfo(databaseFile, serviceParameters);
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
