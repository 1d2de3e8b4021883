/*
 * Builds main-menu entries for device settings and support tools. The reinitialize, remote
 * support, service diagnostics and TorqCheck entries go through MenuItemWrappedAccess. Its click
 * opens an AltLogInAccessVM, so the work runs only after a permitted employee starts diagnostics
 * mode. Each wrapped action receives a callback, and invoking it cleans up and closes that access
 * overlay. MenuItemWrappedAdminOnlyAccess instead opens a MenuOnlyAccessVM, which uses separate
 * permissions for logged-in and scanned-in users.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using GuiShared;
using GuiShared.Diagnostics;
using GuiShared.ViewModels;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.ITNetworking;
using ToolControlDevice.ServiceInterface;
using ToolControlDevice.StateManagers;

namespace ToolControlDevice.OverlayControls.Menu
{
    public static class MainMenuItemFactory
    {
        public static MainMenuItem CreateDateTimeItem(IDeviceInfoBase info, bool bypassPermissionCheck = false)
        {
            // With bypassPermissionCheck the item uses the MainMenuItem constructor that takes no
            // permission; otherwise it requires AllowSetup. Both variants open the Windows Date
            // and Time control panel applet.
            if (bypassPermissionCheck)
            {
                return new MainMenuItem(GUIStrings.DateTime, () => OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(new ProcessStartInfo("timedate.cpl"), ConditionLocations.MainMenuItemFactory_CreateDateTimeItem), ConditionLocations.MainMenuItemFactory_CreateDateTimeItem, info);
            }

            return new MainMenuItem(GUIStrings.DateTime, Permissions.AllowSetup, info, () => OperatingSystemProcessHelper.LaunchProcessInBringToTopMode(new ProcessStartInfo("timedate.cpl"), ConditionLocations.MainMenuItemFactory_CreateDateTimeItem), ConditionLocations.MainMenuItemFactory_CreateDateTimeItem);
        }

        public static MainMenuItem CreateTimeSyncItem(IDeviceInfo info, string serverName)
        {
            // Marked elevated, with the elevated suffix added to its label. No permission is
            // passed to this constructor.
            return new MainMenuItem(GUIStrings.TimeSyncButton + " (" + GUIStrings.Elevated + ")", () => TimeSyncer.ConfigureNtpServerClientWithPrompt(info, serverName), ConditionLocations.MainMenuItemFactory_CreateTimeSyncItem, info, elevated: true);
        }

        public static MenuItemWrappedAccess CreateServiceDiagnosticsWrappedAccessMenuItem(IDeviceInfo info)
        {
            // cb is handed on to the ServiceConnectDiagnosticsVM rather than called here. The
            // other action given to it opens the network setup menu.
            return new MenuItemWrappedAccess(GUIStrings.ServiceConnection + ": " + GUIStrings.Diagnostics, info, Permissions.EditNetworking, ConditionLocations.MainMenuItemFactory_GetServiceDiagnosticsPortalWrappedAccessItem, cb => new ServiceConnectDiagnosticsVM(info, () => new NetworkSetupMenuVM(info).Launch(), null, cb).Launch());
        }

        public static MainMenuItem CreateForceReinitItem(IDeviceInfo info)
        {
            return new MenuItemWrappedAccess(GUIStrings.ForceHardwareReinitialize, info, Permissions.EditNetworking, ConditionLocations.MainMenuItemFactory_CreateForceReinitItem, cb =>
            {
                // The finally block invokes cb even if logging or Reinitialize throws, so the
                // access overlay still logs out and ends diagnostics mode.
                try
                {
                    // The forced reinitialize is written to the event log before the hardware
                    // layer is reinitialized; a null HardwareLayer skips only the reinitialize.
                    info.SaveEventLogToDatabase(DiagnosticsLogBuilder.HardwareReinitForced(info.EventInfo));
                    var state = info.HardwareLayer;
                    state?.Reinitialize();
                }
                finally
                {
                    cb?.Invoke(null);
                }
            });
        }

        public static MainMenuItem CreateAllowRemoteSupportItem(IDeviceInfo info)
        {
            // The support address is read from application resources when the item is built, not
            // when it is clicked.
            string supportWebsite = Application.Current.FindResource("BrandedWebsite_RemoteSupport") as string;
            return new MenuItemWrappedAccess(GUIStrings.AllowRemoteSupport, info, Permissions.AllowRemoteSupport, ConditionLocations.MainMenuItemFactory_AllowRemoteSupport, cb =>
            {
                try
                {
                    Process.Start(supportWebsite);
                }
                finally
                {
                    cb?.Invoke(null);
                }
            });
        }

        #region TorqCheck

        public static MainMenuItem CreateTorqCheckDiagnostics(IDeviceInfo info)
        {
            // cb is passed into the StandardOverlayVM that hosts the TorqCheck diagnostics view
            // instead of being called here.
            return new MenuItemWrappedAccess("TorqCheck", info, Permissions.EditNetworking, ConditionLocations.MainMenuItemFactory_CreateTorqCheckDiagnostics,
                cb => new ToolControlGUI.Shared.StandardOverlayVM(info, "TorqCheck Diagnostics", new ToolControlDevice.Hardware.TorqCheck.DiagnosticsVM(info), false, HelpMenuKey.Unknown, false, 0, true, cb).Launch());
        }

        #endregion
    }

    public class MenuItemWrappedAccess : MainMenuItem
    {
        public MenuItemWrappedAccess(string title, IDeviceInfo info, Permissions requiredPermission, ConditionLocations location, Action<Action<object>> accessActionWithCallback, Func<ConditionInfo> precheckCall = null, Action chainedCallback = null, string shortDisplayTitle = null)
            : this(title, info, new List<Permissions> { requiredPermission }, location, accessActionWithCallback, precheckCall, chainedCallback, shortDisplayTitle)
        {

        }

        /// <summary>
        /// A new access overlay is created on each click, and cb =&gt; accessActionWithCallback(cb)
        /// forwards its cleanup callback unchanged.
        /// </summary>
        public MenuItemWrappedAccess(string title, IDeviceInfo info, List<Permissions> requiredPermissions, ConditionLocations location, Action<Action<object>> accessActionWithCallback, Func<ConditionInfo> precheckCall = null, Action chainedCallback = null, string shortDisplayTitle = null)
            : base(title, () => new AltLogInAccessVM(title, info, requiredPermissions, cb => accessActionWithCallback(cb), precheckCall, chainedCallback).Launch(), location, info, false, false, shortDisplayTitle)
        {
        }
    }

    public class MenuItemWrappedAdminOnlyAccess : MainMenuItem
    {
        /// <summary>
        /// The logged-in permission is given to the base MainMenuItem as well, while the scan-in
        /// permission is used only by MenuOnlyAccessVM.
        /// </summary>
        public MenuItemWrappedAdminOnlyAccess(string title, IDeviceInfo deviceInfo, Permissions requiredPermissionWhenLoggedIn, Permissions requiredPermissionToScanIn, ConditionLocations location, Action<Action<object>> accessActionWithCallback, string shortDisplayTitle = null)
            : base(title, requiredPermissionWhenLoggedIn, deviceInfo, () => new MenuOnlyAccessVM(title, deviceInfo, requiredPermissionToScanIn, requiredPermissionWhenLoggedIn, cb => accessActionWithCallback(cb)).Launch(), location, true, shortDisplayTitle)
        {

        }
    }
}
