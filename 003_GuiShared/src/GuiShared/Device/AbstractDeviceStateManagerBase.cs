/*
 * Runs a device's login, logout, diagnostics, reserved and unsecured modes, and shutdown as one
 * state machine. Device subclasses supply the hardware interface and the actual login and logout
 * processes. Event-aggregator messages (login start, battery, software update, tool update) and UI
 * commands feed requests into RequestStateChange. It checks the current state under a lock and
 * then either switches state, starts a subclass process, or records the request as pending. The
 * subclass processes report back through OnLogInProcessComplete and OnLogOutProcessComplete, which
 * request the next state, and deferred work (a queued login employee, a diagnostics callback, a
 * shutdown request, a pending software update) is picked up the next time the machine returns to
 * Idle.
 */
using Common;
using Common.EventAggregator.Events;
using Common.Timers;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Login;
using GuiShared.Device.LogoutMonitor;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.Device
{
	public abstract class AbstractDeviceStateManagerBase : NotifyPropertyChangedBase, IStateManagerBase, IDisposable
	{
		/// <summary>
		/// The aliases below share the underlying values of the first nine members, so they are
		/// interchangeable with them in comparisons and switch cases; Enum.ToString on such a value
		/// may return either name, so logged state names can show an alias.
		/// </summary>
		public enum StateManagerStates
		{
			/// <summary>
			/// Initializing is the zero value, so mCurrentState starts in it and stays there until
			/// hardware initialization reports back.
			/// </summary>
			Initializing,
			Idle,
			LoggingIn,
			LoggedIn,
			LoggingOut,
			ShuttingDown,
			Diagnostics,
			DeviceUnsecured,
			DeviceReserved,

			// names the toolbox's state manager uses for the same states
			Normal = LoggedIn,
			ReliableShutdownIssued = Idle,
			ReliableShutdownPending = LoggedIn,
			SecurityError = DeviceUnsecured,
			SensorsDeactivated = DeviceReserved,
			LoggedInError = LoggingOut,

			// names the RFID locker's state manager uses for the same states
			IdleState = Idle,
			LogOutState = LoggingOut,
			DeviceInUseState = LoggedIn,
		}

		#region StateVariables

		private StateManagerStates mCurrentState;
		/// <summary>
		/// State to return to when a login attempt fails; captured in OnLogInRequested and reset to
		/// Idle after use.
		/// </summary>
		private StateManagerStates mLogInFailReturnState = StateManagerStates.Idle;
		/// <summary>
		/// Set when a login succeeded only by bypassing hardware or with LoginDespiteFailures; a
		/// later logout is then treated as successful even if it reports an error.
		/// </summary>
		protected bool mLoggedInWithHardwareError;
		/// <summary>
		/// Employee of the login in progress or queued behind a logout; while non-null,
		/// OnLogInRequested ignores further LogInStart events.
		/// </summary>
		private WcfEmployee mPendingLoginEmployee;
		private bool mSupportsLogout;
		private GuiShared.Device.Login.AbstractLogInPermissionChecker mLoginChecker;
		private Action mInitCompleteCallback;
		/// <summary>
		/// Latched when a shutdown cannot happen at once; the next request for Idle then goes to
		/// ShuttingDown instead.
		/// </summary>
		private bool mShutdownRequested;
		protected Action<bool> mShutdownCallback;
		protected bool mRemovePowerAtShutdown;
		protected bool mImmediateLogoutForShutdown;
		protected bool mEmergencyShutdown;
		protected bool mDoNotWaitForLogoutDuringShutdown;
		protected string mSoftwareUpdatePending;
		protected bool mSoftwareUpdateDelayed;
		/// <summary>
		/// Callback from StartSpecialDiagnosticsMode; stays set while a delayed start waits for
		/// logout, and is invoked once with the outcome, then cleared.
		/// </summary>
		private Action<ConditionCodes> mStartDiagnosticsCallback;
		private bool mLoggedinAdminModeOnly;
		private bool mIsConnectedToService;

		#endregion StateVariables


		#region AbstractFunctions

		protected abstract void DeviceSpecificDispose();
		protected abstract void StartLogInProcess(WcfEmployee logInEmployee, Action<LogInCompleteData> callback);
		protected abstract void StartLogOutProcess(Action<ConditionCodes, StateManagerStates, DateTime> callback);
		protected abstract IMainHwInterface CreateHwInterface(IDeviceInfoBase deviceInfo, bool isTestMode);

		public abstract string LogOutMessage { get; }
		protected abstract void MenuCommandExecute(object callback);
		protected abstract SoundFiles DeviceOpenNagSound { get; }

		protected abstract void PlatformSpecificInitChecks();
		protected abstract StateManagerStates OnInitHardwareResultSpecific(ConditionInfo result);
		#endregion AbstractFunctions

		#region Properties
		protected readonly IDeviceInfoBase mDeviceInfoBase;
		protected bool mDbAvailable;
		/// <summary>
		/// Guards the transitions in RequestStateChange and CancelShutdown; Monitor locks are
		/// re-entrant, so nested RequestStateChange calls from the same thread (for example through
		/// LogOutCommandExecute) do not deadlock.
		/// </summary>
		private readonly object mStateChangeLock = new object();
		private readonly object mSoftwareUpdateLockObject = new object();

		public BatteryStatusMonitor BatteryMonitor { get; }

		public ICommand MenuCommand { get; }
		public ICommand LogOutCommand { get; }
		/// <summary>
		/// The setter logs and raises OnCurrentStateChanged but takes no lock itself; only
		/// RequestStateChange and Reinitialize assign it.
		/// </summary>
		protected StateManagerStates CurrentState
		{
			get { return mCurrentState; }
			private set
			{
				var oldState = mCurrentState;
				Log.Write($"Current State changed from {mCurrentState} to {value}");
				mCurrentState = value;
				OnCurrentStateChanged(mCurrentState, oldState);
			}
		}

		/// <summary>
		/// Called synchronously from the setter, so it runs inside mStateChangeLock when reached
		/// through RequestStateChange.
		/// </summary>
		protected virtual void OnCurrentStateChanged(StateManagerStates newState, StateManagerStates oldState)
		{
		}

		/// <summary>
		/// Returns true only when the requested state is entered directly; paths that start a
		/// logout, defer the request or are redirected (Idle turning into ShuttingDown or
		/// LoggingIn) return false. Once the state is ShuttingDown, every request here is dropped.
		/// </summary>
		protected bool RequestStateChange(StateManagerStates newState)
		{
			var result = false;
			lock (mStateChangeLock)
			{
				if (CurrentState != StateManagerStates.ShuttingDown)
				{
					switch (newState)
					{
						// Entering Idle drains deferred work in priority order: a latched
						// shutdown, then a waiting diagnostics callback, then a subclass idle
						// login, then a queued employee; only when none applies does the state
						// actually become Idle.
						case StateManagerStates.Idle:
						{
							// The queued employee is taken and cleared first so every branch
							// starts with no pending login.
							var pendingLoginEmployee = mPendingLoginEmployee;
							mPendingLoginEmployee = null;
							mLogInFailReturnState = StateManagerStates.Idle;
							if (mShutdownRequested)
							{
								CurrentState = StateManagerStates.ShuttingDown;
								InitiateShutdown();
							}
							else if (mStartDiagnosticsCallback != null)
							{
								CurrentState = StateManagerStates.Diagnostics;
								mStartDiagnosticsCallback?.Invoke(ConditionCodes.NoError);
								mStartDiagnosticsCallback = null;
							}
							else if (DeviceSpecificIdleLogin(OnLogInProcessComplete))
							{
								CurrentState = StateManagerStates.LoggingIn;
							}
							else if (SupportsLoggedInUserImmediateChange && pendingLoginEmployee != null)
							{
								// Reached after a logout that a new login forced while logged in:
								// the employee saved by OnLogInRequested is logged in now.
								CurrentState = StateManagerStates.LoggingIn;
								StartLogInProcess(pendingLoginEmployee, OnLogInProcessComplete);
							}
							else
							{
								CurrentState = StateManagerStates.Idle;
								result = true;
								if (SuppressLogInEventsWhileLoggedIn)
								{
									// False is published here and true on entering LoggingIn, so
									// subclasses that suppress login events switch the scan route
									// along with the login cycle.
									mDeviceInfoBase.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, "logged in", "AbstractDeviceStateManagerBase"));
								}

								// Retries a software update prompt that was skipped earlier
								// because the device was not idle.
								OnSoftwareUpdatePending(mSoftwareUpdatePending);
							}
							break;
						}
						// By default only Idle may start a login; a true result tells
						// OnLogInRequested to call StartLogInProcess.
						case StateManagerStates.LoggingIn:
						{
							if (AllowStateChangeToLoggingIn(CurrentState))
							{
								CurrentState = StateManagerStates.LoggingIn;
								if (SuppressLogInEventsWhileLoggedIn)
								{
									mDeviceInfoBase.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, "logged in", "AbstractDeviceStateManagerBase"));
								}
								result = true;
							}
							else if (CurrentState == StateManagerStates.LoggedIn && SupportsLoggedInUserImmediateChange)
							{
								// Switching users: logs the current user out and keeps
								// mPendingLoginEmployee, returning false so no login starts yet;
								// the Idle case starts it after logout.
								CurrentState = StateManagerStates.LoggingOut;
								StartLogOutProcess(OnLogOutProcessComplete);
							}
							else
							{
								// Rejected login: the queue is cleared so the next LogInStart
								// event is accepted.
								mPendingLoginEmployee = null;
							}

							break;
						}
						case StateManagerStates.LoggedIn:
							// LoggingOut is accepted as a source because a failed logout returns
							// to LoggedIn from OnLogOutProcessComplete.
							if (CurrentState == StateManagerStates.LoggingIn || CurrentState == StateManagerStates.LoggingOut)
							{
								CurrentState = StateManagerStates.LoggedIn;
								result = true;
							}
							break;
						case StateManagerStates.LoggingOut:
							if (CurrentState == StateManagerStates.LoggedIn)
							{
								CurrentState = StateManagerStates.LoggingOut;
								result = true;
								// The logout process starts while the lock is held; its completion
								// calls back into RequestStateChange.
								StartLogOutProcess(OnLogOutProcessComplete);
							}
							break;
						case StateManagerStates.Diagnostics:
							if (SupportsDiagnosticsImmediateStart(CurrentState))
							{
								CurrentState = StateManagerStates.Diagnostics;
								mStartDiagnosticsCallback?.Invoke(ConditionCodes.NoError);
								mStartDiagnosticsCallback = null;
								result = true;
							}
							else if (SupportsDiagnosticsDelayedStart(CurrentState, out var logOut))
							{
								mPendingLoginEmployee = null;    //can't be logging in now, we're logged in
								if (logOut)
								{
									CurrentState = StateManagerStates.LoggingOut;
									StartLogOutProcess(OnLogOutProcessComplete);
								}
							}
							else
							{
								// No route to diagnostics from here: the caller is told
								// ProgramLogic and the callback is dropped.
								Log.Write($"Current state of {CurrentState} does not support transition to diagnostics");
								result = false;
								mStartDiagnosticsCallback?.Invoke(ConditionCodes.ProgramLogic);
								mStartDiagnosticsCallback = null;
							}
							break;
						case StateManagerStates.ShuttingDown:
							if (CurrentState == StateManagerStates.Idle)
							{
								CurrentState = StateManagerStates.ShuttingDown;
								result = true;
								InitiateShutdown();
							}
							else
							{
								// Repeated requests while latched change nothing, but the flags
								// from the latest Shutdown call are still the ones
								// InitiateShutdown uses.
								if (!mShutdownRequested)
								{
									Log.Write($"Shutdown requested, current state {CurrentState} does not support immediate shutdown");
									mShutdownRequested = true;
									// Emergency shutdown skips waiting for logout and enters
									// ShuttingDown from any state.
									if (mEmergencyShutdown)
									{
										Log.Write(Log.Type.Warning, $"Emergency shutdown requested, going straight to shutdown");
										CurrentState = StateManagerStates.ShuttingDown;
										result = true;
										InitiateShutdown();
									}
									else if (mImmediateLogoutForShutdown && SupportsLogout)
									{
										// Immediate logout applies only to a logged-in user when
										// logout is supported; its return to Idle then runs the
										// latched shutdown. In every other case the request waits
										// for the next Idle.
										if (CurrentState == StateManagerStates.LoggedIn)
										{
											Log.Write(Log.Type.Warning, $"Immediately logging out current user to allow shutdown");
											LogOutCommandExecute();
										}
									}
								}
							}
							break;
						case StateManagerStates.DeviceUnsecured:
							// Subclasses decide whether these modes are reachable; the base
							// defaults refuse both.
							if (EnterDeviceUnsecuredMode(CurrentState))
							{
								result = true;
								CurrentState = StateManagerStates.DeviceUnsecured;
							}
							break;
						case StateManagerStates.DeviceReserved:
							if (EnterDeviceReservedMode(CurrentState))
							{
								result = true;
								CurrentState = StateManagerStates.DeviceReserved;
							}
							break;
						default:
							break;
					}
				}
				else
				{
					Log.Write($"Requested state change to {newState} ignored because current state is shutting down");
				}
			}

			return result;
		}

		protected WcfEmployee PendingLoginEmployee => mPendingLoginEmployee;

		/// <summary>
		/// Handles LogInStart events on a background thread. Example: from Idle, the return state
		/// is Idle, the transition succeeds and the login starts; from LoggedIn with immediate
		/// change supported, the transition starts a logout and returns false, so the employee
		/// stays queued.
		/// </summary>
		private void OnLogInRequested(WcfEmployee pendingEmployee)
		{
			if (mPendingLoginEmployee == null)
			{
				mPendingLoginEmployee = pendingEmployee;
				mLogInFailReturnState = CurrentState;
				if (RequestStateChange(StateManagerStates.LoggingIn))
				{
					StartLogInProcess(mPendingLoginEmployee, OnLogInProcessComplete);
				}
			}
		}

		protected virtual bool AllowStateChangeToLoggingIn(StateManagerStates currentState)
		{
			return currentState == StateManagerStates.Idle;
		}

		/// <summary>
		/// Completion callback for StartLogInProcess. Success moves to LoggedIn and starts the
		/// session; HardwareError requests a hard restart and leaves the state unchanged; any other
		/// result returns to the state saved when the login was requested.
		/// </summary>
		private void OnLogInProcessComplete(LogInCompleteData result)
		{
			mPendingLoginEmployee = null;
			Log.Write($"Log in process result: {result?.Result}");
			if (DeviceHandleLogInCompleteResult(result))
			{
				if (RequestStateChange(StateManagerStates.LoggedIn))
				{
					// Recorded so that a later failed logout still ends the session.
					mLoggedInWithHardwareError = result.HardwareBypassed || result.Result == ConditionCodes.LoginDespiteFailures;
					StartSession(result);
					OnDeviceLogInCompleted(result);
				}
				else
				{
					Log.Write(Common.Log.Type.Error, $"Requested state change to LoggedIn failed, current state is {CurrentState}");
				}
			}
			else if (result.Result == ConditionCodes.HardwareError)
			{
				RequestHardErrorRecovery(ConditionLocations.LogInProcessComplete, mDeviceInfoBase);
			}
			else
			{
				if (RequestStateChange(mLogInFailReturnState))
				{
					mLogInFailReturnState = StateManagerStates.Idle;
				}
				else
				{
					Log.Write(Common.Log.Type.Error, $"Requested state change to {mLogInFailReturnState} failed, current state is {CurrentState}");
				}
			}
		}

		/// <summary>
		/// The subclass chooses the state after logout. A clean logout, or any logout after a
		/// hardware-error login, ends the session, and the Locked parameter is set only for
		/// NoError. Otherwise HardwareError triggers recovery, and any other failure keeps the user
		/// logged in and fails a waiting diagnostics start with HardwareError.
		/// </summary>
		private void OnLogOutProcessComplete(ConditionCodes result, StateManagerStates requestedNewState, DateTime timeStamp)
		{
			Log.Write($"Log out process result: {result}, requested new state is {requestedNewState}");
			if (result == ConditionCodes.NoError || mLoggedInWithHardwareError)
			{
				mLoggedInWithHardwareError = false;
				CompleteSession(timeStamp, result == ConditionCodes.NoError);
				RequestStateChange(requestedNewState);
			}
			else if (result == ConditionCodes.HardwareError)
			{
				RequestHardErrorRecovery(ConditionLocations.LogOutProcessComplete, mDeviceInfoBase);
			}
			else
			{
				RequestStateChange(StateManagerStates.LoggedIn);
				if (mStartDiagnosticsCallback != null)
				{
					mStartDiagnosticsCallback?.Invoke(ConditionCodes.HardwareError);
					mStartDiagnosticsCallback = null;
				}
			}
		}

		protected virtual bool DeviceHandleLogInCompleteResult(LogInCompleteData result)
		{
			// Both a clean login and one the user accepted despite hardware failures count as
			// success.
			if (result.Result == ConditionCodes.NoError || result.Result == ConditionCodes.LoginDespiteFailures)
			{
				return true;
			}

			return false;
		}

		protected virtual void OnDeviceLogInCompleted(LogInCompleteData loginResult)
		{
		}

		/// <summary>
		/// Lets a subclass start a login on its own when the machine reaches Idle; returning true
		/// makes Idle become LoggingIn, with completion expected through the given callback.
		/// </summary>
		protected virtual bool DeviceSpecificIdleLogin(Action<LogInCompleteData> loginCompleteCallback)
		{
			return false;
		}

		/// <summary>
		/// When true, a login request while logged in logs the current user out and then logs the
		/// new one in.
		/// </summary>
		protected virtual bool SupportsLoggedInUserImmediateChange { get { return false; } }

		protected virtual bool SuppressLogInEventsWhileLoggedIn { get { return false; } }

		protected virtual bool EnterDeviceReservedMode(StateManagerStates currentState)
		{
			return false;
		}

		protected virtual bool EnterDeviceUnsecuredMode(StateManagerStates currentState)
		{
			return false;
		}

		#endregion

		public virtual string CurrentStatus => $"{nameof(CurrentState)}: {CurrentState}, {nameof(mShutdownRequested)}: {mShutdownRequested}, {nameof(SupportsLogout)}: {SupportsLogout}";

		/// <summary>
		/// Set from the hardware interface after initialization; LogOutMessage change is raised too
		/// so bindings re-read the text, and LogOutCommand's can-execute reads this value.
		/// </summary>
		public bool SupportsLogout
		{
			get => mSupportsLogout;
			protected set
			{
				mSupportsLogout = value;
				OnPropertyChanged(nameof(SupportsLogout));
				OnPropertyChanged(nameof(LogOutMessage));
			}
		}

		/// <summary>
		/// Takes effect only from LoggedIn; used by the logout command, the inactivity timeout and
		/// an immediate-logout shutdown.
		/// </summary>
		protected virtual void LogOutCommandExecute()
		{
			RequestStateChange(StateManagerStates.LoggingOut);
		}

		public virtual bool AreThereUnsavedChanges()
		{
			return false;
		}

		/// <summary>
		/// Order matters: the login checker and battery monitor exist only with DB access (the
		/// monitor also needs a serial number), the battery monitor gets the hardware interface
		/// only after it is created, and LogInStart is subscribed before InitHardware while state
		/// is still Initializing, where logins are refused by default. CreateHwInterface runs
		/// inside this constructor, so overrides execute before the subclass constructor body.
		/// </summary>
		protected AbstractDeviceStateManagerBase(IDeviceInfoBase deviceInfoBase, bool isTestMode = false, Action initCompleteCallback = null)
		{
			mDeviceInfoBase = deviceInfoBase;
			mDbAvailable = deviceInfoBase.SupportsDbAccess;
			mInitCompleteCallback = initCompleteCallback;
			if (mDbAvailable)
			{
				mLoginChecker = CreateLogInPermissionChecker(mDeviceInfoBase);
				if(mDeviceInfoBase.Device?.SerialNumber != null) 
				{
					BatteryMonitor = new BatteryStatusMonitor(mDeviceInfoBase);
				}
			}

			mAutoLogoutMonitor = new AutoLogoutMonitor(mDeviceInfoBase);
			mAutoLogoutMonitor.InactivityTimeoutEvent += OnInactivityTimeout;
			mAutoLogoutMonitor.DrawerOrDoorOpenTimeoutEvent += OnDeviceOpenTimeout;
			mAutoLogoutMonitor.TimeoutConditionClearedEvent += OnAutoLogoutTimeoutConditionCleared;

			mDeviceInfoBase.EventManager.GetEvent<Events.SoftwareUpdatePendingEvent>().Subscribe(OnSoftwareUpdatePending);

			mDeviceInfoBase.EventManager.GetEvent<Events.ToolUpdateEvent>().Subscribe(OnToolUpdated, ThreadOption.BackgroundThread, true);
			
			MenuCommand = mDeviceInfoBase.CommandFactory.Create(MenuCommandExecute, ConditionLocations.DeviceStateManagerBase_Menu, HandlerType.DisplayOverlay_Background, true, true);
			// The logout command can execute only while SupportsLogout is true.
			LogOutCommand = mDeviceInfoBase.CommandFactory.Create<AbstractDeviceStateManagerBase, bool>(x => { LogOutCommandExecute(); }, this, x => x.SupportsLogout, x => x, ConditionLocations.DeviceStateManagerBase_LogOut, HandlerType.DisplayOverlay_Background, true);

			// Computed from database status before any hardware exists.
			RefreshIsConnectedToService();

			HardwareInterface = CreateHwInterface(mDeviceInfoBase, isTestMode);
			mDeviceInfoBase.EventManager.GetEvent<Events.BatteryStatusUpdatedEvent>().Subscribe(OnBatteryStatusUpdated, ThreadOption.BackgroundThread, true);

			BatteryMonitor?.SetHardwareInterface(HardwareInterface);

			mDeviceInfoBase.EventManager.GetEvent<Events.LogInStartEvent>().Subscribe(OnLogInRequested, ThreadOption.BackgroundThread, true);

			InitHardware();
		}

		/// <summary>
		/// Unsubscribes the handlers registered in the constructor and disposes the owned helpers
		/// before the subclass cleanup runs.
		/// </summary>
		public virtual void Dispose()
		{
			mDeviceInfoBase.EventManager.GetEvent<Events.LogInStartEvent>().Unsubscribe(OnLogInRequested);
			mDeviceInfoBase.EventManager.GetEvent<Events.BatteryStatusUpdatedEvent>().Unsubscribe(OnBatteryStatusUpdated);
			mDeviceInfoBase.EventManager.GetEvent<Events.SoftwareUpdatePendingEvent>().Unsubscribe(OnSoftwareUpdatePending);
			mDeviceInfoBase.EventManager.GetEvent<Events.ToolUpdateEvent>().Unsubscribe(OnToolUpdated);
			if (mLoginChecker != null)
			{
				mLoginChecker.Dispose();
				mLoginChecker = null;
			}
			BatteryMonitor?.Dispose();
			if (mAutoLogoutMonitor != null)
			{
				mAutoLogoutMonitor.DrawerOrDoorOpenTimeoutEvent -= OnDeviceOpenTimeout;
				mAutoLogoutMonitor.InactivityTimeoutEvent -= OnInactivityTimeout;
				mAutoLogoutMonitor.TimeoutConditionClearedEvent -= OnAutoLogoutTimeoutConditionCleared;
				mAutoLogoutMonitor.Dispose();
			}
			DeviceSpecificDispose();
		}

		/// <summary>
		/// Only called when DB access is available.
		/// </summary>
		protected virtual GuiShared.Device.Login.AbstractLogInPermissionChecker CreateLogInPermissionChecker(IDeviceInfoBase info)
		{
			return new LogInPermissionCheckerDb(info, null, false);
		}

		public virtual bool SupportsInventory => false;
		public virtual bool SupportsAudit { get; } = false;

		public IMainHwInterface HardwareInterface { get; private set; }

		public bool IsSimulatedHardware
		{
			get { return HardwareInterface?.IsSimulator ?? false; }
		}

		/// <summary>
		/// The result arrives through OnInitHardwareResult; used both at construction and by
		/// Reinitialize.
		/// </summary>
		private void InitHardware()
		{
			HardwareInterface.Initialize(OnInitHardwareResult);
		}

		/// <summary>
		/// Runs when hardware initialization reports. The subclass picks the next state, and Idle
		/// is used if it throws. A failed init shows an error overlay, yet the state change still
		/// happens.
		/// </summary>
		private void OnInitHardwareResult(ConditionInfo result)
		{
			var newState = StateManagerStates.Idle;
			try
			{
				newState = OnInitHardwareResultSpecific(result);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}

			SupportsLogout = HardwareInterface.SupportsLogout;

			var supportsLogIn = result.Condition == ConditionCodes.NoError;
			if (!supportsLogIn)
			{
				Log.Write($"Initialize failure: {result.DevInfo()}");
				HandleInitializeError(result, HardwareInterface.AdditionalConditions, false, null);
			}

			if (mDbAvailable && mDeviceInfoBase.DeviceParameters.SerialNumber != null)
			{
				// Passes whether init failed as the flag for the InputDeviceError status; needs DB
				// access and a serial number.
				DeviceStatusHelper.UpdateDeviceStatusState(!supportsLogIn,
					ToolStatuses.InputDeviceError,
					mDeviceInfoBase,
					mDeviceInfoBase.Device.ToolId.Value);

				if (supportsLogIn)
				{
					// Equipment information is written only after a successful init.
					DeviceDb.UpdateEquipmentInformation(
						mDeviceInfoBase.DbConnectionString,
						mDeviceInfoBase.Device,
						null,
						null,
						() => HardwareInterface.HwInfo);
				}
			}

			PlatformSpecificInitChecks();

			// Clears anything queued during init so no stale login starts.
			mPendingLoginEmployee = null;

			RequestStateChange(newState);

			// Invoked after every init result, including those from Reinitialize.
			mInitCompleteCallback?.Invoke();
		}

		/// <summary>
		/// Sets Initializing directly, bypassing the lock and the ShuttingDown guard, tears down
		/// subclass resources and reruns hardware init; the result callback then requests the next
		/// state, and Idle accepts any current state.
		/// </summary>
		public void Reinitialize()
		{
			CurrentState = StateManagerStates.Initializing;
			DeviceSpecificDispose();
			InitHardware();
		}

		/// <summary>
		/// During a login attempt the user may continue despite the error: yes maps to
		/// LoginDespiteFailures, otherwise LoginAborted, both through resultCallback, which must
		/// then be non-null. Outside a login only an error overlay is shown and the callback is
		/// unused.
		/// </summary>
		public virtual void HandleInitializeError(ConditionInfo result, List<ConditionInfo> additionalConditions, bool isLogInAttempt, Action<ConditionCodes> resultCallback)
		{
			if (isLogInAttempt)
			{
				new DialogOverlayVM($"{GUIStrings.HardwareErrorAtLoginAttempt}\n{GUIStrings.LogInWithErrorPrompt}\n\n({result.DevInfo()})",
									mDeviceInfoBase,
									x => resultCallback(x ? ConditionCodes.LoginDespiteFailures : ConditionCodes.LoginAborted))
									.Launch();
			}
			else
			{
				new ErrorMessageOverlayVM(result, mDeviceInfoBase).Launch();
			}
		}

		#region Shutdown

		/// <summary>
		/// Stores the flags read by RequestStateChange and InitiateShutdown before making the
		/// request; the callback fires through infoShutdownComplete.
		/// </summary>
		public void Shutdown(bool removePower, bool immediateLogout, bool emergencyShutdown, bool doNotWaitForLogoutDuringShutdown, Action<bool> callback)
		{
			Log.Write($"Shutdown requested, removePower: {removePower} immediateLogout: {immediateLogout} emergencyShutdown: {emergencyShutdown}");
			mShutdownCallback = callback;
			mRemovePowerAtShutdown = removePower;
			mEmergencyShutdown = emergencyShutdown;
			mImmediateLogoutForShutdown = immediateLogout;
			mDoNotWaitForLogoutDuringShutdown = doNotWaitForLogoutDuringShutdown;
			RequestStateChange(StateManagerStates.ShuttingDown);
		}

		/// <summary>
		/// Possible only before ShuttingDown is entered and only if the subclass agrees; the
		/// default refuses. The latch, callback and power flag are cleared under the same lock as
		/// transitions.
		/// </summary>
		public bool CancelShutdown()
		{
			var result = false;
			lock (mStateChangeLock)
			{
				if (CurrentState != StateManagerStates.ShuttingDown)
				{
					result = CancelShutdownRequest(CurrentState);
					if (result)
					{
						mShutdownRequested = false;
						mShutdownCallback = null;
						mRemovePowerAtShutdown = false;
					}
				}
			}

			return result;
		}

		protected virtual bool CancelShutdownRequest(StateManagerStates currentState)
		{
			return false;
		}

		/// <summary>
		/// Called with the state already ShuttingDown. Subclass extras run before hardware
		/// shutdown, and the callback gets true only for NoError; without hardware it reports
		/// false.
		/// </summary>
		private void InitiateShutdown()
		{
			Log.Write("Ready for shutdown");
			if (HardwareInterface != null)
			{
				DeviceSpecificShutdownExtraFunctions();
				HardwareInterface.Shutdown(mRemovePowerAtShutdown, mEmergencyShutdown, cc => infoShutdownComplete(cc == ConditionCodes.NoError));
			}
			else
			{
				Log.Write(Log.Type.Warning, "No hardware interface available to shutdown, returning");
				infoShutdownComplete(false);
			}
		}

		protected virtual void DeviceSpecificShutdownExtraFunctions()
		{
		}

		#endregion Shutdown

		#region Handling Hardware Status Changes

		protected virtual void OnBatteryStatusUpdated(BatteryControlStatus newStatus)
		{
			// Exceptions from the monitor are logged and swallowed here.
			try
			{
				BatteryMonitor?.BatteryStatusUpdated(newStatus);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		#endregion

		#region SoftwareUpdateHandling

		/// <summary>
		/// Stores the latest version outside the lock so a later Idle transition can retry it. A
		/// prompt appears only when no prompt or delay is active, the version is non-empty and
		/// SafeToStartUpdateRestart agrees. Setting mSoftwareUpdateDelayed on prompting stops
		/// repeated events from stacking dialogs.
		/// </summary>
		protected void OnSoftwareUpdatePending(string newSoftwareVersion)
		{
			mSoftwareUpdatePending = newSoftwareVersion;
			lock (mSoftwareUpdateLockObject)
			{
				if (!mSoftwareUpdateDelayed && !string.IsNullOrEmpty(mSoftwareUpdatePending))
				{
					Log.Write($"Software update pending to version {newSoftwareVersion}");
					if (SafeToStartUpdateRestart())
					{
						mSoftwareUpdateDelayed = true;
						mDeviceInfoBase.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, "software update prompt", "AbstractDeviceStateManagerBase"));
						mDeviceInfoBase.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Toast));
						var message = $"{GUIStrings.SoftwareUpdatePending}\n({GuiShared.ServiceInterface.DeviceServiceConnectionManager.CURRENT_SOFTWARE_VERSION} 🡆 {newSoftwareVersion})";
						new DialogOverlayVM(message, mDeviceInfoBase, OnSoftwareUpdateResponse, GUIStrings.DelayRestart, GUIStrings.Update, 10).Launch();
					}
				}
			}
		}

		/// <summary>
		/// This function allowed an device to override the function and address current state, i.e. default to either safe to start or always start
		/// </summary>
		/// <returns></returns>
		protected virtual bool SafeToStartUpdateRestart()
		{
			// Default: only when the session employee is the locked placeholder and the state is
			// Idle.
			return mDeviceInfoBase.SessionEmployee.Id == EmployeeDefaults.EmployeeLocked.Id && CurrentState == StateManagerStates.Idle;
		}

		/// <summary>
		/// Delay reopens the login scan route and starts a one-shot timer; update publishes a
		/// shutdown request carrying the pending version and this application's update file type.
		/// </summary>
		protected virtual void OnSoftwareUpdateResponse(bool delayRestart)
		{
			Log.Write($"User response for delay restart: {delayRestart}");
			if (delayRestart)
			{
				mDeviceInfoBase.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, "software update prompt", "AbstractDeviceStateManagerBase"));
				new OneShotTimer(OnSoftwareUpdateDelayTimerElapsed, 300 * 1000).Start();
			}
			else
			{
				mDeviceInfoBase.EventManager.GetEvent<Events.ShutdownRequestEvent>().Publish(new ShutdownRequestInfo("Device software update", mSoftwareUpdatePending, mDeviceInfoBase.ApplicationType.GetUpdateFileType()));
			}
		}

		/// <summary>
		/// Disposes the timer and clears the delay flag before re-running the check; if the device
		/// is busy then, the prompt waits for the next Idle.
		/// </summary>
		private void OnSoftwareUpdateDelayTimerElapsed(AbstractTimer timer)
		{
			Log.Write("Software update delay timer elapsed");
			timer.Dispose();
			mSoftwareUpdateDelayed = false;
			OnSoftwareUpdatePending(mSoftwareUpdatePending);
		}

		#endregion SoftwareUpdateHandling

		#region SessionHandling

		/// <summary>
		/// Created in the constructor with its three events wired; admin mode adjusts its enforced
		/// minimum timeout.
		/// </summary>
		protected AutoLogoutMonitor mAutoLogoutMonitor { get; private set; }

		/// <summary>
		/// Plays the logout sound, then ends an admin-only login if active; otherwise runs the
		/// logout command only when it can execute, which follows SupportsLogout.
		/// </summary>
		private void OnInactivityTimeout()
		{
			mDeviceInfoBase.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Logout));
			if (mLoggedinAdminModeOnly)
			{
				SetSpecialAdminMode(null, false);
			}
			else if (LogOutCommand.CanExecute(null))
			{
				LogOutCommand.Execute(null);
			}
		}

		private void OnDeviceOpenTimeout()
		{
			// Starts a forced nag sound; OnAutoLogoutTimeoutConditionCleared stops the same sound.
			mDeviceInfoBase.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(DeviceOpenNagSound, null, SoundInfo.PlayOptions.ForceNag));
		}

		private void OnAutoLogoutTimeoutConditionCleared()
		{
			mDeviceInfoBase.EventManager.GetEvent<Events.SoundStopNagRequestEvent>().Publish(DeviceOpenNagSound);
		}

		/// <summary>
		/// Loads combined permissions for the employee at this location (id -1 when there is no
		/// employee) and clears Locked unless hardware was bypassed, then sets the employee and
		/// starts the session. Without DB access it throws NotSupportedException; it is called
		/// after the state is already LoggedIn.
		/// </summary>
		private void StartSession(Login.LogInCompleteData logInData)
		{
			bool[] combinedPermissions;
			if (mDbAvailable)
			{
				using (DbConnection conn = DalFactory.GetDbConnection(mDeviceInfoBase.DbConnectionString))
				{
					conn.Open();
					combinedPermissions = new ProfileDb(conn).GetEmployeeCombinedPermissions(logInData.Employee?.Id ?? -1, mDeviceInfoBase.DeviceLocation.Id);
					if (!logInData.HardwareBypassed)   //no started session, don't start unlocked device timer
					{
						mDeviceInfoBase.DeviceParameters.Locked = false;
						new DeviceParametersDb(conn).UpdateSingleParameter(ParameterNamesDevice.Locked, null, null, null, null, false);
					}
				}
			}
			else
			{
				throw new NotSupportedException("db not available for session start");
			}

			mDeviceInfoBase.SetLoggedInEmployee(logInData.Employee, combinedPermissions);
			mDeviceInfoBase.StartSession(logInData);
		}

		/// <summary>
		/// Locked is written back only for a clean logout and with DB access, and only that single
		/// parameter is updated; the session end and employee logout happen in every case.
		/// </summary>
		private void CompleteSession(DateTime timeStamp, bool deviceWasLocked)
		{
			mDeviceInfoBase.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Logoff));
			if (mDbAvailable & deviceWasLocked) //if this gets modified, make sure mDeviceParameters 'save' DB function is split up! you risk wiping out unlocker device parameters!!
			{
				using (DbConnection conn = DalFactory.GetDbConnection(mDeviceInfoBase.DbConnectionString))
				{
					conn.Open();
					mDeviceInfoBase.DeviceParameters.Locked = true;
					new DeviceParametersDb(conn).UpdateSingleParameter(ParameterNamesDevice.Locked, null, null, null, null, true);
				}
			}

			mDeviceInfoBase.EndSession(timeStamp, false);
			mDeviceInfoBase.SetLoggedOutEmployee();
		}

		#endregion

		#region CustomModes

		/// <summary>
		/// The callback is stored before the request because every diagnostics branch reports
		/// through it.
		/// </summary>
		public void StartSpecialDiagnosticsMode(Action<ConditionCodes> callback)
		{
			mStartDiagnosticsCallback = callback;
			RequestStateChange(StateManagerStates.Diagnostics);
		}

		/// <summary>
		/// Clearing the callback under the lock stops a delayed start that is still waiting for
		/// logout from entering diagnostics.
		/// </summary>
		public void EndSpecialDiagnosticsMode()
		{
			lock (mStateChangeLock)
			{
				mStartDiagnosticsCallback = null;
			}

			if (CurrentState == StateManagerStates.Diagnostics)
			{
				RequestStateChange(StateManagerStates.Idle);    //state has already been set in lock, this won't create another loop
			}
		}

		/// <summary>
		/// Starts a session for the current employee, tagged with the log message; outside
		/// Diagnostics it throws a ReturnData ToolControlException.
		/// </summary>
		public void StartSessionDuringDiagnostics(string logMessage)
		{
			if (CurrentState == StateManagerStates.Diagnostics)
			{
				mDeviceInfoBase.StartSession(new Login.LogInCompleteData()
				{
					Employee = mDeviceInfoBase.CurrentEmployee,
					Result = ConditionCodes.NoError,
					SpecialLogData = logMessage
				});
			}
			else
			{
				throw new ToolControlException(new ConditionInfo(ConditionCodes.ReturnData, ConditionLocations.StartSessionDuringDiagnostics1, "not in diagnostics mode"));
			}
		}

		public virtual void EndSessionDuringDiagnostics(DateTime timeStamp)
		{
			if (CurrentState == StateManagerStates.Diagnostics)
			{
				mDeviceInfoBase.EndSession(timeStamp, true);
			}
			else
			{
				throw new ToolControlException(new ConditionInfo(ConditionCodes.ReturnData, ConditionLocations.EndSessionDuringDiagnostics1, "not in diagnostics mode"));
			}
		}

		protected virtual bool SupportsDiagnosticsImmediateStart(StateManagerStates currentState)
		{
			// Default: immediate start from Idle or DeviceUnsecured.
			return CurrentState == StateManagerStates.Idle || CurrentState == StateManagerStates.DeviceUnsecured;
		}

		/// <summary>
		/// This function doesn't technically change the state without first calling SupportsDiagnosticsImmediateStart
		/// </summary>
		protected virtual bool SupportsDiagnosticsDelayedStart(StateManagerStates currentState, out bool triggerLogout)
		{
			// Default: delayed start only from LoggedIn, always through a logout; triggerLogout is
			// set even when false is returned.
			triggerLogout = true;
			return currentState == StateManagerStates.LoggedIn;
		}

		public bool IsNonStandardLogIn
		{
			get { return mLoggedinAdminModeOnly; }
		}

		/// <summary>
		/// Enabling logs an employee in for the device menu only, with no session or state change,
		/// and only when nobody is logged in; employee must then be non-null. The auto-logout
		/// minimum is set on every enable (-1 with override, else 30) and reset to 0 on disable.
		/// Disabling logs out only a login made here.
		/// </summary>
		public void SetSpecialAdminMode(WcfEmployee employee, bool isEnabled, bool keepOverlaysOpen = false, bool autoLogoutOverride = false)
		{
			if (isEnabled)
			{
				if (autoLogoutOverride)
				{
					mAutoLogoutMonitor.EnforcedMinimumTimeoutSeconds = -1;
				}
				else
				{
					mAutoLogoutMonitor.EnforcedMinimumTimeoutSeconds = 30;
				}

				if (!mDeviceInfoBase.IsEmployeeLoggedIn)
				{
					bool[] combinedPermissions;
					using (DbConnection conn = DalFactory.GetDbConnection(mDeviceInfoBase.DbConnectionString))
					{
						conn.Open();
						combinedPermissions = new ProfileDb(conn).GetEmployeeCombinedPermissions(employee.Id, mDeviceInfoBase.DeviceLocation.Id);
					}

					mLoggedinAdminModeOnly = true;
					mDeviceInfoBase.SetLoggedInEmployee(employee, combinedPermissions);
					mDeviceInfoBase.SaveEventLogToDatabase(AccessLogBuilder.DeviceMenuOnlyAccessStarted(mDeviceInfoBase.EventInfo));
				}
			}
			else
			{
				mAutoLogoutMonitor.EnforcedMinimumTimeoutSeconds = 0;

				if (mLoggedinAdminModeOnly)
				{
					mDeviceInfoBase.SaveEventLogToDatabase(AccessLogBuilder.DeviceMenuOnlyAccessEnded(mDeviceInfoBase.EventInfo));
					mLoggedinAdminModeOnly = false;
					mDeviceInfoBase.SetLoggedOutEmployee();
					if (!keepOverlaysOpen)
					{
						// Overlays are closed unless the caller asked to keep them.
						mDeviceInfoBase.CloseAllOverlays(OverlayFinishTypes.Submitted);
					}
				}
			}
		}

		#endregion CustomModes

		#region IsConnectedToService

		/// <summary>
		/// Change notification is raised only when the value actually changes.
		/// </summary>
		public bool IsConnectedToService
		{
			get => mIsConnectedToService;
			set
			{
				if (value != mIsConnectedToService)
				{
					mIsConnectedToService = value;
					OnPropertyChanged(nameof(IsConnectedToService));
				}
			}
		}

		/// <summary>
		/// Runs on a background thread; refreshes only when this device's tool id is among the
		/// updated ids.
		/// </summary>
		private void OnToolUpdated(List<int> updatedToolIds)
		{
			if (mDeviceInfoBase.Device?.ToolId != null)
			{
				if (updatedToolIds.Contains(mDeviceInfoBase.Device.ToolId.Value))
				{
					RefreshIsConnectedToService();
				}
			}
		}

		/// <summary>
		/// False without DB access or a serial number; otherwise true unless the device's tool has
		/// the DeviceNotInService status.
		/// </summary>
		private void RefreshIsConnectedToService()
		{
			if (mDbAvailable && mDeviceInfoBase.DeviceParameters.SerialNumber != null)
			{
				IsConnectedToService = !DeviceStatusHelper.HasStatus(mDeviceInfoBase, mDeviceInfoBase.Device.ToolId.Value, ToolStatuses.DeviceNotInService);
			}
			else
			{
				IsConnectedToService = false;
			}
		}

		#endregion IsConnectedToService

		#region Utility

		/// <summary>
		/// Static, so it works with any display manager. Shows a restart-required error whose
		/// action launches a please-wait overlay that publishes a hard WindowReinitializeRequest;
		/// the caller's state is not changed.
		/// </summary>
		public static void RequestHardErrorRecovery(ConditionLocations location, IDisplayManagerBase info)
		{
			Log.Write(Log.Type.Error, $"Hard error recovery requested for {location}");
			new ErrorMessageOverlayVM(GUIStrings.HardwareErrorRequiresRestart,
									info,
									() => { new PleaseWaitVM(()=> { info.EventManager.GetEvent<Events.WindowReinitializeRequestEvent>().Publish(new Events.ReinitCustomInfo() { IsHardReinit = true }); }, GUIStrings.PleaseWait, info).Launch(); },
									new ConditionInfo(ConditionCodes.HardwareError, location).DevInfo()).Launch();
		}

		/// <summary>
		/// Invokes the shutdown callback at most once per Shutdown call, then clears it.
		/// </summary>
		private void infoShutdownComplete(bool success)
		{
			mShutdownCallback?.Invoke(success);
			mShutdownCallback = null;
		}

		#endregion
	}
}
