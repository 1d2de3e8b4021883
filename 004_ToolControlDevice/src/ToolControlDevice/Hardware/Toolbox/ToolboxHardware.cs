/*
 * Drives the smart toolbox as the device's main hardware through its IToolboxHAL. Initialize runs
 * the layer's initializer and, in its callback, stores the result, rewires the lock-status and
 * battery events, replaces the tool detection engine and gathers any extra conditions. LogIn
 * relies on that stored result, so Initialize must complete first. Log in and log out go through
 * ToolboxStateChanger, while securing, sleep and shutdown use SendModeCommand directly.
 * SendModeCommand turns MaintenanceUnlocked into an unlock command; every other mode becomes a
 * system mode change followed, on success, by a lock command.
 */
using System;
using System.Collections.Generic;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.Commands;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolDetectionMonitor;

namespace ToolControlDevice.Hardware.Toolbox
{
    //  The smart toolbox as the device's main hardware: starts its hardware layer and the tool detection, unlocks the box
    //  at log in through the lock board, and locks it through the lock board's system mode, then its lock (LockBox); a log in's
    //  unlock and a log out's lock that fail are retried through the lock fail dialog (ToolboxStateChanger)
    public class ToolboxHardware : IMainHwInterface
    {
        /// <summary>
        /// Recreated on every completed initialization; it stays null when the layer has no drawer
        /// state provider.
        /// </summary>
        private ToolDetectionEngine mToolDetection;

        public IDeviceInfo Info { get; }
        public IToolboxHAL HardwareLayer { get; }
        public WcfDeviceParameters DeviceParameters => Info.DeviceParameters;
        public ConditionInfo InitializeResult { get; private set; }
        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();
        /// <summary>
        /// True from the start of a LogOut until its result reaches the caller.
        /// </summary>
        public bool LogOutPending { get; private set; }
        public int CameraTargetIntensity { get; set; }

        public bool IsSimulator => false;
        public bool SupportsLogin => true;
        public bool SupportsLogout => true;
        public string HwInfo => HardwareLayer.HwInfo;
        public Action SystemChangesMenuProvider => () => new UserControls.ToolboxSystemChangesMenuVM(Info, this).Launch();
        public Action TroubleshootingMenuProvider => () => new UserControls.ToolboxTroubleshootingMenuVM(Info, this).Launch();

        public ToolboxHardware(IDeviceInfo info, IToolboxHAL hardwareLayer)
        {
            Info = info;
            HardwareLayer = hardwareLayer;
        }

        //------------------------------------------------------------------------------------------
        public void Initialize(Action<ConditionInfo> resultCallback)
        {
            var initializer = HardwareLayer.GetInitializer(DeviceParameters);
            initializer.Start(result =>
            {
                InitializeResult = result;
                if (HardwareLayer.LockStatusInterface != null)
                {
                    // Removing the handler before adding it keeps a single subscription when
                    // Initialize runs more than once on the same provider.
                    HardwareLayer.LockStatusInterface.UnexpectedIsLockedStatusChange -= OnUnexpectedIsLockedStatusChange;
                    HardwareLayer.LockStatusInterface.UnexpectedIsLockedStatusChange += OnUnexpectedIsLockedStatusChange;
                }
                if (HardwareLayer.BatteryStatusInterface != null)
                {
                    HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated -= OnBatteryStatusUpdated;
                    HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated += OnBatteryStatusUpdated;
                }
                // The previous engine is disposed first, so only one engine listens to drawer
                // changes after a re-initialization.
                mToolDetection?.Dispose();
                mToolDetection = HardwareLayer.DrawerStateChangeProvider == null ? null : new ToolDetectionEngine(Info.EventManager, HardwareLayer.DrawerStateChangeProvider);
                // Cleared each time so conditions from an earlier initialization do not linger;
                // only an expanded initializer adds new ones.
                AdditionalConditions.Clear();
                if (initializer is IHardwareInitializerExpanded expanded)
                {
                    AdditionalConditions.AddRange(expanded.AdditionalConditions);
                }
                // The caller's callback runs last, after the handlers and the detection engine are
                // in place.
                resultCallback(result);
            });
        }

        //------------------------------------------------------------------------------------------
        //  A log in unlocks the box through its lock board; a hardware that did not start asks the user first
        public void LogIn(Action<ConditionCodes> resultCallback)
        {
            // LogIn needs a completed Initialize, because the stored result decides whether the
            // unlock is attempted at all.
            if (InitializeResult.Condition != ConditionCodes.Success)
            {
                // The failed start and its extra conditions go to the device hardware layer's
                // handler together with the caller's callback, and no unlock is attempted.
                Info.HardwareLayer.HandleInitializeError(InitializeResult, AdditionalConditions, true, resultCallback);
                return;
            }
            new ToolboxStateChanger(SystemModes.Unlock, Info, this, false, true, true, resultCallback).ChangeState(HardwareLayer);
        }

