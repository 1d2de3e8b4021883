/*
 * Runs a toolbox device through login, logout, audit, low-power and unsecured states, building on
 * the shared device state manager. Each completed login is stored so that StartAudit can copy it,
 * set audit mode and have DeviceSpecificIdleLogin replay it later. Logout chooses camera sleep
 * from battery state and hands off to the hardware, then archives any captured image set before
 * reporting ReliableShutdownIssued. Hardware init creates a DrawerStateMonitor and subscribes to
 * drawer and spontaneous lock events, and DeviceSpecificDispose removes these again. The
 * camera-sleep, alert-suppression and audit-login fields are shared by these paths and reset at
 * fixed points.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.Device;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Login;
using GuiShared.Events;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlDevice.Events;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlDevice.Hardware.Toolbox.Audit;
using ToolControlDevice.Hardware.Toolbox.LockDiagnostics;
using ToolControlDevice.Login;
using ToolControlDevice.Tools;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlDevice.StateManagers
{
public class ToolboxStateManager : AbstractDeviceStateManager, ISmartDeviceStateManager
{
	private LogInCompleteData mLastLoginData;

	/// <summary>
	/// Set only by StartAudit. It is cleared on every completed login and when diagnostics delay a
	/// shutdown. While it is set, the next idle login replays it.
	/// </summary>
	private LogInCompleteData mAuditLoginData;

	/// <summary>
	/// Passed to the next hardware logout and then reset, so it covers exactly one logout. Audit
	/// start, audit completion and delayed diagnostics set it.
	/// </summary>
	private bool mSuppressNextLogoutAlertWarning;

	/// <summary>
	/// Keeps battery updates from requesting SensorsDeactivated again once cameras sleep. A login
	/// clears it unless that login had a hardware error.
	/// </summary>
	private bool mCamerasSlept;

	public override bool SupportsAudit { get; } = true;

	public ToolboxStateManager(IDeviceInfo deviceInfo, bool testMode = false) : base(deviceInfo, testMode)
	{
	}

	protected override void DeviceSpecificDispose()
	{
		// Mirrors the conditional subscription made in OnInitHardwareResultSpecific, so it only
		// unsubscribes when a provider exists.
		if (((ToolboxHardware)base.HardwareInterface).HardwareLayer.DrawerStateChangeProvider != null)
		{
			((ToolboxHardware)base.HardwareInterface).HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= mAutoLogoutMonitor.DrawerStateChanged;
		}
		mDeviceInfo.EventManager.GetEvent<SpontaneousLockStateChangeEvent>().Unsubscribe(OnSpontaneousLockStateChangeEvent);
		(HardwareMonitor as DrawerStateMonitor)?.Dispose();
	}

	public new ToolListDeviceVM ToolListManager
	{
		get
		{
			return base.ToolListManager as ToolListDeviceVM;
		}
		protected set
		{
			base.ToolListManager = value;
		}
	}

	public override string LogOutMessage => ToolControlSystem.LocalizedText.GUIStrings.LogoutClick;

	public override string CurrentStatus => $"{base.CurrentStatus}, mLoggedInWithHardwareError: {mLoggedInWithHardwareError}; CameraTargetIntensity: {(base.HardwareInterface as ToolboxHardware)?.CameraTargetIntensity}; ";

	protected override SoundFiles DeviceOpenNagSound => SoundFiles.ADS_Engineering_Beep_Pattern_12_Laptop;

	protected override void OnBatteryStatusUpdated(BatteryControlStatus newStatus)
	{
		// A null status counts as "do not sleep", so a sleep request needs a real battery status
		// that reports no AC power and no recoverable charge error.
		if (newStatus != null && !DoNotSleepCameras(newStatus) && !mCamerasSlept)
		{
			RequestStateChange(StateManagerStates.SensorsDeactivated);
		}
		base.OnBatteryStatusUpdated(newStatus);
	}

	protected override bool SupportsLoggedInUserImmediateChange => true;

	protected override void OnDeviceLogInCompleted(LogInCompleteData loginResult)
	{
		if (!mLoggedInWithHardwareError)
		{
			mCamerasSlept = false;
		}
		mLastLoginData = loginResult;
		// Cleared so a finished audit login is not replayed on a later idle login.
		mAuditLoginData = null;
		if (loginResult.AuditMode)
		{
			// This executes a toggle rather than setting a mode, so the result depends on the
			// list's current view.
			ToolListManager.ToggleCurrentUserAllUsersCommand.Execute(null);
			// The audit manager calls OnAuditCompleted when it finishes, and that logs the user
			// out.
			new ToolboxAuditManager(mDeviceInfo, OnAuditCompleted).Launch();
		}
	}

	protected override bool DeviceSpecificIdleLogin(Action<LogInCompleteData> loginCompleteCallback)
	{
		// Returns true only after starting a database login with the pending audit data. Otherwise
		// it returns false.
		if (mAuditLoginData != null)
		{
			new LogInStateManagerDb(mDeviceInfo, base.HardwareInterface).StartLogIn(mAuditLoginData, loginCompleteCallback);
			return true;
		}
		return false;
	}

	protected override void StartLogOutProcess(Action<ConditionCodes, StateManagerStates, DateTime> callback)
	{
		// For example, on AC power DoNotSleepCameras is true, so useLowPowerMode is false. On
		// battery with no pending login employee it is true, and a pending employee keeps the
		// cameras awake.
		bool useLowPowerMode = !DoNotSleepCameras(base.BatteryMonitor?.Status) && base.PendingLoginEmployee == null;
		mCamerasSlept = useLowPowerMode;
		base.HardwareInterface.LogOut(useLowPowerMode, mLoggedInWithHardwareError, HardwareMonitor, delegate(ConditionCodes x, object y)
		{
			OnLogOutCompleted(x, y, callback);
		}, mSuppressNextLogoutAlertWarning);
		// Reset straight after the call so the suppression applies to this logout only.
		mSuppressNextLogoutAlertWarning = false;
	}

	private void OnLogOutCompleted(ConditionCodes result, object logOutData, Action<ConditionCodes, StateManagerStates, DateTime> chainedCallback)
	{
		// One timestamp is shared by the archive save and the callback.
		DateTime now = DateTime.UtcNow;
		if (logOutData is ToolboxLogoutData toolboxLogoutData)
		{
			if (toolboxLogoutData.ImageSet != null)
			{
				CameraCalibrationData camData;
				// Only the first calibration entry is used. A null or empty list passes null to
				// the saver.
				List<CameraCalibrationData> calibrationDataSet = ((ToolboxHardware)base.HardwareInterface).HardwareLayer.CameraCalibrationDataSet;
				if (calibrationDataSet != null && calibrationDataSet.Count > 0)
				{
					camData = calibrationDataSet[0];
				}
				else
				{
					camData = null;
				}
				int savedImageCount = ArchiveImageSaver.SaveImageSet(toolboxLogoutData.ImageSet, mDeviceInfo, now, camData);
				Log.Write($"Saved {savedImageCount} archive images");
			}
			else
			{
				Log.Write(Log.Type.TestTrace, "No image set to save");
			}
		}
		// Reports ReliableShutdownIssued whatever the logout result was.
		chainedCallback?.Invoke(result, StateManagerStates.ReliableShutdownIssued, now);
	}

	protected override bool EnterDeviceReservedMode(StateManagerStates currentState)
	{
		// Low power is entered only from ReliableShutdownIssued on hardware with
		// SupportsSetSystemMode. The cameras are marked slept before the switch, and
		// OnLowPowerSwitchCompleted re-requests ReliableShutdownIssued.
		if (currentState == StateManagerStates.ReliableShutdownIssued)
		{
			ToolboxHardware toolboxHardware = (ToolboxHardware)base.HardwareInterface;
			if (!toolboxHardware.HardwareLayer.SupportsSetSystemMode)
			{
				return false;
			}
			mCamerasSlept = true;
			toolboxHardware.SwitchFromIdleToLowPower(OnLowPowerSwitchCompleted);
			return true;
		}
		return false;
	}

	private void OnLowPowerSwitchCompleted(ConditionCodes result)
	{
		RequestStateChange(StateManagerStates.ReliableShutdownIssued);
	}

	protected override bool EnterDeviceUnsecuredMode(StateManagerStates currentState)
	{
		if (currentState == StateManagerStates.Normal || currentState == StateManagerStates.ReliableShutdownIssued || currentState == StateManagerStates.Initializing)
		{
			// Subscribes an "unsecured state block" route request while the hardware is being
			// secured. OnUnlockedRecoveryResult publishes the matching unsubscribe on success.
			mDeviceInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(isSubscribing: true, "unsecured state block", "ToolboxStateManager"));
			if (HardwareMonitor != null)
			{
				((DrawerStateMonitor)HardwareMonitor).ToolboxUnsecuredStateUpdated(isUnsecured: true);
			}
			base.HardwareInterface.SecureHardware(OnUnlockedRecoveryResult);
			return true;
		}
		return false;
	}

	private void OnUnlockedRecoveryResult(ConditionCodes result)
	{
		if (result == ConditionCodes.Success)
		{
			mDeviceInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(isSubscribing: false, "unsecured state block", "ToolboxStateManager"));
			if (HardwareMonitor != null)
			{
				((DrawerStateMonitor)HardwareMonitor).ToolboxUnsecuredStateUpdated(isUnsecured: false);
			}
			// The unsecured marking is undone only on Success. Any other result leaves the route
			// block and the monitor flag in place.
			RequestStateChange(StateManagerStates.ReliableShutdownIssued);
		}
		else
		{
			Log.Write(Log.Type.Error, "!!! Not expecting a return besides success here.");
		}
	}

	public override void HandleInitializeError(ToolControlSystem.ConditionInfo result, System.Collections.Generic.List<ToolControlSystem.ConditionInfo> additionalConditions, bool isLogInAttempt, Action<ToolControlSystem.Enums.ConditionCodes> resultCallback)
	{
		// The toolbox handler runs first, and the base handler only runs if it declines the error.
		if (!InitErrorHandlerToolbox.HandleHardwareInitError((ToolboxHardware)base.HardwareInterface, isLogInAttempt, resultCallback))
		{
			base.HandleInitializeError(result, additionalConditions, isLogInAttempt, resultCallback);
		}
	}

	protected override StateManagerStates OnInitHardwareResultSpecific(ToolControlSystem.ConditionInfo result)
	{
		// Stays false when init fails, so a failed init still returns ReliableShutdownIssued.
		bool wasUnlockedAtStartup = false;
		HardwareMonitor = new DrawerStateMonitor(mDeviceInfo);
		OnPropertyChanged("HardwareMonitor");
		// An init-shutdown error of the detection system is wired up the same way as success.
		if (result.Condition == ConditionCodes.Success || result.Condition == ConditionCodes.ToolDetectionSystemInitShutdownError)
		{
			ToolboxHardware toolboxHardware = (ToolboxHardware)base.HardwareInterface;
			wasUnlockedAtStartup = toolboxHardware.HardwareLayer.LockStatusInterface.WasUnlockedAtStartupSticky;
			DrawerStateMonitor drawerStateMonitor = (DrawerStateMonitor)HardwareMonitor;
			drawerStateMonitor.HardwareLayerInitialized(toolboxHardware.HardwareLayer);
			if (!mDeviceInfo.DeviceParameters.Locked)
			{
				// When device parameters are not locked, every drawer's state is treated as
				// suspect.
				drawerStateMonitor.MarkAllDrawersSuspect();
			}
			if (!wasUnlockedAtStartup)
			{
				drawerStateMonitor.ToolboxUnsecuredStateUpdated(isUnsecured: false);
			}
			if (toolboxHardware.HardwareLayer.DrawerStateChangeProvider != null)
			{
				toolboxHardware.HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent += mAutoLogoutMonitor.DrawerStateChanged;
			}
			mDeviceInfo.EventManager.GetEvent<SpontaneousLockStateChangeEvent>().Subscribe(OnSpontaneousLockStateChangeEvent);
		}
		if (!wasUnlockedAtStartup)
		{
			return StateManagerStates.ReliableShutdownIssued;
		}
		// A toolbox found unlocked at startup (a sticky flag) starts in SecurityError.
		return StateManagerStates.SecurityError;
	}

	protected override bool CancelShutdownRequest(StateManagerStates currentState)
	{
		if (!mImmediateLogoutForShutdown)
		{
			// Cancelling is allowed only while a shutdown is pending and no immediate logout for
			// shutdown is under way.
			return currentState == StateManagerStates.ReliableShutdownPending;
		}
		return false;
	}

	protected override bool SupportsDiagnosticsDelayedStart(StateManagerStates currentState, out bool triggerLogout)
	{
		// triggerLogout is true on every path. A delayed start is allowed only from
		// ReliableShutdownPending, where it drops any pending audit and suppresses the next logout
		// alert.
		triggerLogout = true;
		if (currentState == StateManagerStates.ReliableShutdownPending)
		{
			mAuditLoginData = null;
			mSuppressNextLogoutAlertWarning = true;
			return true;
		}
		return false;
	}

	public override ConditionCodes StartAudit()
	{
		ToolboxHardware toolboxHardware = (ToolboxHardware)base.HardwareInterface;
		if (toolboxHardware.LogOutPending)
		{
			// Refused while a logout is pending, or when the hardware cannot set its system mode.
			return ConditionCodes.NoLoginLogoutInProgress;
		}
		if (!toolboxHardware.HardwareLayer.SupportsSetSystemMode)
		{
			return ConditionCodes.NotSupportedError;
		}
		// The copy is flagged for audit, and DeviceSpecificIdleLogin picks it up after the state
		// change.
		mAuditLoginData = mLastLoginData.Copy();
		mAuditLoginData.AuditMode = true;
		mSuppressNextLogoutAlertWarning = true;
		RequestStateChange(StateManagerStates.LoggedInError);
		return ConditionCodes.Success;
	}

	private void OnAuditCompleted()
	{
		mSuppressNextLogoutAlertWarning = true;
		// The audit ends with a logout that skips the alert warning.
		LogOutCommandExecute();
	}

	private void OnSpontaneousLockStateChangeEvent(bool isLocked)
	{
		if (isLocked)
		{
			// On lock, a recovery helper is run on the hardware layer and only its result is
			// logged. The access-log entry is then saved even if HardwareInterface is not a
			// ToolboxHardware.
			if (HardwareInterface is ToolboxHardware toolboxHardware)
			{
				new ToolboxLockedRecoveryHelper(mDeviceInfo, toolboxHardware, delegate(ConditionCodes r)
				{
					Log.Write($"Toolbox locked recovery result: {r}");
				}).ChangeState(toolboxHardware.HardwareLayer);
			}
			mDeviceInfo.SaveEventLogToDatabase(ToolControlSystem.EventLog.Events.Device.AccessLogBuilder.UnlockedCompletedSpontaneous(mDeviceInfo.EventInfo));
		}
		else
		{
			// An unexpected unlock moves to SecurityError.
			RequestStateChange(StateManagerStates.SecurityError);
		}
	}

	private bool DoNotSleepCameras(BatteryControlStatus status)
	{
		if (status == null)
		{
			return true;
		}
		// For example, AC present, or an external battery with a recoverable charge error, keeps
		// the cameras awake.
		return status.AC_Present || status.ExternalBatteryHasRecoverableChargeError;
	}

	/// <summary>
	/// These explicit interface members forward to the base implementations.
	/// </summary>
	bool ISmartDeviceStateManager.IsConnectedToService => base.IsConnectedToService;

	ICommand ISmartDeviceStateManager.LogOutCommand => base.LogOutCommand;

	ICommand ISmartDeviceStateManager.MenuCommand => base.MenuCommand;

	BatteryStatusMonitor ISmartDeviceStateManager.BatteryMonitor => base.BatteryMonitor;
}

}
