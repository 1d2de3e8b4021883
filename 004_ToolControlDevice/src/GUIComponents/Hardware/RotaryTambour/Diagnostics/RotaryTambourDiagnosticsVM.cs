/*
 * Runs an interactive diagnostics overlay for a rotary tambour unit. Each bound hardware command
 * builds a device command object and hands it to SendCommand. SendCommand marks a single command
 * as in flight under mCommandLockObject, starts the stopwatch, logs the payload and sends it. The
 * command's callback ends in CommandCompleteCallback, which clears the flag, appends the response
 * time and outcome to Results, and re-queries every CanExecute. Activate obtains or reuses the
 * controller before the commands can run; OnFinished detaches events, disposes hardware created
 * here, returns the device to Idle and invokes the owner's callback.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Collections.Generic;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using GuiShared.Events;
using ToolControlSystem;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Enums;
using ToolControlDevice.Hardware.CommandsAutoCrib;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlGUI;
using static ToolControlDevice.Hardware.RotaryTambour.Operations.BinFetcher;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlGUI.Shared;
using ToolControlHardware.Communication.Commands;
using ToolControlOperations;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.Hardware.WebCam;

namespace ToolControlDevice.Hardware.RotaryTambour.Diagnostics
{
    /// <summary>
    /// Implements IRotaryTambourHalInitializer through RotaryControlInterface, so an initializer
    /// given this instance can supply the controller. All operator feedback is accumulated as text
    /// in Results rather than shown per command.
    /// </summary>
    public class RotaryTambourDiagnosticsVM : AbstractStandardDeviceOverlayVM, IRotaryTambourHalInitializer, IWebCamParent
    {
        #region Fields

        /// <summary>
        /// Source of the event-log writer, error handler factory, device parameters and serial
        /// number used throughout.
        /// </summary>
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// Null until hardware is available; HardwareCommandCanExecute and SendCommand both refuse
        /// to act while it is null.
        /// </summary>
        private IRotaryTambourController mHardware;
        /// <summary>
        /// Kept separately because DoorTransaction needs the whole hardware object, not just the
        /// rotary controller interface.
        /// </summary>
        private RotaryTambourHardware mTopLevelHardware;

        // For hardware that belongs to a process then we should close it, otherwise it has belongs to a parent---------
        bool mDisposeOfHardwareAtExit;
        /// <summary>
        /// Invoked with null as the last step of OnFinished, after the base class has finished.
        /// </summary>
        private readonly Action<object> mCallback;

        /// <summary>
        /// Shelf index for LedsLightShelfCommandExecute; it is doubled to get the LED index.
        /// </summary>
        private int mLedRangeStart;
        /// <summary>
        /// When true, the LEDs on either side of the computed index are lit as well.
        /// </summary>
        private bool mLedRangeUseBracket = true;
        private int mLedRangeHeight = 10;
        private int mFlashRate;

        /// <summary>
        /// Shelf and bin heights passed into the RotaryTambourBin for the wrapped fetch; the shelf
        /// height starts at 0 and the bin height at 10.
        /// </summary>
        private int mWrappedFetchShelfHeight;
        private int mWrappedFetchBinHeight = 10;

        /// <summary>
        /// Parsed as decimal when a fetch is built, so it must hold digits only.
        /// </summary>
        private string mSelectedStackAddress = "0";

        /// <summary>
        /// Parsed as hexadecimal when a fetch is built, so "A" through "F" are valid and the
        /// default "1" means column 1.
        /// </summary>
        private string mSelectedColumnAddress = "1";

        /// <summary>
        /// Tambour positions sent with every raw FetchBinCommand; they are not used by the wrapped
        /// fetch.
        /// </summary>
        private int mUpperTambourAddress = 1500;
        private int mLowerTambourAddress = 200;

        /// <summary>
        /// Append-only log shown to the operator; only ClearResultsCommand resets it.
        /// </summary>
        private string mResults;

        /// <summary>
        /// True from SendCommand until CommandCompleteCallback; read and written under
        /// mCommandLockObject in those two methods so that only one command is in flight.
        /// </summary>
        private bool mCommandActive;
        private bool mOverrideCommandTimeout;

        private readonly object mCommandLockObject = new object();
        /// <summary>
        /// Restarted when a command is sent and stopped on completion, giving the response time
        /// printed for that command.
        /// </summary>
        private readonly Stopwatch mStopWatch = new Stopwatch();

        /// <summary>
        /// Applied to a command only while OverrideCommandTimeout is true; otherwise the command
        /// keeps its own timeout.
        /// </summary>
        private int mOverrideTimeoutMSecs = 2000;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// With isStandAlone false, the start of diagnostics is written to the event log and the
        /// device is switched to Test mode. The hardware argument may be null, and every use of it
        /// here is null-conditional, so construction still succeeds without hardware.
        /// </summary>
        public RotaryTambourDiagnosticsVM(IDeviceInfo deviceInfo, RotaryTambourHardware hardware, Action<object> callback, bool isStandAlone = false)
            : base(GUIStrings.Diagnostics, deviceInfo, default(HelpMenuKey))
        {
            mDeviceInfo = deviceInfo;

            if (!isStandAlone)
            {
                mDeviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DiagnosticsModeStarted(Info.EventInfo, "Rotary Tambour Diagnostics"));
                Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Test);
            }

            // Captured once, so the displayed ID and time stamp reflect when the overlay was
            // built.
            TestInfo = mDeviceInfo.IdAndTimeStamp(include6DigitId: true);

            // Assigned even when cameras are disabled, so the property may be non-null while
            // camera diagnostics stay off.
            WebCameraInterface = hardware?.HardwareLayer?.WebCameraInterface;
            // CameraDiagnosticsVM is created only in this branch and remains null otherwise.
            if (deviceInfo.DeviceParameters.SecurityCamerasEnabled)
            {
                EnableCameraDiagnostics = true;
                CameraDiagnosticsVM = new DeviceWebCameraDiagnosticsVM(mDeviceInfo, WebCameraInterface);
            }
            else
            {
                EnableCameraDiagnostics = false;
            }
         
            mCallback = callback;
            mTopLevelHardware = hardware;
            // Null when no hardware or hardware layer was passed; Activate then creates the
            // controller through the initializer overlay.
            mHardware = hardware?.HardwareLayer?.RotaryControlInterface;

            // Clearing results needs no hardware, so unlike the other commands it can always
            // execute.
            ClearResultsCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_ClearResults, HandlerType.Local)
            {
                ExecuteDelegate = x =>
                {
                    Results = string.Empty;
                },
                CanExecuteDelegate = x =>
                {
                    return true;
                }
            };

            // Every hardware command below shares HardwareCommandCanExecute, so all of them are
            // disabled together while one command is outstanding or no controller exists.
            FetchCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_Fetch, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    FetchCommandExecute();
                }
            };

            GetVersionCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_GetVersion, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    GetVersionCommandExecute();
                }
            };

            RequestStatusAllCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_RequestStatusAll, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    RequestStatusAllCommandExecute();
                }
            };

            CalibrateStacksCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_CalibrateStacks, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    CalibrateCommandExecute(CalibrateCommand.CalibrateModes.Stacks);
                }
            };

            CalibrateColumnsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_CalibrateColumns, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    CalibrateCommandExecute(CalibrateCommand.CalibrateModes.Columns);
                }
            };

            CalibrateUpperTambourCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_CalibrateUpperTambour, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    CalibrateCommandExecute(CalibrateCommand.CalibrateModes.UpperTambour);
                }
            };

            CalibrateLowerTambourCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_CalibrateLowerTambour, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    CalibrateCommandExecute(CalibrateCommand.CalibrateModes.LowerTambour);
                }
            };

            TestLCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_TestL, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    // The command named L sends the Stacks test mode and the command named S sends
                    // Columns.
                    TestCommandExecute(TestCommand.TestModes.Stacks);
                }
            };

            TestSCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_TestS, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    TestCommandExecute(TestCommand.TestModes.Columns);
                }
            };


            RequestDoorStatusCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_RequestDoorStatus, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    RequestDoorStatusCommandExecute();
                }
            };

 
            UnlockDoorCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_UnlockDoor, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    // Passes false to unlock; LockDoorCommand passes true to the same method.
                    MoveDoorLockExecute(false);
                }
            };


            LockDoorCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_LockDoor, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    MoveDoorLockExecute(true);
                }
            };

            RequestCalStatusCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_RequestCalStatus, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    RequestCalStatusCommandExecute();
                }
            };

            LedsAllOffCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_LedsAllOff, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    LedsAllOffCommandExecute();
                }
            };


            LedsAllOnCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_LedsAllOn, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    LedsAllOnCommandExecute();
                }
            };

            LedsLightShelfCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_LedsLightShelf, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    LedsLightShelfCommandExecute();
                }
            };

            // Full calibration runs through Calibrator rather than SendCommand, so it does not set
            // CommandActive and leaves the other commands enabled.
            StartFullCalCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_StartFullCal, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    StartFullCalCommandExecute();
                }
            };

            WrappedFetchCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_WrappedFetch, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    WrappedFetchCommandExecute();
                }
            };

            WrappedDoorAccessCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_WrappedDoorAccess, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    WrappedDoorAccessCommandExecute();
                }
            };

            GetTambourPosCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_GetTambourPos, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    GetTambourPosCommandExecute();
                }
            };

            SetLedFlashRateCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_SetLedFlashRate, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    SetLedFlashRateCommandExecute();
                }
            };

            UnlockMotorsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_UnlockMotors, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    // Passes false to unlock; RelockMotorsCommand passes true.
                    SetMotorLockCommandExecute(false);
                }
            };


            RelockMotorsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourDiag_RelockMotors, HandlerType.Local)
            {
                CanExecuteDelegate = x =>
                {
                    return HardwareCommandCanExecute();
                },
                ExecuteDelegate = x =>
                {
                    SetMotorLockCommandExecute(true);
                }
            };
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Column choices offered for a rotating stack; each is read as a hex digit, so "8" means
        /// column 8.
        /// </summary>
        public List<string> ColumnsForRotatingStack { get; } = new List<string> { "1", "2", "3", "4", "5", "6", "7", "8" };

        /// <summary>
        /// Column choices offered for stack zero; read as hex, these give columns 1, 2, 3 and 10 to
        /// 15.
        /// </summary>
        public List<string> ColumnsForZeroStack { get; } = new List<string> { "1", "2", "3", "A", "B", "C", "D", "E", "F" };

        /// <summary>
        /// Fixed when the overlay is built, with the six-digit device ID included.
        /// </summary>
        public string TestInfo { get; }

        public int LedRangeStart
        {
            get => mLedRangeStart;
            set
            {
                mLedRangeStart = value;
                OnPropertyChanged(nameof(LedRangeStart));
            }
        }

        public bool LedRangeUseBracket
        {
            get => mLedRangeUseBracket;
            set
            {
                mLedRangeUseBracket = value;
                OnPropertyChanged(nameof(LedRangeUseBracket));
            }
        }

        public int LedRangeHeight
        {
            get => mLedRangeHeight;
            set
            {
                mLedRangeHeight = value;
                OnPropertyChanged(nameof(LedRangeHeight));
            }
        }

        public int FlashRate
        {
            get => mFlashRate;
            set
            {
                mFlashRate = value;
                OnPropertyChanged(nameof(FlashRate));
            }
        }

        public int WrappedFetchShelfHeight
        {
            get => mWrappedFetchShelfHeight;
            set
            {
                mWrappedFetchShelfHeight = value;
                OnPropertyChanged(nameof(WrappedFetchShelfHeight));
            }
        }

        public int WrappedFetchBinHeight
        {
            get => mWrappedFetchBinHeight;
            set
            {
                mWrappedFetchBinHeight = value;
                OnPropertyChanged(nameof(WrappedFetchBinHeight));
            }
        }

        public string SelectedStackAddress
        {
            get => mSelectedStackAddress;
            set
            {
                mSelectedStackAddress = value;
                OnPropertyChanged(nameof(SelectedStackAddress));
            }
        }

        public string SelectedColumnAddress
        {
            get => mSelectedColumnAddress;
            set
            {
                mSelectedColumnAddress = value;
                OnPropertyChanged(nameof(SelectedColumnAddress));
            }
        }

        public int UpperTambourAddress
        {
            get => mUpperTambourAddress;
            set
            {
                mUpperTambourAddress = value;
                OnPropertyChanged(nameof(UpperTambourAddress));
            }
        }

        public int LowerTambourAddress
        {
            get => mLowerTambourAddress;
            set
            {
                mLowerTambourAddress = value;
                OnPropertyChanged(nameof(LowerTambourAddress));
            }
        }

        /// <summary>
        /// Appended to with += from command callbacks and hardware events, so each append raises
        /// PropertyChanged with the whole accumulated text.
        /// </summary>
        public string Results
        {
            get
            {
                return mResults;
            }

            set
            {
                mResults = value;
                OnPropertyChanged(nameof(Results));
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged, but SendCommand and CommandCompleteCallback write the
        /// field directly under the lock, so those changes reach the UI only through
        /// ThreadHelper.RefreshCommandCanExecute.
        /// </summary>
        public bool CommandActive
        {
            get
            {
                return mCommandActive;
            }

            set
            {
                mCommandActive = value;
                OnPropertyChanged(nameof(CommandActive));
            }
        }

        public bool OverrideCommandTimeout
        {
            get
            {
                return mOverrideCommandTimeout;
            }

            set
            {
                mOverrideCommandTimeout = value;
                OnPropertyChanged(nameof(OverrideCommandTimeout));
            }
        }

        public int OverrideTimeoutMSecs
        {
            get
            {
                return mOverrideTimeoutMSecs;
            }

            set
            {
                mOverrideTimeoutMSecs = value;
                OnPropertyChanged(nameof(OverrideTimeoutMSecs));
            }
        }

        /// <summary>
        /// The setter changes only the reference; it neither subscribes to events nor disposes the
        /// previous controller.
        /// </summary>
        public IRotaryTambourController RotaryControlInterface
        {
            get { return mHardware; }
            set { mHardware = value; }
        }

        public string BoardVersion { get; set; }

        #endregion Properties

        #region Events handlers

        /// <summary>
        /// When no controller exists, a new one is created through the initializer overlay and
        /// marked for disposal on exit. Otherwise the same completion path is driven directly with
        /// a Satisfactory result, so events are subscribed either way.
        /// </summary>
        public override void Activate()
        {
            if (mHardware == null)
            {
                // The initializer receives this view model, and OnHardwareInitialized checks
                // mHardware again, so success depends on the controller having been stored here by
                // the time the callback runs.
                new HardwareInitializerOverlayVM(new RotaryTambourCbInitializer(this), OnHardwareInitialized,
                                                 GUIStrings.Initializing, mDeviceInfo.Device.SerialNumber, Info).Launch();

                // We just created the hardware, so we need to dispose of it---------
                mDisposeOfHardwareAtExit = true;
            }
            else
            {
                OnHardwareInitialized(new ConditionInfo(ConditionCodes.Satisfactory, ConditionLocations.RotaryTambourDiag_Activate));
            }

            // Runs after initialization has been started or completed, so the base overlay
            // activates in either case.
            base.Activate();
        }

        /// <summary>
        /// On success with a controller present, subscribes to the door-close and override-button
        /// events that OnFinished later removes. Any other outcome, including a Satisfactory result
        /// with no controller, logs the failure to Results and shows an error overlay.
        /// </summary>
        private void OnHardwareInitialized(ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.Satisfactory && mHardware != null)
            {
                mHardware.DoorCloseDetected += OnHardwareDoorCloseDetected;
                mHardware.OverrideButtonStateChanged += OnHardwareOverrideButtonStateChanged;
            }
            else
            {
                Results += "Hardware Initialize Failed\n" + result.DevInfo() + "\n";
                new ErrorMessageOverlayVM(result, mDeviceInfo).Launch();
            }
        }

        /// <summary>
        /// Hardware-raised notices are appended without going through CommandCompleteCallback, so
        /// they do not affect CommandActive or the stopwatch.
        /// </summary>
        private void OnHardwareOverrideButtonStateChanged(bool isPressed)
        {
            Results += $"!! OVERRIDE BUTTON {(isPressed ? "PRESSED" : "RELEASED")} !!\n";
        }

        private void OnHardwareDoorCloseDetected()
        {
            Results += "\n!! DOOR CLOSE DETECTED !!\n";
        }

        /// <summary>
        /// Unsubscribes before any disposal so that a disposed controller keeps no reference to
        /// this view model. Idle is published whether or not the constructor published Test.
        /// </summary>
        protected override void OnFinished()
        {
            if (mHardware != null)
            {
                mHardware.DoorCloseDetected -= OnHardwareDoorCloseDetected;
                mHardware.OverrideButtonStateChanged -= OnHardwareOverrideButtonStateChanged;
            }

            // Only a controller created by Activate is disposed; one passed in through the
            // constructor belongs to its owner and is left running.
            if (mDisposeOfHardwareAtExit)
            {
                mHardware?.Dispose();
                mHardware = null;
            }

            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Idle);
            base.OnFinished();
            mCallback?.Invoke(null);
        }

        /// <summary>
        /// False while a command is outstanding or before a controller exists, which disables every
        /// hardware button at once.
        /// </summary>
        private bool HardwareCommandCanExecute()
        {
            return (!CommandActive) && (mHardware != null);
        }

        public ICommand ClearResultsCommand { get; }
        public ICommand FetchCommand { get; }
        public ICommand GetVersionCommand { get; }
        public ICommand RequestStatusAllCommand { get; }
        public ICommand RequestCalStatusCommand { get; }
        public ICommand TestSCommand { get; }
        public ICommand TestLCommand { get; }
        public ICommand CalibrateStacksCommand { get; }
        public ICommand CalibrateColumnsCommand { get; }
        public ICommand CalibrateUpperTambourCommand { get; }
        public ICommand CalibrateLowerTambourCommand { get; }
        public ICommand RequestDoorStatusCommand { get; }
        public ICommand UnlockDoorCommand { get; }
        public ICommand LockDoorCommand { get; }

        public ICommand LedsAllOffCommand { get; }

        public ICommand LedsAllOnCommand { get; }

        public ICommand LedsLightShelfCommand { get; }

        public ICommand StartFullCalCommand { get; }

        public ICommand WrappedFetchCommand { get; }

        public ICommand WrappedDoorAccessCommand { get; }

        public ICommand GetTambourPosCommand { get; }

        public ICommand SetLedFlashRateCommand { get; }

        public ICommand UnlockMotorsCommand { get; }
        public ICommand RelockMotorsCommand { get; }

        /// <summary>
        /// Each raw command handler below follows the same pattern: build the command with a result
        /// callback and pass it to SendCommand, which logs, times and sends it.
        /// </summary>
        private void GetVersionCommandExecute()
        {
            var command = new GetVersionCommand(StringResultsCallback);
            SendCommand(command);
        }

        private void CalibrateCommandExecute(CalibrateCommand.CalibrateModes mode)
        {
            var command = new CalibrateCommand(mode, StringResultsCallback);
            SendCommand(command);
        }

        private void TestCommandExecute(TestCommand.TestModes mode)
        {
            var command = new TestCommand(mode, StringResultsCallback);
            SendCommand(command);
        }

        /// <summary>
        /// The stack is parsed as decimal and the column as hex. For example, stack "0" with column
        /// "B" sends stack 0 and column 11, along with both tambour positions. A non-numeric entry
        /// makes Convert throw before SendCommand runs, so CommandActive is not set.
        /// </summary>
        private void FetchCommandExecute()
        {
            var command = new FetchBinCommand(StringResultsCallback, Convert.ToInt32(SelectedStackAddress), Convert.ToInt32(SelectedColumnAddress, 16), UpperTambourAddress, LowerTambourAddress);
            SendCommand(command);
        }

        private void RequestStatusAllCommandExecute()
        {
            var command = new GetStatusAllCommand(StringResultsCallback);
            SendCommand(command);
        }

        private void RequestCalStatusCommandExecute()
        {
            var command = new GetStatusCalCommand(StringResultsCallback);
            SendCommand(command);
        }

        /// <summary>
        /// Maps the door flag to text, which CommandCompleteCallback prints in place of the result
        /// code on success.
        /// </summary>
        private void RequestDoorStatusCommandExecute()
        {
            var command = new GetDoorStatusCommand((r, isOpen) =>
            {
                StringResultsCallback(r, isOpen ? "Door open" : "Door closed");
            });
            SendCommand(command);
        }

        private void MoveDoorLockExecute(bool isLocking)
        {
            var command = new MoveDoorLatchCommand(StringResultsCallback, isLocking);
            SendCommand(command);
        }

        private void LedsAllOffCommandExecute()
        {
            var command = new LedsOffCommand(StringResultsCallback);
            SendCommand(command);
        }

        private void LedsAllOnCommandExecute()
        {
            var command = new LedsOnCommand(StringResultsCallback);
            SendCommand(command);
        }

        /// <summary>
        /// The LED index is twice the shelf value; bracketing adds its neighbours. For example,
        /// LedRangeStart 5 gives 10 and, with bracketing, 9 and 11. LedRangeStart 0 gives only 0
        /// and 1, because the index below zero is skipped.
        /// </summary>
        private void LedsLightShelfCommandExecute()
        {
            var start = LedRangeStart * 2;
            var ledsToLight = new List<int> { start };

            if (LedRangeUseBracket)
            {
                if (start > 0)
                {
                    ledsToLight.Add(start - 1);
                }

                ledsToLight.Add(start + 1);
            }

            var command = new LedsOnCommand(StringResultsCallback, ledsToLight);
            SendCommand(command);
        }

        /// <summary>
        /// On success both positions are formatted as decimal. Otherwise the text "Could not parse
        /// result" is printed after the failure code.
        /// </summary>
        private void GetTambourPosCommandExecute()
        {
            var command = new GetTambourPositionsCommand((r, upperT, lowerT) =>
            {
                if (r == ConditionCodes.Satisfactory)
                {
                    StringResultsCallback(r, $"Upper Tambour Position (dec): {upperT}\nLower Tambour Position (dec): {lowerT}");
                }
                else
                {
                    StringResultsCallback(r, "Could not parse result");
                }
            });

            SendCommand(command);
        }

        /// <summary>
        /// Runs outside SendCommand, so no payload line or response time is logged; each progress
        /// or result condition is appended to Results through the lambda.
        /// </summary>
        private void StartFullCalCommandExecute()
        {
            new Calibrator(Info, mHardware, x =>
            {
                Results += "\n" + x.DevInfo();
            }, false).Start();
        }

        private void SetLedFlashRateCommandExecute()
        {
            var command = new LedFlashRateCommand(StringResultsCallback, FlashRate);
            SendCommand(command);
        }

        /// <summary>
        /// Builds the bin from the same stack and hex-column parsing as the raw fetch, plus the two
        /// wrapped-fetch heights. It runs outside SendCommand, so CommandActive stays false during
        /// the operation.
        /// </summary>
        private void WrappedFetchCommandExecute()
        {
            var shelf = new RotaryTambourBin(Convert.ToInt32(SelectedStackAddress), Convert.ToInt32(SelectedColumnAddress, 16), WrappedFetchShelfHeight, WrappedFetchBinHeight);
            new BinFetcherWrapped(Info, mHardware, shelf, x =>
            {
                Results += "\n" + x.DevInfo();
            }).Start();
        }

        /// <summary>
        /// Uses the top-level hardware object; if none was passed to the constructor,
        /// mTopLevelHardware is null here even when Activate created a controller.
        /// </summary>
        private void WrappedDoorAccessCommandExecute()
        {
            new DoorTransaction(Info, mTopLevelHardware, x =>
            {
                Results += "\n" + x.DevInfo();
            }, null).Start();
        }

        private void SetMotorLockCommandExecute(bool isLocked)
        {
            var command = new SetPlatterLockCommand(StringResultsCallback, isLocked);
            SendCommand(command);
        }

        #endregion Events handlers

        #region Private Methods

        /// <summary>
        /// Single completion point for all raw commands, so each one clears the in-flight flag and
        /// logs its timing the same way.
        /// </summary>
        private void StringResultsCallback(ConditionCodes result, string message)
        {
            CommandCompleteCallback(result, message);
        }

        /// <summary>
        /// The flag is cleared and the stopwatch read inside the same lock SendCommand uses, so the
        /// time belongs to the command that set the flag. The elapsed time is then shown in
        /// seconds; for example, 1534 ms prints "1.53 secs". On success the message is shown, or
        /// the result code if the message is null. On failure the code and message both appear.
        /// </summary>
        private void CommandCompleteCallback(ConditionCodes result, string displayIfSuccess = null)
        {
            long elapsedTime;
            lock (mCommandLockObject)
            {
                mCommandActive = false;
                mStopWatch.Stop();
                elapsedTime = mStopWatch.ElapsedMilliseconds;
            }

            Results += $"response time: {elapsedTime / 1000.0:0.00} secs\n";

            if (result == ConditionCodes.Satisfactory)
            {
                Results += displayIfSuccess ?? result.ToString();
            }
            else
            {
                Results += $"{result}\n{displayIfSuccess}";
            }

            Results += "\n";
            // Re-evaluates every CanExecute so the buttons disabled by the pending command become
            // available again.
            ThreadHelper.RefreshCommandCanExecute();
        }

        /// <summary>
        /// Returns without sending when no controller exists or when another command is still
        /// outstanding. The busy case adds nothing to Results, so a second click appears to do
        /// nothing.
        /// </summary>
        private void SendCommand(AbstractAutoCribCommandProvider command)
        {
            // A local copy is taken so that the controller checked for null is the same one sent
            // to, even if mHardware is cleared meanwhile.
            var hardware = mHardware;
            if (hardware == null)
            {
                Results += "==> Hardware interface not available\n";
                return;
            }

            // Checking and setting the flag in one locked block means two quick clicks cannot both
            // start a command.
            lock (mCommandLockObject)
            {
                if(mCommandActive)
                    return;
                mCommandActive = true;
                mStopWatch.Restart();
            }

            Results += $"==> {command.Payload}\n";

            // The override replaces the command's own timeout only for this send. For example,
            // with the default 2000, the command times out after 2 seconds.
            if (OverrideCommandTimeout)
            {
                command.TimeoutMillisecs = OverrideTimeoutMSecs;
            }

            hardware.SendCommandToDevice(command);
        }

        #endregion Private Methods


        #region Camera Support Defines

        /// <summary>
        /// Taken from the hardware layer in the constructor and passed to the camera diagnostics
        /// view model when that is created.
        /// </summary>
        public ISecurityCameraProvider WebCameraInterface { get; set; }

        public DeviceWebCameraDiagnosticsVM CameraDiagnosticsVM { get; set; }

        /// <summary>
        /// Read-only after construction; the constructor sets it from the SecurityCamerasEnabled
        /// device parameter.
        /// </summary>
        public bool EnableCameraDiagnostics { get; } = false;

        #endregion
    }
}
