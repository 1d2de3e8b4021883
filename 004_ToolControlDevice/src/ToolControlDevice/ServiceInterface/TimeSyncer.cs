/*
 * Compares the device clock with the service's time server and checks which NTP server the device
 * itself is set to use. The result is reported through a diagnostics monitor. The same class also
 * points the Windows time client at a new server. It validates the address, launches the elevated
 * DeviceConfig tool, and can first probe the server and ask for confirmation. Registry reads and
 * time-server queries catch their exceptions, so a failed check becomes a monitor detail or a null
 * value.
 */
using GuiShared;
using GuiShared.Diagnostics;
using GuiShared.ViewModels;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using ToolControlSystem.Interfaces;
using ToolControlOperations;
using ToolControlSystem.LocalizedText;
using Common;
using ToolControlSystem.Enums;

namespace ToolControlDevice.ServiceInterface
{
    /// <summary>
    /// The device side of the time syncer.
    /// The service side is defined in DevToolControlService.
    /// </summary>
    public static class TimeSyncer
    {
        #region Fields
        /// <summary>
        /// 24-hour timestamps followed by the literal text GMT and the UTC offset. For example, an
        /// offset of plus two hours is written as +02:00.
        /// </summary>
        private const string dateFormat = "yyyy-MM-dd HH:mm:ss \"GMT\"zzz";
        #endregion

        #region Public methods
        /// <summary>
        /// Returns false only when the monitor is not a DiagnosticsCustomCurrentStateTestMonitor.
        /// Every other outcome, including a failed check, is reported through Finish and returns
        /// true.
        /// </summary>
        public static bool UpdateTimeSyncStatus(string serviceName, DiagnosticTestMonitor baseMonitor)
        {
            var monitor = baseMonitor as DiagnosticsCustomCurrentStateTestMonitor;
            if (monitor == null)
            {
                baseMonitor.Finish(ToolControlSystem.Enums.ConditionCodes.SwError, "monitor is incorrect type", true);
                return false;
            }

            // A failed server query leaves serverTime null. The error message is kept as a detail,
            // and the check continues with the device-only branch.
            DateTime? serverTime;
            try
            {
                serverTime = Common.TimeServerHelper.GetTimeServerTime(serviceName);
            }
            catch (Exception e)
            {
                monitor.UpdateDetails($"{GUIStrings.TimeServer} ({GUIStrings.Service}): {e.Message}");
                serverTime = null;
            }
            // Device time is read after the server query, so a slow server reply adds to the
            // measured difference.
            DateTime deviceTime = DateTime.Now;           
            string deviceServerCheckExceptionMsg = null;
            string myNtpServer;
            try
            {
                myNtpServer = GetCurrentNtpServer();
                // A null from GetCurrentNtpServer means the device is not set to a single matching
                // server. It is reported as NotDefined.
                if (myNtpServer == null) deviceServerCheckExceptionMsg = GUIStrings.NotDefined;                
            }
            catch (Exception ex)
            {
                Log.Write($"Failed to read current NTP time server definition from registry: {ex}");
                deviceServerCheckExceptionMsg = ex.Message;
                myNtpServer = null;
            }
            if (serverTime != null)
            {
                var difference = deviceTime - serverTime.Value;
                // Duration makes the check symmetric. A device running 4 minutes ahead or 4
                // minutes behind passes, but a gap of 5 minutes fails.
                var timeMatches = difference.Duration() <= TimeSpan.FromMinutes(4.5);
                if (timeMatches) { monitor.UpdateDetails(GUIStrings.TimeOK); }
                else { monitor.UpdateDetails(GUIStrings.TimeMismatch); ; }            
                monitor.UpdateDetails($"{GUIStrings.TimeServer} ({GUIStrings.Service}): {serverTime.Value.ToString(dateFormat)}");

                AddDeviceDetails(monitor, deviceTime, deviceServerCheckExceptionMsg, myNtpServer, serviceName);                
                // With no usable device server, a matching clock only warns, because the time is
                // right but not tied to the service.
                if (myNtpServer == null)
                {
                    if (timeMatches) monitor.Finish(ConditionCodes.NotDefined, DiagnosticsTestStateValues.Warn, monitor.DetailInfo);
                    else monitor.Finish(ConditionCodes.TimeMismatch, DiagnosticsTestStateValues.Fail, monitor.DetailInfo);
                }
                else if (myNtpServer.Equals(serviceName, StringComparison.OrdinalIgnoreCase))
                {
                    if (timeMatches)  monitor.Finish(ConditionCodes.Ok, DiagnosticsTestStateValues.Pass, monitor.DetailInfo);
                    else monitor.Finish(ConditionCodes.TimeMismatch, DiagnosticsTestStateValues.Fail, monitor.DetailInfo);
                }
                else
                {
                    if (timeMatches) monitor.Finish(ConditionCodes.NotInCorrectState, DiagnosticsTestStateValues.Info, monitor.DetailInfo);                    
                    else monitor.Finish(ConditionCodes.NotInCorrectState, DiagnosticsTestStateValues.Fail, monitor.DetailInfo);

                }
            }
            else
            {
                AddDeviceDetails(monitor, deviceTime, deviceServerCheckExceptionMsg, myNtpServer, serviceName);
                if (myNtpServer == null)                                    
                {
                    monitor.Finish(ConditionCodes.Exception, DiagnosticsTestStateValues.Warn, monitor.DetailInfo);
                }
                else if (myNtpServer.Equals(serviceName, StringComparison.OrdinalIgnoreCase)) 
                {                                        
                    monitor.Finish(ConditionCodes.Exception, DiagnosticsTestStateValues.Fail, monitor.DetailInfo);
                }
                else
                {                    
                    monitor.Finish(ConditionCodes.Exception, DiagnosticsTestStateValues.Warn, monitor.DetailInfo);
                }
            }

            return true;

        }

