/*
 * State manager for tool lockers. It turns log-in results into sounds and error overlays, treats
 * closing the door as the usual way to log out, and runs audits through LockerAuditManager. After
 * hardware init it creates a DoorStateMonitor and subscribes to the RFID ready-for-logout event.
 * On a clean init it also feeds door status into the auto-logout monitor, and
 * DeviceSpecificDispose removes those links. SupportsLogout becomes true only for a
 * bypassed-hardware log-in and drives the logout message, the logout result code and diagnostics,
 * while mAuditActive blocks the RFID-triggered logout during an audit.
 */
using System;
using ToolControlDevice.Events;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Hardware.Locker.UserControls;
using ToolControlDevice.Login;
using ToolControlDevice.Tools;
using GuiShared;
using GuiShared.Events;
using GuiShared.Device;
using GuiShared.Device.Login;
using GuiShared.Device.Hardware;
using GuiShared.ViewModels;
using Common.EventAggregator;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.StateManagers
{
    public class LockerStateManager : AbstractDeviceStateManager, ISmartDeviceStateManager
    {
        #region Locals / Properties

        public LockerStateManager(IDeviceInfo deviceInfo) : base(deviceInfo)
        {

        }

        /// <summary>
        /// Undoes the subscriptions made in OnInitHardwareResultSpecific. The door handler is
        /// removed only if the hardware layer exposes a door status interface.
        /// </summary>
        protected override void DeviceSpecificDispose()
        {
            mDeviceInfo.EventManager.GetEvent<RfidHardwareReadyForLogout>().Unsubscribe(OnRfidHardwareReadyForLogout);

            HardwareMonitorSmall?.Dispose();
            var hardwareLayer = (HardwareInterface as LockerHardware)?.HardwareLayer;
            if(hardwareLayer?.DoorStatusInterface != null)
                hardwareLayer.DoorStatusInterface.DoorStatusUpdated -= mAutoLogoutMonitor.DoorStatusUpdatedEvent;
        }

        /// <summary>
        /// Hides the base property with the concrete list type; reads return null if the stored
        /// list is some other IAbstractToolInventoryListVM.
        /// </summary>
        public new ToolListDeviceVM ToolListManager
        {
            get => base.ToolListManager as ToolListDeviceVM;
            protected set => base.ToolListManager = value;
        }

        /// <summary>
        /// A manual logout prompt is shown only when SupportsLogout is set; otherwise users are
        /// told to close the door.
        /// </summary>
        public override string LogOutMessage => SupportsLogout ? GUIStrings.LogoutClick : GUIStrings.LogoutCloseDoor;

        #region Virtual Methods

        protected override SoundFiles DeviceOpenNagSound => SoundFiles.DEVICE_CABINET_NAG;

        #endregion

        #endregion

        #region LogIn/Out

        protected override void StartLogInProcess(WcfEmployee logInEmployee, Action<LogInCompleteData> callback)
        {
            // The caller's callback is wrapped so that a closed-door resolution step can run
            // before it.
            new LogInStateManagerDb(mDeviceInfo, HardwareInterface).StartLogIn(logInEmployee, x => OnSpecialLockerLogInCompleted(x, callback));
        }

        /// <summary>
        /// When log-in succeeds but the door must be resolved, a resolution overlay is launched and
        /// its result is written back into logInData. The method then calls itself with that
        /// result, so the overlay appears again until it reports another code, which is passed to
        /// finalCallback. Returns false while resolution is pending and true once the callback has
        /// been invoked.
        /// </summary>
        private bool OnSpecialLockerLogInCompleted(LogInCompleteData logInData, Action<LogInCompleteData> finalCallback)
        {
            if (logInData.Result == ConditionCodes.LOGIN_RESULT_VALID_RESOLVE_CLOSED_DOOR)
            {
                //notification sound has been supressed so play the error notificaion
                mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.NO, null, SoundInfo.PlayOptions.NONE));

                var vm = new LockerResolveDoorNotOpenedVM(mDeviceInfo, (LockerHardware)HardwareInterface, (DoorStateMonitor)HardwareMonitorSmall,
                    result => { logInData.Result = result; OnSpecialLockerLogInCompleted(logInData, finalCallback); },
                    new ConditionInfo(logInData.Result, ConditionLocations.TOOL_LOCKER_IDLE_VMS_HANDLE_LOGIN_COMPLETE_RESULT, null));
                vm.Launch();

                return false;
            }
            else
            {
                finalCallback?.Invoke(logInData);
                return true;
            }
        }

        /// <summary>
        /// Only ConditionCodes.NONE accepts the log-in. Every other code plays its own sound and,
        /// except for an invalid badge, opens an error overlay. For example,
        /// LOGIN_RESULT_INVALID_BADGE plays LOGIN_INVALID, leaves launchNotification false and
        /// returns false.
        /// </summary>
        protected override bool DeviceHandleLogInCompleteResult(LogInCompleteData logInData)
        {
            var rejectLogIn = true;
            bool launchNotification = false;
            string customMessage = null;

            switch (logInData.Result)
            {
                case ConditionCodes.NONE:
                    rejectLogIn = false;
                    // Reset on every accepted log-in: false for a normal door-based session, true
                    // when the hardware was bypassed.
                    SupportsLogout = logInData.HardwareBypassed; //emulator localhost mode
                    break;
                case ConditionCodes.LOGIN_RESULT_INVALID_BADGE:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.LOGIN_INVALID));
                    break;
                case ConditionCodes.LOGIN_RESULT_NOT_QUALIFIED_FOR_DEVICE:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.LOGIN_NOT_QUALIFIED));
                    launchNotification = true;
                    break;
                case ConditionCodes.LOGIN_RESULT_NOT_QUALIFIED_FOR_DEVICE_BLOCKED:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.LOGIN_BLOCKED));
                    launchNotification = true;
                    break;
                case ConditionCodes.LOGIN_RESULT_RESTRICTED_FOR_DEVICE:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.LOGIN_RESTRICTED));
                    launchNotification = true;
                    break;
                case ConditionCodes.LOGIN_RESULT_NOT_QUALIFIED_FOR_DEVICE_ADD:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.LOGIN_NOT_ALLOWED_ADD));
                    launchNotification = true;
                    break;
                case ConditionCodes.LOGIN_RESULT_INVALID_RESOLVE_CLOSED_DOOR:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.NO, null, SoundInfo.PlayOptions.NONE));
                    launchNotification = true;
                    // Only this case replaces the overlay's default text, joining two localized
                    // strings with a space.
                    customMessage = GUIStrings.LoginNotAllowWithOpenDoor + " " + GUIStrings.PleaseCloseDoorVerifyKey;
                    break;
                default:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.NO, null, SoundInfo.PlayOptions.NONE));
                    launchNotification = true;
                    break;
            }

            if (launchNotification)
            {
                var vecm = new ErrorMessageOverlayVM(new ConditionInfo(logInData.Result, ConditionLocations.TOOL_LOCKER_IDLE_VMS_HANDLE_LOGIN_COMPLETE_RESULT, customMessage), mDeviceInfo, null, null, 10);
                vecm.Launch();
            }

            return !rejectLogIn;
        }

        /// <summary>
        /// Reports NONE for a normal door-based logout and LOGOUT_HARDWARE_BYPASSED for a bypassed
        /// session, then clears SupportsLogout and returns to IdleState. Example: a bypassed log-in
        /// set SupportsLogout true, so logOutResult is false and the callback receives
        /// LOGOUT_HARDWARE_BYPASSED.
        /// </summary>
        protected override void StartLogOutProcess(Action<ConditionCodes, StateManagerStates, DateTime> callback)
        {
            var logOutResult = !SupportsLogout;

            SupportsLogout = false;
            callback?.Invoke(logOutResult ? ConditionCodes.NONE : ConditionCodes.LOGOUT_HARDWARE_BYPASSED, StateManagerStates.IdleState, DateTime.UtcNow);
        }

        #endregion

        #region Hardware Update Logic

        private void OnRfidHardwareReadyForLogout(bool hadToolUpdates)
        {
            // An open audit suppresses this hardware-driven logout; OnAuditCompleted requests the
            // logout itself afterwards.
            if (mAuditActive)
                return;

            RequestStateChange(StateManagerStates.LogOutState);
        }

        #endregion

        #region Specialized methods

        protected override StateManagerStates OnInitHardwareResultSpecific(ConditionInfo result)
        {
            // The monitor is created and the RFID event subscribed whatever the init result, so
            // DeviceSpecificDispose can unsubscribe either way. The hardware layer and door feed
            // are linked only on a clean init.
            HardwareMonitorSmall = new DoorStateMonitor(mDeviceInfo);
            OnPropertyChanged("HardwareMonitorSmall");
            mDeviceInfo.EventManager.GetEvent<RfidHardwareReadyForLogout>().Subscribe(OnRfidHardwareReadyForLogout, true);

            if (result.Condition == ConditionCodes.NONE)
            {
                ((DoorStateMonitor)HardwareMonitorSmall).HardwareLayerInitialized(((LockerHardware)HardwareInterface).HardwareLayer);
                var doorStatusInterface = (HardwareInterface as LockerHardware)?.HardwareLayer.DoorStatusInterface;
                if (doorStatusInterface != null)
                    doorStatusInterface.DoorStatusUpdated +=  mAutoLogoutMonitor.DoorStatusUpdatedEvent;
            }

            // Always continues to the idle state, even after a failed init.
            return StateManagerStates.IdleState;
        }

        protected override bool CancelShutdownRequest(StateManagerStates currentState)
        {
            return true; //cant cancel during logout because we check for open door in the idle state
        }

        /// <summary>
        /// Delayed diagnostics are allowed only while the device is in use, and they trigger a
        /// logout only for a bypassed session.
        /// </summary>
        protected override bool SupportsDiagnosticsDelayedStart(StateManagerStates currentState, out bool triggerLogout)
        {
            triggerLogout = SupportsLogout;
            return currentState == StateManagerStates.DeviceInUseState;
        }

        #endregion

        #region Audit methods

        /// <summary>
        /// Volatile so that writes from StartAudit and OnAuditCompleted are seen by the RFID logout
        /// handler rather than a stale cached value.
        /// </summary>
        private volatile bool mAuditActive;
        /// <summary>
        /// Requires login-capable hardware and a logged-in employee, otherwise it returns an error
        /// code without side effects. On success it toggles the list's user view, opens the audit
        /// overlay and returns NONE at once, before the audit finishes.
        /// </summary>
        public override ConditionCodes StartAudit()
        {
            if (!HardwareInterface.SupportsLogin)
                return ConditionCodes.INVALID_OPERATION;
            if (!mDeviceInfo.IsEmployeeLoggedIn)
                return ConditionCodes.TOOL_INVENTORY_NO_USER;

            mAuditActive = true;
            ToolListManager.ToggleCurrentUserAllUsersCommand.Execute(null);

            var vm = new LockerAuditManager(mDeviceInfo, OnAuditCompleted);
            vm.Launch();

            return ConditionCodes.NONE;
        }

        /// <summary>
        /// Clears the audit flag before requesting logout, so later RFID events are no longer
        /// ignored.
        /// </summary>
        private void OnAuditCompleted()
        {
            mAuditActive = false;
            RequestStateChange(StateManagerStates.LogOutState);
        }

        public override bool SupportsAudit => true;

        #endregion

        #region I Smart State Manager

        /// <summary>
        /// Explicit interface members expose inherited values to ISmartDeviceStateManager
        /// consumers.
        /// </summary>
        bool ISmartDeviceStateManager.IsConnectedToService => IsConnectedToService;

        System.Windows.Input.ICommand ISmartDeviceStateManager.LogOutCommand => LogOutCommand;

        System.Windows.Input.ICommand ISmartDeviceStateManager.MenuCommand => MenuCommand;

        GuiShared.Device.Hardware.BatteryStatus.BatteryStatusMonitor ISmartDeviceStateManager.BatteryMonitor => BatteryMonitor;

        #endregion
    }
}
