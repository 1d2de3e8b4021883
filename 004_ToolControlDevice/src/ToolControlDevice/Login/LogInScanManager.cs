/*
 * Gathers the badge and keyboard input sources for the log-in screen and owns their lifetime. The
 * constructor builds the list of disposable listeners once. Dispose releases each listener and
 * empties the list, so the scanners stay active only between construction and disposal.
 */
using Common;
using GuiShared;
using GuiShared.Device.Login;
using System;
using System.Collections.Generic;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.HardwareInterfaces.Zebra;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Login
{
    public class LogInScanManager : ILogInScanManager
    {
        /// <summary>
        /// Holds every listener created by the constructor. Dispose empties it, so calling Dispose
        /// a second time does nothing.
        /// </summary>
        public List<IDisposable> ListenerList { get; }
        public LogInScanManager(IDisplayManagerInfo info, WcfDeviceParameters deviceParameters, LogInScanRouteRequest initialBlockingRequest = null)
        {
            Log.Write("Creating LogInScanManager");
            ListenerList = new List<IDisposable>();            
            // When the device parameters or service parameters are null, the comparison is not
            // DCP, so the RFIDeas reader is still added. Its secondary reader ID then defaults to
            // -1.
            if (deviceParameters?.ServiceParameters?.CardScannerConfig != CardScannerConfig.DCP)
            {
                ListenerList.Add(new GuiShared.BadgeScanners.RFIDeasBadgeScanner(info, true, deviceParameters?.ServiceParameters?.BadgeScannerFormat, deviceParameters?.SecondaryBadgeReaderDeviceID ?? -1));                
            }
            ListenerList.Add(new KeyboardListener(info.EventManager));
            // A failure to create the handheld scanner is logged and skipped. The manager carries
            // on with the badge and keyboard listeners.
            try
            {
                ListenerList.Add(ScannerFactory.HandheldScanner(info.EventManager));
            }
            catch (Exception ex)
            {
                Log.Write($"Zebra scanner failed: {ex.Message}");
            }
        }

        public void Dispose()
        {
            // Each listener is disposed inside its own try block, so one throwing listener does
            // not leave the rest undisposed.
            foreach(var listener in ListenerList)
            {
                try
                {
                    listener.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
            ListenerList.Clear();
        }
    }
}