        /// <summary>
        /// Returns a server name only when three registry values agree: the W32Time NtpServer
        /// entry, the "0" entry in DateTime Servers, and that key's default value, which must be
        /// "0". Any exception here is logged and yields null.
        /// </summary>
        private static string GetCurrentNtpServer()
        {
            try
            {
                // Check for server defined in TimeServers SW config
                string regPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\DateTime\Servers";
                var value = RegistryHelper.GetRegistryValue(RegistryHive.LocalMachine, regPath, "0");
                var value2 = RegistryHelper.GetRegistryValue(RegistryHive.LocalMachine, regPath, "");

                // Check for server defined in NTPClient parameters
                regPath = @"SYSTEM\CurrentControlSet\Services\W32Time\Parameters";
                string myNtpServer = RegistryHelper.GetRegistryValue(RegistryHive.LocalMachine, regPath, "NtpServer");
                // Only the first comma-separated entry is kept and trimmed. For example,
                // "host,0x9" becomes "host".
                myNtpServer = myNtpServer.Split(',')[0].Trim();

                // If NtpClient has been set to my server, and othe TimeServer is OFF, return my server
                if (myNtpServer.Equals(value) && value2.Equals("0")) return myNtpServer;

                // Otherwise return null
            }
            catch (Exception ex)
            {
                Log.Write($"Failed to read current NTP time server definition from registry: {ex}");
            }
            return null;            
        }

        /// <summary>
        /// The address must parse as a URI and contain no quote or backslash, because it is placed
        /// inside a quoted command-line argument. Anything else throws ArgumentException before a
        /// process starts.
        /// </summary>
        public static void ConfigureNtpServerClient(string serverUrl)
        {
            if (Uri.TryCreate(serverUrl, UriKind.RelativeOrAbsolute, out Uri _) && serverUrl.IndexOfAny(new[] { '"', '\\' }) < 0)
            {
                // Runs DeviceConfig.exe elevated, with a hidden window and the arguments -time
                // "<url>" -s.
                var psi = OperatingSystemProcessHelper.CreateElevatedProcessStartInfo("DeviceConfig.exe", $"-time \"{serverUrl}\" -s", ProcessWindowStyle.Hidden);
                OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(ConditionLocations.DeviceConfiguration, () =>
                {
                    return Process.Start(psi);
                }, true);                
            }
            else
            {
                throw new ArgumentException("Invalid server url");
            }
        }

        /// <summary>
        /// Refuses local addresses and shows a message instead. Otherwise it probes the server for
        /// its time. A reply configures the client at once. No reply, or an exception, asks the
        /// user whether to continue anyway.
        /// </summary>
        public static void ConfigureNtpServerClientWithPrompt(IDeviceInfo info, string serverUrl)
        {
            DateTime? time;
            time = null;
            if (Common.NetworkHelper.IsLocalIpAddress(serverUrl))
            {
                new MessageOverlayVM(GUIStrings.CantSyncToLocalHost, info).Launch();
                return;
            }
            try
            {
                time = Common.TimeServerHelper.GetTimeServerTime(serverUrl);
            }
            catch (Exception e)
            {
                Common.Log.Write("PromptForTimeServer: GetTimeServerTime returned an unexpected error so assuming the service is not configured as a time server.  " + e.Message);
                time = null;
            }
            if (time != null)
            {
                ConfigureNtpServerClient(serverUrl);
            }
            else
            {
                new DialogOverlayVM(GUIStrings.TimeSyncNotConfigured + " " + GUIStrings.ContinueAnywayPrompt,
                    info,
                    (ans) => OnTimeSyncConfirmation(ans, serverUrl))
                .Launch();
            }
        }

        /// <summary>
        /// Configures the client only when the user confirmed. Declining leaves the current setting
        /// unchanged.
        /// </summary>
        private static void OnTimeSyncConfirmation(bool continueAnyway, string serverUrl)
        {
            if (continueAnyway)
            {
                ConfigureNtpServerClient(serverUrl);
            }
        }

        /// <summary>
        /// Adds the device time and a device time-server line. The line shows the check failure
        /// message when no server was found, and it is tagged as the service host when the server
        /// matches the service name.
        /// </summary>
        private static void AddDeviceDetails(DiagnosticsCustomCurrentStateTestMonitor monitor, DateTime deviceTime, string deviceServerCheckExceptionMsg, string myNtpServer, string serviceName)
        {
            monitor.UpdateDetails($"{GUIStrings.DateTime} ({GUIStrings.Device}): {deviceTime.ToString(dateFormat)}");
            if (myNtpServer == null) monitor.UpdateDetails($"{GUIStrings.TimeServer} ({GUIStrings.Device}): {GUIStrings.CheckFailed} ({deviceServerCheckExceptionMsg})");
            else if (myNtpServer.Equals(serviceName, StringComparison.OrdinalIgnoreCase)) monitor.UpdateDetails($"{GUIStrings.TimeServer} ({GUIStrings.Device}): {myNtpServer} ({GUIStrings.ServiceHost})");
            else monitor.UpdateDetails($"{GUIStrings.TimeServer} ({GUIStrings.Device}): {myNtpServer}");
        }
        #endregion
    }
}