        //------------------------------------------------------------------------------------------
        private void OnUnexpectedIsLockedStatusChange(bool isLocked)
        {
            // Lock changes the board reports on its own are republished on the event manager as a
            // SpontaneousLockStateChangeEvent carrying the new locked state.
            Info.EventManager.GetEvent<Events.SpontaneousLockStateChangeEvent>().Publish(isLocked);
        }

        //------------------------------------------------------------------------------------------
        private void OnBatteryStatusUpdated(BatteryControlStatus status)
        {
            Info.EventManager.GetEvent<GuiShared.Events.BatteryStatusUpdatedEvent>().Publish(status);
        }

        //------------------------------------------------------------------------------------------
        public void SecureHardware(Action<ConditionCodes> resultCallback)
        {
            // Securing sends Lock directly, so a failure comes back as HardwareCommandFailed with
            // no retry here.
            SetSystemMode(SystemModes.Lock, resultCallback);
        }

        //------------------------------------------------------------------------------------------
        public void SwitchFromIdleToLowPower(Action<ConditionCodes> resultCallback)
        {
            SetSystemMode(SystemModes.Sleep, resultCallback);
        }

        //------------------------------------------------------------------------------------------
        public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes, object> resultCallback, bool suppressAlertWarning = false)
        {
            LogOutPending = true;
            Action<ConditionCodes> logOutCallback = result =>
            {
                LogOutPending = false;
                resultCallback(result, hardwareMonitor);
            };
            if (!HardwareLayer.SupportsSetSystemMode)
            {
                // Without a lock board the log out completes at once with NONE, and the wrapper
                // resets LogOutPending.
                logOutCallback(ConditionCodes.NONE);
                return;
            }
            // Low power mode selects Sleep instead of Lock. The error-state flag and its inverse
            // are passed through to the state changer.
            new ToolboxStateChanger(useLowPowerMode ? SystemModes.Sleep : SystemModes.Lock, Info, this, true, wasLoggedInWithErrorState, !wasLoggedInWithErrorState, logOutCallback).ChangeState(HardwareLayer);
        }

        //------------------------------------------------------------------------------------------
        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            // Needs BatteryStatusInterface to be set; the call goes straight to it with the
            // caller's callback.
            HardwareLayer.BatteryStatusInterface.SetBatteryEjectMode(isEjectMode, isUserRequest, resultCallback);
        }

        //------------------------------------------------------------------------------------------
        public void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            // Shutdown with power removal asks for Powerdown; otherwise the box is put to Sleep.
            SetSystemMode(removePower ? SystemModes.Powerdown : SystemModes.Sleep, callback);
        }

        //------------------------------------------------------------------------------------------
        private void SetSystemMode(SystemModes newMode, Action<ConditionCodes> resultCallback)
        {
            if (!HardwareLayer.SupportsSetSystemMode)
            {
                resultCallback(ConditionCodes.NONE);
                return;
            }
            // Command results are reduced to two condition codes: SUCCESS becomes NONE, and any
            // other result becomes HardwareCommandFailed.
            SendModeCommand(newMode, result => resultCallback(result == CommandResults.SUCCESS ? ConditionCodes.NONE : ConditionCodes.HardwareCommandFailed));
        }

        //------------------------------------------------------------------------------------------
        //  The unlocked mode opens the lock (UnlockDoorCommand); a locked mode the lock board confirms is followed by the lock (LockBoxCommand)
        internal void SendModeCommand(SystemModes newMode, Action<CommandResults> callback)
        {
            // Only MaintenanceUnlocked takes this branch, since IsLockedMode is true for every
            // other mode, such as Lock, Sleep or Powerdown.
            if (!newMode.IsLockedMode())
            {
                HardwareLayer.SetSystemModeInterface.SendCommandToDevice(new UnlockDoorCommand(result => OnModeCommandResult("unlock", result, callback)));
                return;
            }
            HardwareLayer.SendSetSystemMode(newMode, result =>
            {
                if (result == CommandResults.SUCCESS)
                {
                    // The lock command is sent only after the board accepts the new mode, and its
                    // own result decides the outcome. For example, a failed lock after Sleep is
                    // logged as "Sleep, lock".
                    HardwareLayer.SetSystemModeInterface.SendCommandToDevice(new LockBoxCommand(lockResult => OnModeCommandResult($"{newMode}, lock", lockResult, callback)));
                    return;
                }
                // A rejected mode change skips the lock command and reports the mode command's own
                // result.
                OnModeCommandResult(newMode.ToString(), result, callback);
            });
        }

        //------------------------------------------------------------------------------------------
        private static void OnModeCommandResult(string step, CommandResults result, Action<CommandResults> callback)
        {
            if (result != CommandResults.SUCCESS)
            {
                // Only failures are logged, with the step name, such as "Toolbox system mode
                // unlock"; the callback runs in every case.
                Log.Write(Log.Type.Error, $"Toolbox system mode {step}: {result}");
            }
            callback(result);
        }
    }
}
