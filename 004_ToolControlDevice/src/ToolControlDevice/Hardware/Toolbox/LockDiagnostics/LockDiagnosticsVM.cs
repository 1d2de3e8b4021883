/*
 * A view model for lock-board diagnostics that edits the lock and unlock delay times, saves them
 * to the database, sends them and lock or unlock requests to the hardware, and can repeat the lock
 * state as a sound. The hardware is driven one command at a time. The constructor calls
 * DetermineNextCommand, each response callback calls it again, and when nothing is queued it sends
 * a lock-state query, so the board is polled continuously. UI commands send nothing themselves.
 * They only set the pending fields, which the next pass of DetermineNextCommand picks up in a
 * fixed priority order. Closing the window also happens only inside that loop.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Common;
using Common.EventAggregator;
using Common.Timers;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControlDevice.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.LockDiagnostics
{
    public class LockDiagnosticsVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Step applied by every delay increase or decrease; with the 100 to Int16.MaxValue range
        /// in DelayIsValid, a delay of 500 cannot be decreased because 0 is below 100.
        /// </summary>
        private const int DELAY_TIME_CHANGE_INCREMENT = 500;
        /// <summary>
        /// The audio timer repeats the current lock state every 2000 ms while audio feedback is on.
        /// </summary>
        private const int AUDIO_INTERVAL_MILLISECONDS = 2 * 1000;

        private PeriodicTimer mAudioRefreshTimer;
        /// <summary>
        /// Chooses which status location OnSetSystemModeCommandResponse reports under.
        /// </summary>
        private bool mLastCommandWasUnlock;

        #region Sending Monitoring

        /// <summary>
        /// Holds at most one queued lock or unlock command. LockStateCommandInProcess disables both
        /// request buttons until its response arrives, so it is not overwritten while one is
        /// outstanding.
        /// </summary>
        private IHardwareCommandProvider mPendingSetStateCommand;
        /// <summary>
        /// Set by a successful save; the next DetermineNextCommand pass sends the delay times and
        /// clears it.
        /// </summary>
        private bool mIsPendingSendDelayCommand;
        /// <summary>
        /// Closing is only requested here; DetermineNextCommand performs the close after any
        /// required delay send.
        /// </summary>
        private bool mIsPendingClose;
        /// <summary>
        /// The command whose response is being handled, because only one is outstanding at a time;
        /// UpdateStatus logs it and the close check in DetermineNextCommand inspects its type.
        /// </summary>
        private IHardwareCommandProvider mLastCommandSent;

        #endregion

        #region Commands

        public ICommand LockDelayIncreaseCommand { get; }
        public ICommand LockDelayDecreaseCommand { get; }
        public ICommand UnlockDelayIncreaseCommand { get; }
        public ICommand UnlockDelayDecreaseCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand SendUnlockRequestCommand { get; }
        public ICommand SendLockRequestCommand { get; }
        public ICommand ToggleAudioFeedbackCommand { get; }
        #endregion

        #region Private Data Members

        private int mLockDelayTime;
        private int mUnlockDelayTime;
        /// <summary>
        /// IsChanged means the edited delays are not yet saved to the database; UnsentChanges means
        /// the hardware has not yet acknowledged the current delays. Each edit sets both.
        /// </summary>
        private bool mIsChanged;
        private bool mUnsentChanges;

        private readonly IHardwareCommandExecuter mLockInterface;
        private readonly ToolboxHardware mBoxHardware;

        private bool mLockStateCommandInProcess;
        private bool mLockStateIsLocked;

        private string mStatus;
        private ConditionInfo mStatusInfo;
        private bool mIsStatusError;
        private bool mAudioFeedbackIsEnabled;

        private readonly Action<object> mCallback;
        #endregion

        #region Public Properties

        public int LockDelayTime
        {
            get { return mLockDelayTime; }
            set { mLockDelayTime = value; OnPropertyChanged(nameof(LockDelayTime)); }
        }

        public int UnlockDelayTime
        {
            get { return mUnlockDelayTime; }
            set { mUnlockDelayTime = value; OnPropertyChanged(nameof(UnlockDelayTime)); }
        }

        public override bool IsChanged
        {
            get { return mIsChanged; }
            set
            {
                if (mIsChanged != value)
                {
                    mIsChanged = value;
                    OnPropertyChanged(nameof(IsChanged));
                }
            }
        }

        public bool UnsentChanges
        {
            get { return mUnsentChanges; }
            set { mUnsentChanges = value; OnPropertyChanged(nameof(UnsentChanges)); }
        }


        public bool LockStateCommandInProcess
        {
            get { return mLockStateCommandInProcess; }
            set
            {
                mLockStateCommandInProcess = value;
                OnPropertyChanged(nameof(LockStateCommandInProcess));
                // Re-evaluates CanExecute so the lock and unlock request buttons disable and
                // re-enable as soon as this flag changes.
                ThreadHelper.RefreshCommandCanExecute();
            }
        }

        public bool LockStateIsLocked
        {
            get { return mLockStateIsLocked; }
            set { mLockStateIsLocked = value; OnPropertyChanged(nameof(LockStateIsLocked)); }
        }

        public string Status
        {
            get { return mStatus; }
            set { mStatus = value; OnPropertyChanged(nameof(Status)); }
        }

        public ConditionInfo StatusInfo
        {
            get { return mStatusInfo; }
            set { mStatusInfo = value; OnPropertyChanged(nameof(StatusInfo)); OnPropertyChanged(nameof(StatusDevInfo)); }
        }

        public string StatusDevInfo => mStatusInfo?.DevInfo();

        public bool IsStatusError
        {
            get { return mIsStatusError; }
            set { mIsStatusError = value; OnPropertyChanged(nameof(IsStatusError)); }
        }

        public bool AudioFeedbackIsEnabled
        {
            get => mAudioFeedbackIsEnabled; 
            set
            {
                mAudioFeedbackIsEnabled = value;
                OnPropertyChanged(nameof(AudioFeedbackIsEnabled));
                // Toggling the flag also starts or stops the periodic sound timer, so the timer
                // runs only while feedback is enabled.
                if (value)
                {
                    mAudioRefreshTimer.Start();
                }
                else
                {
                    mAudioRefreshTimer.Stop();
                }
            }
        }

        #region Footer Properties

        /// <summary>
        /// Raised again whenever a lock or unlock request is dispatched, so the footer's timestamp
        /// refreshes.
        /// </summary>
        public string Footer => ((IDeviceInfo)Info).IdAndTimeStamp();

        #endregion

        #endregion


        #region Commands

        #region Lock Delay Increment Command

        private bool LockDelayIncreaseCommandCanExecute()
        {
            return DelayIsValid(LockDelayTime + DELAY_TIME_CHANGE_INCREMENT) && mLockInterface != null;
        }

        private void LockDelayIncreaseCommandExecute()
        {
            LockDelayTime += DELAY_TIME_CHANGE_INCREMENT;
            IsChanged = true;
            UnsentChanges = true;
        }

        #endregion

        #region Unlock Delay Increment Command

        private bool UnlockDelayIncreaseCommandCanExecute()
        {
            return DelayIsValid(UnlockDelayTime + DELAY_TIME_CHANGE_INCREMENT) && mLockInterface != null;
        }

        /// <summary>
        /// Accepts 100 through 32767 inclusive. For example, 32500 + 500 = 33000 is rejected, so
        /// the increase button disables at 32500.
        /// </summary>
        private bool DelayIsValid(int delay)
        {
            if (delay > Int16.MaxValue || delay < 100)
            {
                return false;
            }

            return true;
        }

        private void UnlockDelayIncreaseCommandExecute()
        {
            UnlockDelayTime += DELAY_TIME_CHANGE_INCREMENT;
            IsChanged = true;
            UnsentChanges = true;
        }

        #endregion

        #region Lock Delay Decrement Command

        #region Lock Delay Decrement Command

        private bool LockDelayDecreaseCommandCanExecute()
        {
            return DelayIsValid(LockDelayTime - DELAY_TIME_CHANGE_INCREMENT) && mLockInterface != null;
        }

        private void LockDelayDecreaseCommandExecute()
        {
            LockDelayTime -= DELAY_TIME_CHANGE_INCREMENT;
            IsChanged = true;
            UnsentChanges = true;
        }

        #endregion

        #region Unlock Delay Decrement Command

        private bool UnlockDelayDecreaseCommandCanExecute()
        {
            return DelayIsValid(UnlockDelayTime - DELAY_TIME_CHANGE_INCREMENT) && mLockInterface != null;
        }

        private void UnlockDelayDecreaseCommandExecute()
        {
            UnlockDelayTime -= DELAY_TIME_CHANGE_INCREMENT;
            IsChanged = true;
            UnsentChanges = true;
        }

        #endregion

        #endregion

        #region Save Command

        /// <summary>
        /// Save and Clear both need unsaved edits and a lock interface.
        /// </summary>
        private bool SaveCommandCanExecute()
        {
            return IsChanged && mLockInterface != null;
        }

        /// <summary>
        /// On success the delays are in the database and in DeviceParameters, IsChanged is cleared,
        /// and the hardware send is queued for the command loop.
        /// </summary>
        private void SaveCommandExecute()
        {
            try
            {
                SaveDelayTimes();
                mIsPendingSendDelayCommand = true;
                IsChanged = false;
                ThreadHelper.RefreshCommandCanExecute();
            }
            catch (Exception ex)
            {
                // An exception from SaveDelayTimes skips the lines after it, so IsChanged stays
                // true and no hardware send is queued; the error status is what the close path in
                // DetermineNextCommand checks.
                Log.Write(ex);

                StatusInfo = new ConditionInfo(ConditionCodes.WriteMemoryError, ConditionLocations.LockDiagnosticsVM);
                IsStatusError = true;
            }
        }

        #endregion

        #region Clear Command

        private bool ClearCommandCanExecute()
        {
            return IsChanged && mLockInterface != null;
        }

        /// <summary>
        /// Restores the last saved delays from DeviceParameters. UnsentChanges is set so those
        /// values are sent again before the next lock or unlock request or before closing.
        /// </summary>
        private void ClearCommandExecute()
        {
            ReloadDelayTimes();
            UnsentChanges = true;
            IsChanged = false;
        }

        #endregion

        private bool SendUnlockRequestCommandCanExecute()
        {
            return !LockStateCommandInProcess && mLockInterface != null;
        }

        private void SendUnlockRequestCommandExecute()
        {
            QueueSystemModeToHardware(true);
        }

        private bool SendLockRequestCommandCanExecute()
        {
            return !LockStateCommandInProcess && mLockInterface != null;
        }

        private void SendLockRequestCommandExecute()
        {
            QueueSystemModeToHardware(false);
        }

        /// <summary>
        /// Only records the request. The command is sent by DetermineNextCommand, after any unsent
        /// delay times have gone out.
        /// </summary>
        private void QueueSystemModeToHardware(bool unlock)
        {
            mLastCommandWasUnlock = unlock;
            LockStateCommandInProcess = true;
            mPendingSetStateCommand = new SetSystemModeCommand(unlock ? SystemModes.Unlock : SystemModes.Lock, OnSetSystemModeCommandResponse);
        }

        #region Cancel Command

        /// <summary>
        /// With unsaved edits the user chooses save, discard or stay; otherwise a close is queued
        /// for the command loop.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            Log.Write("User input");
            if (IsChanged)
            {
                new DialogUnsavedChangesVM(mBoxHardware.Info, (toSave) =>
                {
                    OnCancelResponse(toSave);
                }).Launch();
            }
            else
            {
                mIsPendingClose = true;
            }
        }

        /// <summary>
        /// true saves and false discards before queuing the close; null leaves the window open with
        /// nothing changed.
        /// </summary>
        private void OnCancelResponse(bool? toSave)
        {
            if (toSave != null)
            {
                if (toSave.Value)
                {
                    SaveCommandExecute();
                }
                else
                {
                    ClearCommandExecute();
                }

                mIsPendingClose = true;
            }
            else
            {
                Log.Write("User canceled close");
            }
        }

        #endregion

        private bool ToggleAudioFeedbackCommandCanExecute()
        {
            return true;
        }

        private void ToggleAudioFeedbackCommandExecute()
        {

            AudioFeedbackIsEnabled = !AudioFeedbackIsEnabled;
            Log.Write($"User input: {nameof(AudioFeedbackIsEnabled)} set to {AudioFeedbackIsEnabled}");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// DeviceParameters holds the in-memory copy of the saved delays, written by
        /// SaveDelayTimes.
        /// </summary>
        private void ReloadDelayTimes()
        {
            LockDelayTime = mBoxHardware.DeviceParameters.LockDelayCount;
            UnlockDelayTime = mBoxHardware.DeviceParameters.UnlockDelayCount;
        }

        /// <summary>
        /// Both database writes run in a using block, so the connection is disposed even if one
        /// throws. The in-memory DeviceParameters are updated only after both writes succeed, so a
        /// later Clear reloads the last fully saved values.
        /// </summary>
        private void SaveDelayTimes()
        {
            Log.Write("Saving delay times to database");
            using (var conn = DalFactory.GetDbConnection(mBoxHardware.Info.DbConnectionString))
            {
                conn.Open();
                var deviceParametersDb = new ToolControl.Database.Update.DeviceParametersDb(conn);
                Log.Write($"Saving {nameof(LockDelayTime)} of {LockDelayTime} to database");
                deviceParametersDb.UpdateSingleParameter(ParameterNamesDevice.PIVLockDelayCount, valueLong: LockDelayTime);

                Log.Write($"Saving {nameof(UnlockDelayTime)} of {UnlockDelayTime} to database");
                deviceParametersDb.UpdateSingleParameter(ParameterNamesDevice.PIVUnlockDelayCount, valueLong: UnlockDelayTime);

            }

            mBoxHardware.DeviceParameters.LockDelayCount = LockDelayTime;
            mBoxHardware.DeviceParameters.UnlockDelayCount = UnlockDelayTime;
            Log.Write("Save succeeded");
        }

        /// <summary>
        /// Reports DeviceVersionOutdated when the hardware layer offers no SetSystemModeInterface,
        /// which the constructor reads as mLockInterface.
        /// </summary>
        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware)
        {
            if (toolboxHardware?.HardwareLayer?.SetSystemModeInterface == null)
            {
                return new ConditionInfo(ConditionCodes.DeviceVersionOutdated, ConditionLocations.LockDiagnosticsVMPreCondition);
            }

            return new ConditionInfo(ConditionCodes.None, ConditionLocations.LockDiagnosticsVMPreCondition);
        }
        #endregion

        #region Audio
        /// <summary>
        /// Plays the lock or unlock sound for the state last read by the polling query; the timer
        /// repeats it every 2000 ms.
        /// </summary>
        private void OnAudioRefreshTimerElapsed()
        {
            if (AudioFeedbackIsEnabled)
            {
                if (LockStateIsLocked)
                {
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Lock, "Locked"));
                }
                else
                {
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Unlock, "Unlocked"));
                }
            }
        }
        #endregion

        #region Command Control Flow


        /// <summary>
        /// boxHardware and its HardwareLayer are dereferenced without null checks below, so both
        /// must be present.
        /// </summary>
        public LockDiagnosticsVM(IDeviceInfo info, ToolboxHardware boxHardware, Action<object> callback) 
            : base($"{GUIStrings.Diagnostics}: {GUIStrings.LockBoard}\n{boxHardware?.HardwareLayer?.HwInfo}", info, HelpMenuKey.Diagnostics)
        {
            Log.Write("Launching lock diagnostics");
            mCallback = callback;
            // Switches the device into diagnostic mode; OnFinished switches it back to idle.
            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostic);
            mBoxHardware = boxHardware;
            mLockInterface = boxHardware.HardwareLayer.SetSystemModeInterface;
            // The editor starts from the saved delays, with IsChanged and UnsentChanges both
            // false.
            ReloadDelayTimes();

            #region Commands Setup

            LockDelayIncreaseCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LockDelayIncreaseCommand, HandlerType.UI, true)
            {
                CanExecuteDelegate = (x) => { return LockDelayIncreaseCommandCanExecute(); },
                ExecuteDelegate = (x) => { LockDelayIncreaseCommandExecute(); }
            };

            LockDelayDecreaseCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LockDelayDecreaseCommand, HandlerType.UI, true)
            {
                CanExecuteDelegate = (x) => { return LockDelayDecreaseCommandCanExecute(); },
                ExecuteDelegate = (x) => { LockDelayDecreaseCommandExecute(); }
            };

            UnlockDelayIncreaseCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UnlockDelayIncreaseCommand, HandlerType.UI, true)
            {
                CanExecuteDelegate = (x) => { return UnlockDelayIncreaseCommandCanExecute(); },
                ExecuteDelegate = (x) => { UnlockDelayIncreaseCommandExecute(); }
            };

            UnlockDelayDecreaseCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UnlockDelayDecreaseCommand, HandlerType.UI, true)
            {
                CanExecuteDelegate = (x) => { return UnlockDelayDecreaseCommandCanExecute(); },
                ExecuteDelegate = (x) => { UnlockDelayDecreaseCommandExecute(); }
            };

            SaveCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LockIDSaveButton, HandlerType.UI, true)
            {
                CanExecuteDelegate = (x) => { return SaveCommandCanExecute(); },
                ExecuteDelegate = (x) => { SaveCommandExecute(); }
            };
            ClearCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LockIDClearButton, HandlerType.UI, true)
            {
                CanExecuteDelegate = (x) => { return ClearCommandCanExecute(); },
                ExecuteDelegate = (x) => { ClearCommandExecute(); }
            };
            SendUnlockRequestCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LockIDSendUnlockRequestButton, HandlerType.UI, true)
            {
                CanExecuteDelegate = (x) => { return SendUnlockRequestCommandCanExecute(); },
                ExecuteDelegate = (x) => { SendUnlockRequestCommandExecute(); }
            };
            SendLockRequestCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LockIDSendLockRequestButton, HandlerType.UI, true)
            {
                CanExecuteDelegate = (x) => { return SendLockRequestCommandCanExecute(); },
                ExecuteDelegate = (x) => { SendLockRequestCommandExecute(); }
            };
            ToggleAudioFeedbackCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LockIDToggleAudioFeedbackCommand, HandlerType.UI, false)
            {
                CanExecuteDelegate = (x) => { return ToggleAudioFeedbackCommandCanExecute(); },
                ExecuteDelegate = (x) => { ToggleAudioFeedbackCommandExecute(); }
            };

            // The timer is created after the commands; AudioFeedbackIsEnabled starts and stops it.
            mAudioRefreshTimer = new PeriodicTimer(OnAudioRefreshTimerElapsed, AUDIO_INTERVAL_MILLISECONDS);
            #endregion

            // Starts the command loop. With nothing pending, the first pass sends a lock-state
            // query.
            DetermineNextCommand();
        }

        #region Command Control

        /// <summary>
        /// Sends at most one command per call, or closes. Priority: close after an error, queued
        /// delay send, queued lock or unlock request (preceded by unsent delays), requested close,
        /// then the polling query.
        /// </summary>
        private void DetermineNextCommand()
        {
            // Blocks the calling thread for 250 ms, which spaces each command after the previous
            // response; on the first call it delays the constructor.
            System.Threading.Thread.Sleep(250);
            // Once a command has failed, a requested close happens at once without further sends,
            // warning the user when the delays never reached the hardware.
            if (IsStatusError)
            {
                if (mIsPendingClose)
                {
                    if (UnsentChanges)
                    {
                        new MessageOverlayVM(GUIStrings.UnsavedChangesFailedWarning, Info).Launch();
                    }
                    Log.Write(Log.Type.Warning, "Closing window with status error");
                    CloseWindow();
                    return;
                }
            }
            if (mIsPendingSendDelayCommand)
            {
                mIsPendingSendDelayCommand = false;
                SendDelayTimesToHardware();
                return;
            }
            if (mPendingSetStateCommand != null)
            {
                // Delay times go first and the request stays queued. It is sent on a later pass,
                // once a successful delay response has cleared UnsentChanges.
                if (UnsentChanges)
                {
                    SendDelayTimesToHardware();
                    OnPropertyChanged(nameof(Footer));
                    return;
                }
                // The field is cleared before sending so the next pass does not send the same
                // request again.
                var commandToSend = mPendingSetStateCommand;
                mPendingSetStateCommand = null;
                OnPropertyChanged(nameof(Footer));
                SendCommandToHardware(commandToSend);
                return;
            }
            if (mIsPendingClose)
            {
                // Delay times are sent once more before closing unless the most recent command was
                // itself a delay send.
                if (UnsentChanges && !(mLastCommandSent is SetLockDelayCommand))
                {
                    SendDelayTimesToHardware();
                    return;
                }
                Log.Write("Closing window");
                CloseWindow();
                return;
            }
            // Nothing pending, so the lock state is polled; its response re-enters this method,
            // keeping the loop running.
            SendLockQueryRequest();
        }

        /// <summary>
        /// The timer is disposed before OnFinished so no sound is published after the window
        /// closes.
        /// </summary>
        private void CloseWindow()
        {
            Dispose();
            OnFinished();
        }

        private void Dispose()
        {
            if (mAudioRefreshTimer != null)
            {
                mAudioRefreshTimer.Dispose();
                mAudioRefreshTimer = null;
            }
        }

        /// <summary>
        /// With no lock interface nothing is sent and mLastCommandSent keeps its previous value.
        /// </summary>
        private void SendCommandToHardware(IHardwareCommandProvider command)
        {
            if (mLockInterface != null)
            {
                mLastCommandSent = command;
                mLockInterface.SendCommandToDevice(command);
            }
        }

        /// <summary>
        /// Both delays travel in one SetLockDelayCommand.
        /// </summary>
        private void SendDelayTimesToHardware()
        {
            Log.Write($"Sending UnlockDelayTime {UnlockDelayTime} and LockDelayTime {LockDelayTime} to hardware");
            SendCommandToHardware(new SetLockDelayCommand(UnlockDelayTime, LockDelayTime, OnSetLockDelayCommandResponse));
        }

        #region Hardware Data Processing

        private void SendLockQueryRequest()
        {
            SendCommandToHardware(new GetLockStateCommand(OnLockStateCommandResponse));
        }

        /// <summary>
        /// The command's own callback receives the result before the view model acts on it;
        /// LockStateIsLocked changes only on success.
        /// </summary>
        private void OnLockStateCommandResponse(CommandResults result, bool lockStateIsLocked, Action<CommandResults> callback)
        {
            callback?.Invoke(result);
            if (result == CommandResults.Success)
            {
                LockStateIsLocked = lockStateIsLocked;
            }

            // updateOnSuccess is false, so a successful poll neither logs nor clears an earlier
            // error status; only failures of the query are shown.
            UpdateStatus(result, ConditionLocations.LockDiagnosticsVMQueryRequest, false);
            DetermineNextCommand();
            #endregion
        }

        /// <summary>
        /// Logs and sets status for a response. Success clears the error only when updateOnSuccess
        /// is true. Incomplete and the three failure results set IsStatusError. For example, a poll
        /// returning Absent shows PIVDeviceAbsent at LockDiagnosticsVMQueryRequest.
        /// </summary>
        private void UpdateStatus(CommandResults result, ConditionLocations operationAttempted, bool updateOnSuccess = true)
        {
            if (updateOnSuccess || result != CommandResults.Success)
            {
                // mLastCommandSent is the command being answered, since the loop sends only one
                // command at a time.
                Log.Write($"Command {mLastCommandSent.GetHardwareCommand()} result {result} ({mLastCommandSent.Response})");
            }
            switch (result)
            {
                case CommandResults.Success:
                    if (updateOnSuccess)
                    {
                        IsStatusError = false;
                        StatusInfo = new ConditionInfo(ConditionCodes.None, operationAttempted);
                    }
                    break;
                case CommandResults.Incomplete:
                    IsStatusError = true;
                    StatusInfo = new ConditionInfo(ConditionCodes.PIVWakeUp, operationAttempted);
                    break;
                case CommandResults.Invalid:
                case CommandResults.Failure:
                case CommandResults.Absent:
                    IsStatusError = true;
                    StatusInfo = CreateFailure(result, operationAttempted);
                    break;
            }
        }

        /// <summary>
        /// Maps each failure result to its condition code; any other result gets PIVCommandFailure.
        /// </summary>
        private ConditionInfo CreateFailure(CommandResults result, ConditionLocations operationAttempted)
        {
            ConditionCodes conditionCode;
            switch (result)
            {
                case CommandResults.Absent:
                    conditionCode = ConditionCodes.PIVDeviceAbsent;
                    break;
                case CommandResults.Failure:
                    conditionCode = ConditionCodes.PIVUpdateFailure;
                    break;
                case CommandResults.Invalid:
                    conditionCode = ConditionCodes.PIVUpdateInvalid;
                    break;
                default:
                    conditionCode = ConditionCodes.PIVCommandFailure;
                    break;
            }
            return new ConditionInfo(conditionCode, operationAttempted);
        }

        #region Command Callbacks
        /// <summary>
        /// Clearing the in-process flag re-enables the lock and unlock buttons before the loop
        /// continues.
        /// </summary>
        private void OnSetSystemModeCommandResponse(CommandResults result)
        {
            UpdateStatus(result, mLastCommandWasUnlock ? ConditionLocations.LockIDUnlockRequestStatus : ConditionLocations.LockIDLockRequestStatus);
            LockStateCommandInProcess = false;
            DetermineNextCommand();
        }

        /// <summary>
        /// A failure leaves UnsentChanges set, so the delays are sent again before the next lock or
        /// unlock request.
        /// </summary>
        private void OnSetLockDelayCommandResponse(CommandResults result)
        {
            UpdateStatus(result, ConditionLocations.LockDiagnosticsSetLockDelayStatus);
            if (result == CommandResults.Success)
            {
                UnsentChanges = false;
            }
            DetermineNextCommand();
        }
        #endregion
        #endregion

        #region Event Handlers
        /// <summary>
        /// Returns the device to idle mode, runs the base finish, then notifies the caller with
        /// null.
        /// </summary>
        protected override void OnFinished()
        {
            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Idle);
            base.OnFinished();
            mCallback?.Invoke(null);
        }
        #endregion
        #endregion
    }
}
