/*
 * Simulates the rotary tambour controller for the emulator. Commands passed to SendCommandToDevice
 * are not sent to a device; the code answers them with ASCII reply strings, fed back into the
 * command provider after short delays on background tasks. Only one command runs at a time, later
 * ones wait in a queue, and each completion starts the next. The replies depend on simulated state
 * that a simulator window can bind to and change: door, latch, calibration flags, carousel
 * position, tambour heights and LED pattern. Switches can force timeouts, error replies or motor
 * stalls, and locker-hub members are forwarded to an optional locker hub mock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CommandsAutoCrib;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.Hardware.LockerHub.DropChute;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlDevice.Hardware.WebCam;
using ToolControlGUI;
using ToolControlHardware.Communication.Commands;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Compartments;
using ToolControlSystem.Enums;
using static ToolControlDevice.Hardware.RotaryTambour.Operations.BinFetcher;

namespace ToolControlDevice.Hardware.RotaryTambour
{
	public class RotaryTambourHALMock : AbstractHALMockWithWebCam, IRotaryTambourHAL, IRotaryTambourHalInitializer, IWebCamParent, ILockerHubHAL, IRotaryTambourController, IHardwareCommandExecuter, IDisposable, IColumnDisplayIndicatorBinding
	{
		public List<LegendItem> Legend { get; } = new List<LegendItem>();
		public string BoardVersion { get; set; } = "Emulator";

		public string CbiVersion { get; set; } = "Cbi Emulator";

		/// <summary>
		/// lockerHubMock may be null, which leaves the mock without a locker hub: LockerHubAttached
		/// is false and the forwarding members return null. startWithCalNeeded sets all four
		/// calibration flags at once, so fetches are answered with the calibration-needed reply
		/// until each mode has been calibrated.
		/// </summary>
		public RotaryTambourHALMock(IDeviceInfoBase deviceInfo, LockerHubHALMock lockerHubMock, bool simulateInitWithWait = true, bool startWithCalNeeded = false)
			: base(deviceInfo, simulateInitWithWait)
		{
			this.LockerHubHardwareMock = lockerHubMock;
			this.LockerHubAttached = LockerHubHardwareMock != null;
			StacksNeedCal = startWithCalNeeded;
			ColumnsNeedCal = startWithCalNeeded;
			UpperTambourNeedsCal = startWithCalNeeded;
			LowerTambourNeedsCal = startWithCalNeeded;

			CloseAccessDoorCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourHaActionsCloseTambourAccessDoorSimulatorButton, HandlerType.HardwareHandler)
			{
				CanExecuteDelegate = x => AccessDoorIsOpen,
				ExecuteDelegate = o => CloseAccessDoorCommandExecute()
			};

			// 30 hex digits of LED state at 4 bits each give 120 LED slots; UpdateLedStates
			// depends on this length matching LEDS_ALL_OFF_STRING.
			LedStates = new TambourLedMock[4 * 30];
			for (int i = 0; i < LedStates.Length; i++)
			{
				LedStates[i] = new TambourLedMock();
			}

			// Must run before the next line, which indexes the first entry of the list this
			// builds; an empty list would throw there.
			LoadTambourBins();

			SelectedColumnDisplay = ColumnDisplays[0];

			// The subscription is removed in Dispose; without that the event manager would keep
			// calling back into a disposed mock.
			mDeviceInfo.EventManager.GetEvent<GuiShared.Events.SimulatorDrawerTrainingInfoEvent>().Subscribe(OnSimulatorTriggerEvent);

		}

		public override void Dispose()
		{
			Log.Write("Mock Dispose");
			mDeviceInfo.EventManager.GetEvent<GuiShared.Events.SimulatorDrawerTrainingInfoEvent>().Unsubscribe(OnSimulatorTriggerEvent);
			base.Dispose();

		}

		/// <summary>
		/// Rebuilds the column displays whenever the simulator training event fires.
		/// SelectedColumnDisplay is left pointing at its existing object, not at an entry of the
		/// new list.
		/// </summary>
		private void OnSimulatorTriggerEvent(DrawerSignatureCollectionModes modes)
		{
			LoadTambourBins();
			OnPropertyChanged("ColumnDisplays");
		}

		private void LoadTambourBins()
		{
			ColumnDisplays = ColumnDisplay.RotaryTambourDisplayBuilder(mDeviceInfo);
		}

		#region UI Window Event Handlers

		public event Action DoorCloseDetected;
		public event Action<bool> OverrideButtonStateChanged;


		public bool LockerHubAttached { get; }

		public List<ColumnDisplay> ColumnDisplays { get; private set; }
		private ColumnDisplay mSelectedColumnDisplay;
		public ColumnDisplay SelectedColumnDisplay
		{
			get { return mSelectedColumnDisplay; }
			set
			{
				mSelectedColumnDisplay = value;
				OnPropertyChanged("SelectedColumnDisplay");
			}
		}

		/// <summary>
		/// Hands out this object as the controller only after initialization has succeeded, so
		/// callers get null until then; assigning is not allowed.
		/// </summary>
		public IRotaryTambourController RotaryControlInterface
		{
			get { return SuccessfulInit ? this : null; }
			set { throw new NotSupportedException(); }
		}

		public event Action ConnectionLostEvent;

		/// <summary>
		/// With a locker hub mock present, its initializer is listed before this mock's own, so the
		/// locker hub is set up first and a failure is reported under the AutoCrib init-failed
		/// location. Without one, only the base initializer runs.
		/// </summary>
		public IHardwareInitializer GetInitializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw)
		{
			if (LockerHubHardwareMock != null)
			{
				return new HardwareInitializerCombined(
					new List<Func<IHardwareInitializer>>()
					{
						() => LockerHubHardwareMock.GetInitializer(deviceInfo, hw),
						() => base.GetInitializer(deviceInfo.DeviceParameters)
					}, ConditionLocations.AutoCribInitFailed);
			}
			else
			{
				return base.GetInitializer(deviceInfo.DeviceParameters);
			}
		}

		public LockerHubHALMock LockerHubHardwareMock { get; }

		/// <summary>
		/// This property and the next three forward to the locker hub mock and return null when
		/// none is attached.
		/// </summary>
		public IHardwareCommandExecuter DoorControlInterface
		{
			get { return LockerHubHardwareMock?.DoorControlInterface; }
			set { throw new NotSupportedException(); }
		}

		public IDropChuteDoors DropChuteDoorInterface
		{
			get { return LockerHubHardwareMock?.DropChuteDoorInterface; }
			set { throw new NotSupportedException(); }
		}

		public IDropChuteScanner DropChuteScannerInterface
		{
			get { return LockerHubHardwareMock?.DropChuteScannerInterface; }
			set { throw new NotSupportedException(); }
		}

		public IFxDoorStateChangeProvider DoorStateChangeInterface
		{
			get { return LockerHubHardwareMock?.DoorStateChangeInterface; }
			set { throw new NotSupportedException(); }
		}

		public event Action<int,bool> DoorStateChangedEvent;

		public IHardwareInitializer GetDoorControlRecoveryInitializer(FxSetupDisplay setupInfo, bool bypassOpenDoorCheck)
		{
			return LockerHubHardwareMock?.GetDoorControlRecoveryInitializer(setupInfo, bypassOpenDoorCheck);
		}

        #endregion

        #region Simulation

        /// <summary>
        /// Serializes commands: if one is active the provider is queued and the method returns at
        /// once. Otherwise the flag is claimed under the lock and the provider is answered
        /// according to the failure switches and its type. Every branch must end in CommandDone,
        /// either directly or from a background task, because that is the only place the flag is
        /// cleared and the queue drained; a branch that never reaches it would leave every later
        /// command queued.
        /// </summary>
        public void SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider)
		{
			lock (mCommandActiveLock)
			{
				if (mCommandIsActive)
				{
					mCommandQueue.Enqueue(provider);
					return;
				}

				mCommandIsActive = true;
			}

			// Only AutoCrib-style providers are logged, since only they expose a Payload.
			if (!SuppressHwSendLogging)
			{
				AbstractAutoCribCommandProvider autoCribProvider = provider as AbstractAutoCribCommandProvider;
				if (autoCribProvider != null)
				{
					Log.Write("Sending " + autoCribProvider.Payload);
				}
			}

			// The switches are checked in this order, so a timeout overrides an error reply, and
			// both override every per-type reply below. A timeout sends no reply at all; the
			// command is completed only after its own TimeoutMillisecs has passed.
			if (SimulateCommandTimeout)
			{
				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				{
					System.Threading.Thread.Sleep(provider.TimeoutMillisecs);
					Log.Write(Log.Type.Error, "Simulating command timeout");
					CommandDone();
				});
				return;
			}

			if (SimulateCommandErrorResponse)
			{
				Log.Write(Log.Type.Error, "Simulating command error response");
				SimulateDelayedResponseAndCmdCompleteAsync(provider, $"{(provider as AbstractAutoCribCommandProvider).Payload}-E1");
				return;
			}

			// The door status reply reflects the combined sensor, so an open service door also
			// reports the door as open.
			if (provider is GetDoorStatusCommand)
			{
				if (DoorOpenSensorState)
					SimulateDelayedResponseAndCmdCompleteAsync(provider, "RDS-DO-P1234-OK");
				else
					SimulateDelayedResponseAndCmdCompleteAsync(provider, "RDS-DC-OK");
			}
			else if (provider is MoveDoorLatchCommand moveTambourDoorLatchCommand)
			{
				// Releasing a latch that is latched and jammed closed fails with an error reply,
				// and the latch state stays unchanged.
				if (!moveTambourDoorLatchCommand.IsLocking && AccessDoorIsLatched && AccessDoorIsJammedClose)
				{
					SimulateDelayedResponseAndCmdCompleteAsync(provider, $"{moveTambourDoorLatchCommand.Payload}-E1");
					return;
				}

				// The latch state changes on its own background task, 50 ms after a lock or 750 ms
				// after a release, separately from the reply sent about 10 ms in. A caller that
				// reads AccessDoorIsLatched right after the reply can therefore still see the old
				// state.
				int reportWaitMilliSec = moveTambourDoorLatchCommand.IsLocking ? 50 : 750;
				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				{
					System.Threading.Thread.Sleep(reportWaitMilliSec);
					AccessDoorIsLatched = moveTambourDoorLatchCommand.IsLocking;
				});
				SimulateDelayedResponseAndCmdCompleteAsync(provider, $"{moveTambourDoorLatchCommand.Payload}-OK");
			}
			else if (provider is GetVersionCommand)
			{
				SimulateDelayedResponseAndCmdCompleteAsync(provider, "RVNVer R1000T-3.0P 28-Jul-2022-OK");
			}
			else if (provider is CalibrateCommand calibrateCommand)
			{
				// With the door sensor open, calibration is answered as blocked and no calibration
				// flag changes.
				if (DoorOpenSensorState)
				{
					BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
					{
						System.Threading.Thread.Sleep(10);
						SimulateDirectResponse(provider, $"{calibrateCommand.Payload}-DO-OK");
						SimulateDirectResponse(provider, "-MC");
						CommandDone();
					});
					return;
				}

				// With a stall simulated, the reply ends in a fixed line in place of the normal
				// completion line, and the calibration flags are left set.
				if (SimulateMotorStall)
				{
					BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
					{
						System.Threading.Thread.Sleep(10);
						SimulateDirectResponse(provider, $"{calibrateCommand.Payload}-OK");
						System.Threading.Thread.Sleep(SimulateMoveCommandsDelaySeconds * 1000);
						SimulateDirectResponse(provider, "L s2-0000c-2e-:0d1");
						SimulateDirectResponse(provider, "MC");
						CommandDone();
					});
					return;
				}

				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				{
					System.Threading.Thread.Sleep(10);
					SimulateDirectResponse(provider, $"{calibrateCommand.Payload}-OK");
					System.Threading.Thread.Sleep(SimulateMoveCommandsDelaySeconds * 1000);
					SimulateDirectResponse(provider, $"{CalibrateCommand.GetCommandCode(calibrateCommand.Mode)} c1d1");
					SimulateDirectResponse(provider, "MC");
					// Only this successful path clears a flag, and only the one for the requested
					// mode; any other mode throws inside the background task.
					switch (calibrateCommand.Mode)
					{
						case CalibrateCommand.CalibrateModes.Stacks:
							StacksNeedCal = false;
							break;
						case CalibrateCommand.CalibrateModes.Columns:
							ColumnsNeedCal = false;
							break;
						case CalibrateCommand.CalibrateModes.UpperTambour:
							UpperTambourNeedsCal = false;
							break;
						case CalibrateCommand.CalibrateModes.LowerTambour:
							LowerTambourNeedsCal = false;
							break;
						default:
							throw new NotImplementedException(calibrateCommand.Mode.ToString());
					}

					CommandDone();
				});
			}
			else if (provider is FetchBinCommand fetchCommand)
			{
				// Fetch checks go in this order: door sensor open, then calibration still needed
				// (answered with the -CI reply), then motor stall, then a normal move.
				if (DoorOpenSensorState)
				{
					BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
					{
						System.Threading.Thread.Sleep(10);
						SimulateDirectResponse(provider, $"{fetchCommand.Payload}-CC");
						SimulateDirectResponse(provider, $"-DO-OK");
						SimulateDirectResponse(provider, "MC");
						CommandDone();
					});
					return;
				}

				if (IsAnyCalibrationNeeded())
				{
					SimulateDelayedResponseAndCmdCompleteAsync(provider, $"{fetchCommand.Payload}-CI");
					return;
				}

				if (SimulateMotorStall)
				{
					BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
					{
						System.Threading.Thread.Sleep(10);
						SimulateDirectResponse(provider, $"{fetchCommand.Payload}-CC");
						SimulateDirectResponse(provider, "-OK");
						System.Threading.Thread.Sleep(SimulateMoveCommandsDelaySeconds * 1000);
						SimulateDirectResponse(provider, "L s2-0000c-2e-:0d1");
						SimulateDirectResponse(provider, "MC");
						CommandDone();
					});
					return;
				}

				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				{
					System.Threading.Thread.Sleep(10);
					SimulateDirectResponse(provider, $"{fetchCommand.Payload}-CC");
					SimulateDirectResponse(provider, "-OK");
					// The move-delay sleep and the four position lines are produced only if the
					// payload changes some position. Fetching the bin that is already in place
					// returns after a 15 ms pause.
					if (MoveToFetchPayloadPosition(fetchCommand.Payload))
					{
						System.Threading.Thread.Sleep(SimulateMoveCommandsDelaySeconds * 1000);
						SimulateDirectResponse(provider, "T c1e1d1");
						SimulateDirectResponse(provider, "TU c1e1d-1");
						SimulateDirectResponse(provider, "S1 c1e0d1");
						SimulateDirectResponse(provider, "L c1e1d1");
					}
					else
					{
						System.Threading.Thread.Sleep(15);
					}
					SimulateDirectResponse(provider, "MC");
					CommandDone();
				});
			}
			else if (provider is GetTambourPositionsCommand)
			{
				// Positions go out as 4-digit uppercase hex counts, upper tambour first, then
				// lower. For example, a count of 300 is sent as 012C.
				var lowerCount = TambourInchesToCount(LowerTambourPositionInches);
				var upperCount = TambourInchesToCount(UpperTambourPositionInches);
				SimulateDelayedResponseAndCmdCompleteAsync(provider, string.Format("RTP-TU{0:X4}-TL{1:X4}-OK", upperCount, lowerCount));
			}
			else if (provider is GetStatusAllCommand cmd)
			{
				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				{
					System.Threading.Thread.Sleep(10);
					SimulateDirectResponse(provider, cmd.Payload);
					// In each status line, c0 marks a mechanism that still needs calibration and
					// c1 one that is calibrated; the order is stacks, columns, lower tambour,
					// upper tambour.
					SimulateDirectResponse(provider, $"L c{(StacksNeedCal ? 0 : 1)}e0d1");
					SimulateDirectResponse(provider, $"S1 c{(ColumnsNeedCal ? 0 : 1)}e0d1");
					SimulateDirectResponse(provider, $"T c{(LowerTambourNeedsCal ? 0 : 1)}e0d1");
					SimulateDirectResponse(provider, $"TU c{(UpperTambourNeedsCal ? 0 : 1)}e-:9d1");
					CommandDone();
				});
			}
			else if (provider is LedsOffCommand ledsOffCommand)
			{
				CurrentLedState = LEDS_ALL_OFF_STRING;
				SimulateDelayedResponseAndCmdCompleteAsync(provider, $"{ledsOffCommand.Payload}-OK");
			}
			else if (provider is LedsOnCommand ledsOnCommand)
			{
				// Keeps only the last 30 characters of the payload as the LED pattern. A payload
				// shorter than that makes Substring throw.
				CurrentLedState = ledsOnCommand.Payload.Substring(ledsOnCommand.Payload.Length - LEDS_ALL_OFF_STRING.Length, LEDS_ALL_OFF_STRING.Length);
				SimulateDelayedResponseAndCmdCompleteAsync(provider, $"{ledsOnCommand.Payload}-OK");
			}
			else if (provider is GetStatusCalCommand)
			{
				// Reports -CI if any of the four modes still needs calibration, otherwise -CC.
				string answer = IsAnyCalibrationNeeded() ? "-CI" : "-CC";
				SimulateDelayedResponseAndCmdCompleteAsync(provider, $"{"RCS"}{answer}");
			}
			else if (provider is LedFlashRateCommand flashCommand)
			{
				LedFlashRate = flashCommand.FlashRate;
				SimulateDelayedResponseAndCmdCompleteAsync(provider, $"{flashCommand.Payload}-OK");
			}
			else if (provider is TestCommand testCmd)
			{
				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				{
					bool needsCal;
					string carousel;

					// Only the stack and column modes are simulated; any other mode throws inside
					// the background task.
					switch (testCmd.Mode)
					{
						case TestCommand.TestModes.Stacks:
							carousel = "L";
							needsCal = StacksNeedCal;
							break;
						case TestCommand.TestModes.Columns:
							carousel = "S1";
							needsCal = ColumnsNeedCal;
							break;
						default:
							throw new NotImplementedException(testCmd.Mode.ToString());
					}
					System.Threading.Thread.Sleep(10);
					SimulateDirectResponse(provider, $"{testCmd.Payload}-OK");
					SimulateDirectResponse(provider, $"{carousel} c{(needsCal ? 0 : 1)}d-1");
					// The extra line is added only when a stall is simulated; the test still
					// completes normally afterwards.
					if (SimulateMotorStall)
						SimulateDirectResponse(provider, $"{testCmd.Payload}TU s8-0254c0e-<5d1");
					System.Threading.Thread.Sleep(SimulateMoveCommandsDelaySeconds * 1000);
					SimulateDirectResponse(provider, "-MC");
					CommandDone();
				});

			}
			else if (provider is SetPlatterLockCommand setPlatterLockCommand)
			{
				PlatterIsLocked = setPlatterLockCommand.IsLocking;
				SimulateDelayedResponseAndCmdCompleteAsync(provider, $"{setPlatterLockCommand.Payload}-OK");
			}
			else
			{
				CommandDone();
			}

			// Clears the active flag, calls Finished, and starts the next queued command, all
			// under the lock. The lock is re-entrant, so the nested SendCommandToDevice can take
			// it again, claim the flag for the dequeued command and go on from there. Refreshing
			// CanExecute afterwards lets bound buttons update.
			void CommandDone()
			{
				lock (mCommandActiveLock)
				{
					mCommandIsActive = false;
					provider.Finished();
					if (mCommandQueue.Count != 0)
					{
						SendCommandToDevice(mCommandQueue.Dequeue());
					}
				}

				mDeviceInfo.CommandFactory.RefreshCommandCanExecute();
			}

			// Used for commands with a single reply: waits about 10 ms, sends the reply, then
			// completes the command.
			void SimulateDelayedResponseAndCmdCompleteAsync(IGenericCommandProvider<HardwareCommands> target, string message)
			{
				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				{
					System.Threading.Thread.Sleep(10);
					SimulateDirectResponse(target, message);
					CommandDone();
				});
			}
		}

		/// <summary>
		/// Delivers the reply as ASCII bytes straight to the provider, on the calling thread, as if
		/// the device had sent them.
		/// </summary>
		internal static void SimulateDirectResponse(IGenericCommandProvider<HardwareCommands> target, string message)
		{
			var bytes = Encoding.ASCII.GetBytes(message);
			target.ProcessResponse(bytes);
		}

		/// <summary>
		/// Maps each calibration mode to its flag. Any enum value not listed here throws, and
		/// IsAnyCalibrationNeeded walks every value, so a new mode must be added here too.
		/// </summary>
		internal bool ModeIsCalibrated(CalibrateCommand.CalibrateModes mode)
		{
			switch (mode)
			{
				case CalibrateCommand.CalibrateModes.Stacks:
					return !StacksNeedCal;
				case CalibrateCommand.CalibrateModes.Columns:
					return !ColumnsNeedCal;
				case CalibrateCommand.CalibrateModes.UpperTambour:
					return !UpperTambourNeedsCal;
				case CalibrateCommand.CalibrateModes.LowerTambour:
					return !LowerTambourNeedsCal;
				default:
					throw new NotImplementedException(mode.ToString());
			}
		}

		private readonly object mCommandActiveLock = new object();
		/// <summary>
		/// True from the moment a command is claimed until its CommandDone; it is read and written
		/// under mCommandActiveLock.
		/// </summary>
		private volatile bool mCommandIsActive;
		private readonly Queue<IGenericCommandProvider<HardwareCommands>> mCommandQueue = new Queue<IGenericCommandProvider<HardwareCommands>>();

		private bool mSimulateCommandTimeout;
		public bool SimulateCommandTimeout
		{
			get { return mSimulateCommandTimeout; }
			set
			{
				mSimulateCommandTimeout = value;
				OnPropertyChanged("SimulateCommandTimeout");
			}
		}

		private bool mSimulateCommandErrorResponse;
		public bool SimulateCommandErrorResponse
		{
			get { return mSimulateCommandErrorResponse; }
			set
			{
				mSimulateCommandErrorResponse = value;
				OnPropertyChanged("SimulateCommandErrorResponse");
			}
		}

		private bool mSimulateMotorStall;
		public bool SimulateMotorStall
		{
			get { return mSimulateMotorStall; }
			set
			{
				mSimulateMotorStall = value;
				OnPropertyChanged("SimulateMotorStall");
			}
		}

		private bool mSuppressHwSendLogging;
		public bool SuppressHwSendLogging
		{
			get { return mSuppressHwSendLogging; }
			set
			{
				mSuppressHwSendLogging = value;
				OnPropertyChanged("SuppressHwSendLogging");
			}
		}

		/// <summary>
		/// Starts latched, and AccessDoorIsOpen starts false, so the simulated door begins closed
		/// and locked.
		/// </summary>
		private bool mAccessDoorIsLatched = true;

		/// <summary>
		/// Releasing the latch opens the door unless it is jammed closed. Latching again does not
		/// close the door; that takes CloseAccessDoorCommand.
		/// </summary>
		public bool AccessDoorIsLatched
		{
			get { return mAccessDoorIsLatched; }
			set
			{
				mAccessDoorIsLatched = value;
				OnPropertyChanged("AccessDoorIsLatched");

				// If latch is pulled and isn't jammed closed, the door is now "open"
				if (!AccessDoorIsLatched && !AccessDoorIsJammedClose)
				{
					AccessDoorIsOpen = true;
				}
			}
		}

		private bool mAccessDoorIsJammedClose;

		public bool AccessDoorIsJammedClose
		{
			get { return mAccessDoorIsJammedClose; }
			set
			{
				mAccessDoorIsJammedClose = value;
				OnPropertyChanged("AccessDoorIsJammedClose");
			}
		}

		private bool mPlatterIsLocked = true;
		public bool PlatterIsLocked
		{
			get { return mPlatterIsLocked; }
			set
			{
				if (mPlatterIsLocked != value)
				{
					mPlatterIsLocked = value;
					OnPropertyChanged("PlatterIsLocked");
				}
			}
		}

		private bool mAccessDoorIsOpen;

		/// <summary>
		/// The setter is private and refuses two changes: opening while jammed closed, and closing
		/// while the latch is released. So after a release the door can be closed only once the
		/// latch has been locked again. The sensor state from before the change is saved so that a
		/// close can be detected afterwards.
		/// </summary>
		public bool AccessDoorIsOpen
		{
			get { return mAccessDoorIsOpen; }
			private set
			{
				bool oldDoorOpenState = DoorOpenSensorState;

				if (value && AccessDoorIsJammedClose)
				{
					Log.Write("Preventing AccessDoorIsOpen set because AccessDoorIsJammedClose is set");
					return;
				}

				if (!value && !AccessDoorIsLatched)
				{
					Log.Write("Preventing AccessDoorIsOpen clear because AccessDoorIsLatched is cleared");
					return;
				}

				mAccessDoorIsOpen = value;
				OnPropertyChanged("AccessDoorIsOpen");

				CheckForDoorSensorStateChange(oldDoorOpenState);
			}
		}

		private bool mServiceDoorIsOpen;
		public bool ServiceDoorIsOpen
		{
			get { return mServiceDoorIsOpen; }
			set
			{
				bool oldDoorOpenState = DoorOpenSensorState;

				mServiceDoorIsOpen = value;
				OnPropertyChanged("ServiceDoorIsOpen");

				CheckForDoorSensorStateChange(oldDoorOpenState);
			}
		}

		/// <summary>
		/// Either door being open counts as open for every command reply and for close detection.
		/// </summary>
		private bool DoorOpenSensorState { get { return (AccessDoorIsOpen || ServiceDoorIsOpen); } }

		private bool mStacksNeedCal;
		public bool StacksNeedCal
		{
			get { return mStacksNeedCal; }
			set
			{
				mStacksNeedCal = value;
				OnPropertyChanged("StacksNeedCal");
			}
		}

		private bool mColumnsNeedCal;
		public bool ColumnsNeedCal
		{
			get { return mColumnsNeedCal; }
			set
			{
				mColumnsNeedCal = value;
				OnPropertyChanged("ColumnsNeedCal");
			}
		}

		private bool mLowerTambourNeedsCal;
		public bool LowerTambourNeedsCal
		{
			get { return mLowerTambourNeedsCal; }
			set
			{
				mLowerTambourNeedsCal = value;
				OnPropertyChanged("LowerTambourNeedsCal");
			}
		}

		private bool mUpperTambourNeedsCal;
		public bool UpperTambourNeedsCal
		{
			get { return mUpperTambourNeedsCal; }
			set
			{
				mUpperTambourNeedsCal = value;
				OnPropertyChanged("UpperTambourNeedsCal");
			}
		}

		/// <summary>
		/// Returns true as soon as any mode reports uncalibrated; with all four flags clear it
		/// returns false.
		/// </summary>
		internal bool IsAnyCalibrationNeeded()
		{
			foreach (CalibrateCommand.CalibrateModes calibrateMode in Enum.GetValues(typeof(CalibrateCommand.CalibrateModes)))
			{
				if (!ModeIsCalibrated(calibrateMode))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Extra delay in whole seconds, applied to calibrate, fetch and test moves; 0 removes it.
		/// </summary>
		private int mSimulateMoveCommandsDelaySeconds = 1;
		public int SimulateMoveCommandsDelaySeconds
		{
			get { return mSimulateMoveCommandsDelaySeconds; }
			set
			{
				mSimulateMoveCommandsDelaySeconds = value;
				OnPropertyChanged("SimulateMoveCommandsDelaySeconds");
			}
		}

		/// <summary>
		/// The field starts at 50 without going through the setter, which is why the rectangle
		/// height starts at 10.0 rather than the 10.1 the setter would compute.
		/// </summary>
		private double mUpperTambourPositionInches = 50.0;
		public double UpperTambourPositionInches
		{
			get
			{
				return mUpperTambourPositionInches;
			}
			set
			{
				mUpperTambourPositionInches = value;
				OnPropertyChanged("UpperTambourPositionInches");
				// We know the tambour is 60 in tall, so calculate what to draw on the rectangle that
				// represents how much of the tambour has been uncovered
				UpperTambourRectangleHeight = 60.0 - value + 0.1;
			}
		}

		private double mUpperTambourRectangleHeight = 10.0;
		public double UpperTambourRectangleHeight
		{
			get { return mUpperTambourRectangleHeight; }
			set
			{
				mUpperTambourRectangleHeight = value;
				OnPropertyChanged("UpperTambourRectangleHeight");
			}
		}

		private double mLowerTambourPositionInches = 4.0;
		public double LowerTambourPositionInches
		{
			get
			{
				return mLowerTambourPositionInches;
			}
			set
			{
				mLowerTambourPositionInches = value;
				OnPropertyChanged("LowerTambourPositionInches");
			}
		}

		private int mCurrentStack;

		public int CurrentStack
		{
			get { return mCurrentStack; }
			set
			{
				mCurrentStack = value;
				OnPropertyChanged("CurrentStack");
			}
		}

		/// <summary>
		/// Starts at column 1 and stack 0, so a first fetch of stack 0, column 1 that carries no
		/// heights counts as no move.
		/// </summary>
		private int mCurrentColumn = 1;

		public int CurrentColumn
		{
			get { return mCurrentColumn; }
			set
			{
				mCurrentColumn = value;
				OnPropertyChanged("CurrentColumn");
			}
		}

		/// <summary>
		/// Reads the second space-separated token: its second character is the stack as a decimal
		/// digit and its third is the column as a hex digit. For a token such as "x3A" that gives
		/// stack 3 and column 10. The optional third and fourth tokens are decimal counts for the
		/// upper and lower tambour. Returns whether any of these differed from the current values.
		/// In every case it locks the platter and selects the matching column display, which is
		/// null if none matches.
		/// </summary>
		private bool MoveToFetchPayloadPosition(string payload)
		{
			bool somethingMoved = false;
			var parms = payload.Split(' ');

			// This takes advantage of the fact that we only have 8 stacks (can't go over 9).
			var stack = int.Parse(parms[1][1].ToString());
			if (stack != CurrentStack)
			{
				somethingMoved = true;
				CurrentStack = stack;
			}

			// This takes advantage of the fact that we only have 6 columns (can't go over 15).
			var tempCol = int.Parse(parms[1][2].ToString(), NumberStyles.HexNumber);

			if (tempCol != CurrentColumn)
			{
				somethingMoved = true;
				CurrentColumn = tempCol;
			}

			if (parms.Length > 2)
			{
				var newHeight = BinFetcher.TambourCountsToInches(Convert.ToInt32(parms[2]));
				if (newHeight != UpperTambourPositionInches)
				{
					somethingMoved = true;
					UpperTambourPositionInches = newHeight;
				}
			}

			if (parms.Length > 3)
			{
				var newHeight = BinFetcher.TambourCountsToInches(Convert.ToInt32(parms[3]));
				if (newHeight != LowerTambourPositionInches)
				{
					somethingMoved = true;
					LowerTambourPositionInches = newHeight;
				}
			}

			// The platter ends up locked after every fetch, whether or not anything moved.
			PlatterIsLocked = true;

			SelectedColumnDisplay = ColumnDisplays.FirstOrDefault(cd => cd.StackAddress == CurrentStack
																	   && cd.ColumnAddress == CurrentColumn);

			return somethingMoved;
		}

		private string mCurrentLedState = LEDS_ALL_OFF_STRING;
		/// <summary>
		/// Setting this also refreshes every LED slot and AnyLedsOn, so the string must hold
		/// exactly 30 hex digits.
		/// </summary>
		public string CurrentLedState
		{
			get { return mCurrentLedState; }
			set
			{
				mCurrentLedState = value;
				UpdateLedStates(value);
				AnyLedsOn = !String.Equals(value, LEDS_ALL_OFF_STRING);
				OnPropertyChanged("CurrentLedState");
			}
		}

		/// <summary>
		/// Walks the 30 hex digits from last to first and fills LedStates from the end backwards,
		/// low bit first. For example, a final digit of 1 lights slot 119 only, while a final digit
		/// of 8 lights slot 116 only. A non-hex character makes Convert throw.
		/// </summary>
		private void UpdateLedStates(string hexString)
		{
			int count = LedStates.Length - 1;
			for (int i = 29; i >= 0; i--)
			{
				int current = Convert.ToInt32(hexString.Substring(i, 1), 16);
				for (int index = 0; index < 4; index++)
				{
					LedStates[count--].IsOn = (current & (1 << index)) != 0;
				}
			}
		}

		public TambourLedMock[] LedStates { get; }

		private bool mAnyLedsOn;
		public bool AnyLedsOn
		{
			get { return mAnyLedsOn; }
			set
			{
				mAnyLedsOn = value;
				OnPropertyChanged("AnyLedsOn");
			}
		}

		private int mLedFlashRate;
		public int LedFlashRate
		{
			get { return mLedFlashRate; }
			set
			{
				mLedFlashRate = value;
				OnPropertyChanged("LedFlashRate");
			}
		}

		/// <summary>
		/// Can be executed only while the access door is open. The close is still refused if the
		/// latch is released.
		/// </summary>
		public ICommand CloseAccessDoorCommand { get; }

		private void CloseAccessDoorCommandExecute()
		{
			AccessDoorIsOpen = false;
		}

		public BinDisplay SelectedBin { get; set; } = null;

		private const string LEDS_ALL_OFF_STRING = "000000000000000000000000000000";

		/// <summary>
		/// Raises DoorCloseDetected only on a change from open to closed of the combined sensor.
		/// Closing one door while the other stays open raises nothing.
		/// </summary>
		private void CheckForDoorSensorStateChange(bool previousStateWasOpen)
		{
			var doorSensorIsOpen = DoorOpenSensorState;
			if ((previousStateWasOpen != doorSensorIsOpen) && !doorSensorIsOpen)
			{
				DoorCloseDetected?.Invoke();
			}
		}

		#endregion

		/// <summary>
		/// These explicit interface members forward to the base class members of the same name.
		/// </summary>
		ISecurityCameraProvider IWebCamParent.WebCameraInterface { get => base.WebCameraInterface; set => base.WebCameraInterface = value; }

		void ILockerHubHAL.Shutdown(Action<ConditionCodes> callback) => base.Shutdown(callback);

		int IHardwareCommandExecuter.DeviceId => base.DeviceId;
	}
}
