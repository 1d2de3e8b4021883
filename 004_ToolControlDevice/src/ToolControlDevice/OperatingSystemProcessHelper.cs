/*
 * Helpers that start external programs through the shell and log which file was started. The
 * elevated variants ask Windows for administrator rights through the runas verb. Every path ends
 * in the overload that takes a launch delegate, which disposes the Process handle after logging
 * and, when asked, after waiting for exit.
 */
using System;
using System.Diagnostics;
using Common;
using ToolControlSystem.Enums;

namespace ToolControlDevice
{
    //  Starts the operating system's own programs from the kiosk (control panels, netsh, the device configuration tool)
    public static class OperatingSystemProcessHelper
    {
        public static ProcessStartInfo CreateElevatedProcessStartInfo(string fileName, string arguments, ProcessWindowStyle windowStyle)
        {
            // UseShellExecute must be true for the runas verb to request elevation through the
            // shell.
            return new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = windowStyle,
            };
        }

        public static void LaunchElevatedProcess(string fileName, string arguments)
        {
            var startInfo = CreateElevatedProcessStartInfo(fileName, arguments, ProcessWindowStyle.Normal);
            // Logged under DeviceConfiguration whatever program is started.
            LaunchProcessInBringToTopMode(ConditionLocations.DeviceConfiguration, () => Process.Start(startInfo));
        }

        public static void LaunchProcessInBringToTopMode(ProcessStartInfo startInfo, ConditionLocations location)
        {
            // Overwrites the caller's UseShellExecute setting so the start goes through the shell.
            startInfo.UseShellExecute = true;
            LaunchProcessInBringToTopMode(location, () => Process.Start(startInfo));
        }

        /// <param name="waitForExit">return only when the program has ended</param>
        public static void LaunchProcessInBringToTopMode(ConditionLocations location, Func<Process> launch, bool waitForExit = false)
        {
            // Process.Start can return null when no new process is started, hence the null checks.
            // Disposing releases the handle, not the program.
            using (var process = launch())
            {
                Log.Write($"{location}: started {process?.StartInfo.FileName}");
                if (waitForExit)
                {
                    process?.WaitForExit();
                }
            }
        }
    }
}
