/*
 * Shared base for the device state managers. It builds the tool inventory list when the database
 * is available, creates the main hardware interface through DeviceHardwareFactory and opens the
 * main menu. It also runs startup checks on the install path and on the disk write cache. Log-in
 * is handed to LogInStateManagerDb, and derived managers override setup, log-in and audit
 * behaviour. The constructor stores the device info before calling Setup, so Setup overrides can
 * rely on mDeviceInfo.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using GuiShared;
using GuiShared.Device;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Login;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware;
using ToolControlDevice.ITNetworking;
using ToolControlDevice.Login;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlDevice.Tools;
using ToolControlGUI.Tools;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlDevice.StateManagers
{
    public abstract class AbstractDeviceStateManager : AbstractDeviceStateManagerBase, IStateManager
    {
        #region Locals / Constructor

        /// <summary>
        /// Typed copy of the device info, assigned before Setup runs so that overrides can use it.
        /// </summary>
        protected IDeviceInfo mDeviceInfo;

        protected AbstractDeviceStateManager(IDeviceInfo deviceInfo, bool testMode = false)
            : base(deviceInfo, testMode)
        {
            mDeviceInfo = deviceInfo;
            // Setup is virtual and runs from this constructor, so a derived override executes
            // before the derived constructor body. Fields that the derived class assigns in its
            // own constructor are still unset at that point.
            Setup();
        }

        protected virtual void Setup()
        {
            // With no database the inventory list stays null, which makes SupportsInventory false.
            if(mDbAvailable)
                ToolListManager = new ToolListDeviceVM(mDeviceInfo);
        }

        /// <summary>
        /// Releases the inventory list and both hardware monitors first, then lets the base class
        /// dispose its own resources.
        /// </summary>
        public override void Dispose()
        {
            ((IDisposable)ToolListManager)?.Dispose();
            HardwareMonitor?.Dispose();
            HardwareMonitorSmall?.Dispose();
            base.Dispose();
        }

        #endregion

        #region Hardware Monitors

        /// <summary>
        /// Set by derived managers. LockerStateManager assigns a DoorStateMonitor to
        /// HardwareMonitorSmall once hardware init returns.
        /// </summary>
        public IDisposable HardwareMonitor { get; protected set; }
        public IDisposable HardwareMonitorSmall { get; protected set; }

        #endregion

        #region Menu Handling

        /// <summary>
        /// The callback is passed on only if it is an Action; any other object gives the menu a
        /// null post-exit action.
        /// </summary>
        protected override void MenuCommandExecute(object callback)
        {
            Action postExitAction = callback as Action;
            var vm = new MainMenuVM(mDeviceInfo,
                HardwareInterface.SystemChangesMenuProvider,
                HardwareInterface.TroubleshootingMenuProvider,
                postExitAction);
            vm.Launch();
        }

        #endregion

        #region IStateManager Members

        public ToolControlGUI.Tools.IAbstractToolInventoryListVM ToolListManager { get; protected set; }

        /// <summary>
        /// True exactly when Setup found a database and built the list.
        /// </summary>
        public override bool SupportsInventory => ToolListManager != null;

        #endregion

        #region HardwareInterface Creation

        protected override IMainHwInterface CreateHwInterface(IDeviceInfoBase deviceInfo, bool isTestMode)
        {
            // The cast assumes callers pass an IDeviceInfo, not only the base interface.
            return DeviceHardwareFactory.GetMainHwInterface((IDeviceInfo) deviceInfo, deviceInfo.DeviceParameters, isTestMode);
        }

        #endregion

        #region Platform Specific Methods

        /// <summary>
        /// Two independent checks, each in its own try, so a failure in the path check still lets
        /// the cache check run. Errors are only logged.
        /// </summary>
        protected override void PlatformSpecificInitChecks()
        {
            try
            {
                string userDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string executingFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Prefix test: the executable must live under the local application data folder. A
                // mismatch opens an error overlay unless the hardware is simulated or a debugger
                // is attached, in which case it is only logged.
                if (executingFolder.StartsWith(userDataFolder))
                {
                    Log.Write("Confirmed application data path contained in executing path " + executingFolder);
                }
                else if((mDeviceInfo.HardwareLayer?.IsSimulatedHardware ?? false) || Debugger.IsAttached)
                {
                    Log.Write(Log.Type.IMPORTANT,
                              "Application data path " + userDataFolder + " NOT contained in executing path " + executingFolder +
                              "\nSuppressing notification due to emulator or debugger");
                }
                else
                {
                    Log.Write(Log.Type.CRITICAL,
                              "Application data path " + userDataFolder + " NOT contained in executing path " + executingFolder);
                    var vm = new MessageOverlayVM(GUIStrings.ApplicationStartUserPathMismatchError, mDeviceInfo, null);
                    vm.Launch();
                }
            }
            catch(Exception e)
            {
                Log.Write(Log.Type.CRITICAL, $"Failed to confirm application data path matches start path: {e}");
            }

            try
            {
                // The write cache is checked and repaired only when this GUI type controls its own
                // OS and no config override skips the check.
                if(mDeviceInfo.GuiType.DoesGuiTypeSoftwareControlOS())
                {
                    if(mDeviceInfo.ConfigOverrides.SkipDeviceHardDriveCacheSettingsCheck)
                    {
                        Log.Write(Log.Type.IMPORTANT, "Bypassing hard disk write cache check due to config override settings");
                    }
                    else
                    {
                        HardDriveCacheDiagnostics.CheckAndRepairCache(mDeviceInfo, false, true);
                    }
                }
                else
                {
                    Log.Write("Bypassing hard disk write cache check since GuiType does not control its own OS");
                }
            }
            catch(Exception e)
            {
                Log.Write(e);
            }
        }

        #endregion

        #region LogIn/Out

        protected override void StartLogInProcess(WcfEmployee logInEmployee, Action<LogInCompleteData> callback)
        {
            new LogInStateManagerDb(mDeviceInfo, HardwareInterface).StartLogIn(logInEmployee, callback);
        }

        /// <summary>
        /// Default for devices without inventory audits; LockerStateManager overrides it.
        /// </summary>
        public virtual ConditionCodes StartAudit()
        {
            return ConditionCodes.NO_INVENTORY;
        }

        #endregion
    }
}
