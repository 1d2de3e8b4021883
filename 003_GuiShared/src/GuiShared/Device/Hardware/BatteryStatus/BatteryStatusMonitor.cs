/*
 * Tracks battery reports for one device. It keeps a bindable battery list, a selection and an
 * error hint, and reduces each report to an Ok, Low or Critical state that is mirrored into the
 * tool's status in the database. BatteryStatusUpdated is the entry point: it stores the report
 * (which refreshes the list), creates both timers on the first report, logs changes and plays AC
 * sounds, writes the database when the state level changes, runs the shutdown check and publishes
 * a noteable-change event. LogStatus writes the log, records per-slot insert, eject and error
 * events through a slot-keyed history, and restarts the 15-minute log timer. The power-check timer
 * reschedules itself from charge levels, plays prompt sounds and ends the shutdown grace period
 * begun by CheckForShutdownEvent. SetHardwareInterface must be called before the eject-mode
 * command can reach hardware.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using Common.Timers;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    /// <summary>
    /// The status-update path and the timer callbacks share mStatus, mCurrentBatteryStatusState and
    /// the shutdown flags. The two grace flags are volatile, so a write made on one thread is seen
    /// by reads on another.
    /// </summary>
    public class BatteryStatusMonitor : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Null until the first report. LogStatus stops and restarts it, so it fires only after
        /// STATUS_LOG_TIMEOUT_MSEC with no log written. Its handler logs again, which makes the
        /// logging periodic.
        /// </summary>
        private OneShotTimer mLogTimer;
        /// <summary>
        /// Null until the first report. Each elapse restarts it with the interval that
        /// OnPowerCheckTimerElapsed computed.
        /// </summary>
        private OneShotTimer mPowerCheckTimer;
        private readonly IDeviceInfoBase mInfo;
        /// <summary>
        /// Set when a LowBattery shutdown request is published, so that request goes out once.
        /// Cleared, with a LowBatteryCancelled publish, when the shutdown condition goes away.
        /// </summary>
        private bool mLowBatteryShutdownPending;
        /// <summary>
        /// Set when the shutdown condition is first seen. The next power-check elapse turns it into
        /// mShutdownGraceExpired, and only then are shutdown requests published.
        /// </summary>
        private volatile bool mShutdownGracePending;
        private volatile bool mShutdownGraceExpired;

        public enum BatteryStatusStates
        {
            Ok,
            Low,
            Critical
        }
        
        public BatteryStatusStates BatteryStatus => mCurrentBatteryStatusState;

        /// <summary>
        /// 15 min * 60 s * 1000 ms = 900000 ms.
        /// </summary>
        private const int STATUS_LOG_TIMEOUT_MSEC = 900000;//15 min
        /// <summary>
        /// The delay of the first power check after the first report. It is also the default and
        /// shortest repeat interval.
        /// </summary>
        private const int POWER_CHECK_TIMEOUT_MINIMUM_SEC = 30;
        /// <summary>
        /// Seeded from the database in the constructor. The first report is therefore compared with
        /// the persisted state, and only a real change is written back.
        /// </summary>
        private BatteryStatusStates mCurrentBatteryStatusState;
        private GuiShared.Device.Hardware.Interfaces.IMainHwInterface mHwInterface;

        #region Commands

        public ICommand SetBatteryEjectModeCommand { get; }
        public ICommand LaunchDetailsScreenCommand { get; }

        #endregion

        #region Observable Properties

        public ObservableCollectionRangeBase<BatteryDisplay> BatteryCollection { get; }
        /// <summary>
        /// When the list already holds as many items as the report, the items are replaced slot by
        /// slot. Otherwise the list is rebuilt. The selected index is saved first and written back
        /// afterwards, because replacing the items can change the selection.
        /// </summary>
        private void UpdateBatteryCollection()
        {
            if (BatteryCollection?.Count == Status?.BatteryStatuses?.Length)
            {
                int prevSelectIndex = mSelectedBatteryIndex;
                BatteryCollection.ModifyCollection(items =>
                    {
                        for (int batteryIndex = 0; batteryIndex < Status.BatteryStatuses.Length; ++batteryIndex)
                        {
                            BatteryDisplay oldItem = items[batteryIndex];
                            items[batteryIndex] = Status.BatteryStatuses[batteryIndex];
                            BatteryCollection.RefreshSingleItem(batteryIndex, oldItem, Status.BatteryStatuses[batteryIndex]);
                        }
                    },
                    false);
                SelectedBatteryIndex = prevSelectIndex;
            }
            else
            {
                int prevSelectIndex = mSelectedBatteryIndex;
                // A different battery count means slots appeared or vanished, so the whole list is
                // replaced.
                BatteryCollection.ClearAndAddRange(Status.BatteryStatuses.ToList());
                // Going through the setter raises SelectedBattery and recomputes ErrorDisplay for
                // the battery now at that index.
                SelectedBatteryIndex = prevSelectIndex;
            }

            // AC presence and the selected battery's flags both feed ErrorDisplay, so it is
            // recomputed after every report.
            ErrorDisplayRefresh();
        }

        /// <summary>
        /// Null when the index falls outside the current report's array, when there is no report,
        /// or when the index is negative. For example, index 2 with two batteries gives null.
        /// </summary>
        public BatteryDisplay SelectedBattery => (mSelectedBatteryIndex < 0 || mSelectedBatteryIndex >= (Status?.BatteryStatuses?.Length ?? 0)) ? null : Status.BatteryStatuses[mSelectedBatteryIndex];

        public int SelectedBatteryIndex
        {
            get => mSelectedBatteryIndex;
            set
            {
                // -1 is ignored, so a -1 that a bound list may set while its items are replaced
                // does not overwrite the stored index that UpdateBatteryCollection restores.
                if (value == -1) return;
                mSelectedBatteryIndex = value;
                OnPropertyChanged(nameof(SelectedBatteryIndex));
                OnPropertyChanged(nameof(SelectedBattery));
                ErrorDisplayRefresh();
            }
        }
        private int mSelectedBatteryIndex;

        public string ErrorDisplay
        {
            get => mErrorDisplay;
            set
            {
                if (mErrorDisplay != value)
                {
                    mErrorDisplay = value;
                    OnPropertyChanged(nameof(ErrorDisplay));
                }
            }
        }
        private string mErrorDisplay;

        /// <summary>
        /// Checks in priority order. With no selection the hint is null. A charge error that
        /// discharging can clear gives a message that depends on AC: remove AC while it is present,
        /// recovery active while it is absent. Any other error or power fault gives the
        /// tech-support message. Otherwise the hint is null.
        /// </summary>
        private void ErrorDisplayRefresh()
        {
            if (SelectedBattery == null)
            {
                ErrorDisplay = null;
            }
            else if (SelectedBattery.CanClearChargeErrorByDischarging == true)
            {
                if (Status.AC_Present == true)
                {
                    ErrorDisplay = GUIStrings.BatteryChargeErrorRemoveACPower;
                }
                else
                {
                    ErrorDisplay = GUIStrings.BatteryChargeErrorRecoveryActive;
                }
            }
            else if (SelectedBattery.HasError || SelectedBattery.BatteryState.HasPowerFault())
            {
                ErrorDisplay = GUIStrings.ContactTechSupport;
            }
            else
            {
                ErrorDisplay = null;
            }
        }

        public string EjectModeCommandString
        {
            // Offers Start while not in replace mode and Cancel while in it. IsEjectMode raises
            // this property's change whenever it is set.
            get => (mIsEjectMode == false) ? 
                GUIStrings.Start + ": " + GUIStrings.BatteryReplaceMode : 
                GUIStrings.Cancel + ": " + GUIStrings.BatteryReplaceMode;
        }

        public bool IsEjectMode
        {
            get => mIsEjectMode;
            set
            {
                // There is no equality check, so every set raises both notifications.
                mIsEjectMode = value;
                OnPropertyChanged(nameof(IsEjectMode));
                OnPropertyChanged(nameof(EjectModeCommandString));
            }
        }
        private bool mIsEjectMode;


        /// <summary>
        /// The eject command is created with this property and the predicate x =&gt; !x, which ties
        /// the command to this flag being false.
        /// </summary>
        public bool EjectCommandExecuting
        {
            get => mEjectCommandExecuting;
            set
            {
                mEjectCommandExecuting = value;
                OnPropertyChanged(nameof(EjectCommandExecuting));
            }
        }
        private bool mEjectCommandExecuting;

        public string SystemInfo
        {
            get => mSystemInfo;
            set
            {
                mSystemInfo = value;
                OnPropertyChanged(nameof(SystemInfo));
            }
        }
        private string mSystemInfo;

        #endregion

        /// <summary>
        /// Reads the persisted battery state before any report arrives. info is dereferenced at
        /// once, so it must not be null.
        /// </summary>
        public BatteryStatusMonitor(IDeviceInfoBase info)
        {
            mInfo = info;
            SystemInfo = mInfo.IdAndTimeStamp();
            mCurrentBatteryStatusState = DetermineBatteryStatusStateFromDb();
            Log.Write($"Battery status from db was {mCurrentBatteryStatusState}");

            // Log is used statically, so this subscription keeps the monitor referenced until
            // Dispose removes it.
            Log.LogRolloverEvent += OnLogRolloverEvent;

            BatteryCollection = mInfo.ObservableCollectionFactory.Create<BatteryDisplay>();

            SetBatteryEjectModeCommand = mInfo.CommandFactory.Create(
                    _ => SetBatteryEjectModeCommandExecute(),
                    this,
                    x => x.EjectCommandExecuting,
                    x => !x,
                    ConditionLocations.Wincc_TouchscreenPageDefineBattery_SetBatteryEjectMode_WindowsCommandSendingOut,
                    HandlerType.DisplayOverlay_Background,
                    true);

            // Each launch builds a new details overlay that receives this monitor.
            LaunchDetailsScreenCommand = mInfo.CommandFactory.Create(
                executeMethod: x => new BatteryDetailsOverlayVM(this, mInfo).Launch(),
                valueLocation: ConditionLocations.Wincc_TouchscreenPageDefineBattery_LaunchDetailsScreen_WindowsCommandSendingOut,
                handlerType: HandlerType.DisplayOverlay_Background,
                requiresSelection: true,
                localOverlayInstance: true);
        }

        /// <summary>
        /// Marks the command as running, then asks the hardware for the opposite of the current
        /// mode. IsEjectMode only flips later, in the result callback, and only on success.
        /// </summary>
        private void SetBatteryEjectModeCommandExecute()
        {
            EjectCommandExecuting = true;

            if (mHwInterface != null)
            {
                mHwInterface.SetBatteryEjectMode(
                    isEjectMode: !mIsEjectMode,
                    isUserRequest: true,
                    resultCallback: OnHwSetBatteryEjectModeResult);
            }
            else
            {
                // Without a hardware interface the same callback runs with ApplicationError. The
                // user sees the error overlay, and EjectCommandExecuting is reset as it would be
                // after a hardware reply.
                OnHwSetBatteryEjectModeResult(ConditionCodes.ApplicationError);
            }
        }

        /// <summary>
        /// On any result other than NoError an error overlay is shown and the mode stays as it was.
        /// On success the mode flips. Either way the running flag is cleared and a change is raised
        /// for the command property, so its bindings re-evaluate.
        /// </summary>
        private void OnHwSetBatteryEjectModeResult(ConditionCodes result)
        {
            if (result != ConditionCodes.NoError)
            {
                new ErrorMessageOverlayVM(new ConditionInfo(result, ConditionLocations.Wincc_TouchscreenPageDefineBattery__Undefined), mInfo).Launch();
            }
            else
            {
                IsEjectMode = !IsEjectMode;
            }

            EjectCommandExecuting = false;
            OnPropertyChanged(nameof(SetBatteryEjectModeCommand));
        }

        public void SetHardwareInterface(GuiShared.Device.Hardware.Interfaces.IMainHwInterface hw)
        {
            mHwInterface = hw;
        }

        /// <summary>
        /// Critical wins over Low. When both statuses are active, the state is Critical and
        /// LowBattery is switched off in the database only (onlyUpdateDb: true). For example,
        /// active {LowBattery, CriticalBattery} returns Critical and clears LowBattery. A missing
        /// tool id is filtered as -1.
        /// </summary>
        private BatteryStatusStates DetermineBatteryStatusStateFromDb()
        {
            BatteryStatusStates bss;
            bool clearLowBattery = false;
            using (var dbConn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConn.Open();
                var updateToolStatusesTo = new WcfToolStatusGetter(dbConn).FilterByToolId(mInfo.Device.ToolId ?? -1);
                bool hasLowStatus = updateToolStatusesTo.Any(s => s.StatusID == (int)ToolStatuses.LowBattery);

                if (updateToolStatusesTo.Any(s => s.StatusID == (int)ToolStatuses.CriticalBattery))
                {
                    bss = BatteryStatusStates.Critical;
                    if (hasLowStatus)
                    {
                        clearLowBattery = true;
                    }
                }
                else if (hasLowStatus)
                {
                    bss = BatteryStatusStates.Low;
                }
                else
                {
                    bss = BatteryStatusStates.Ok;
                }
            }


            // The Low clean-up runs after the query connection has been disposed.
            if (clearLowBattery)
            {
                DeviceStatusHelper.UpdateDeviceStatusState(
                    setStatusActive: false,
                    status: ToolStatuses.LowBattery,
                    info: mInfo,
                    toolId: (int)mInfo.Device.ToolId,
                    onlyUpdateDb: true,
                    saveToDB: true);
            }
            return bss;
        }
        /// <summary>
        /// Only on battery power (AC absent) can the result be Low or Critical; with AC present it
        /// is always Ok. The NanoFrontPanel configuration judges the summed usable charge of the
        /// UPS slots. Other configurations combine the external maximum charge with the UPS usable
        /// percentage.
        /// </summary>
        private BatteryStatusStates DetermineBatteryStatusStateFromBatteryControlStatus(BatteryControlStatus status)
        {
            if (status.AC_Present == false)
            {
                if (status.Config == BatteryControlConfig.NanoFrontPanel)
                {
                    //In this config, it is assumed that the UPS slot is in use.
                    int upsChargeLevelTotal =
                        status
                            .BatteryStatuses
                            .Where(bs => bs.UpsSlot == true)
                            .Sum(bs => bs.UsableChargeLevel);
                    // The thresholds are 2500 * 0.4 = 1000 for Critical and 2500 for Low. For
                    // example, UPS slots at 600 + 300 = 900 give Critical, and 600 + 1200 = 1800
                    // give Low.
                    if (upsChargeLevelTotal < (2500 * 0.4))
                    {
                        return BatteryStatusStates.Critical;
                    }
                    else if (upsChargeLevelTotal < 2500)
                    {
                        return BatteryStatusStates.Low;
                    }
                    else
                    {
                        return BatteryStatusStates.Ok;
                    }
                }
                else
                {
                    //Look at non-UPS battery    
                    int chargeLevel = status.ExternalBatteryChargeMax;
                    //Look at UPS batteries
                    int upsLevel = status.UPS_Battery?.UsableChargePercentage ?? 0;

                    // Critical needs both values low. For example, external 1400 with UPS 60 is
                    // not Critical because the UPS is at 50 or more. It is then Low if external
                    // batteries are present (1400 < 2100).
                    if ((chargeLevel < 1500 && upsLevel < 50))
                    {
                        return BatteryStatusStates.Critical;
                    }
                    else if ((chargeLevel < 2100 && status.HasExternalBatteries == true) ||
                            (upsLevel < 75 && status.HasExternalBatteries == false))
                    {
                        return BatteryStatusStates.Low;
                    }
                    else
                    {
                        return BatteryStatusStates.Ok;
                    }
                }
            }
            else
            {
                return BatteryStatusStates.Ok;
            }
        }

        /// <summary>
        /// Fires after 15 minutes without a log. LogStatus restarts the timer, which repeats the
        /// cycle.
        /// </summary>
        private void OnLogTimerElapsed()
        {
            LogStatus(Status, null);
        }

        /// <summary>
        /// The timers are set to null, so the null-conditional calls in LogStatus and
        /// OnPowerCheckTimerElapsed skip them afterwards.
        /// </summary>
        public void Dispose()
        {
            Log.LogRolloverEvent -= OnLogRolloverEvent;

            if (mLogTimer != null)
            {
                mLogTimer.Dispose();
                mLogTimer = null;
            }
            if (mPowerCheckTimer != null)
            {
                mPowerCheckTimer.Dispose();
                mPowerCheckTimer = null;
            }
        }

        /// <summary>
        /// Writes the current status again after a log rollover. Nothing is written before the
        /// first report has arrived.
        /// </summary>
        private void OnLogRolloverEvent()
        {
            if (Status != null)
            {
                LogStatus(Status, null);
            }
        }

        /// <summary>
        /// The setter raises a change and rebuilds the battery list on every set, even when the
        /// same object is assigned again.
        /// </summary>
        public BatteryControlStatus Status
        {
            get => mStatus;
            set
            {
                mStatus = value;
                OnPropertyChanged(nameof(Status));
                UpdateBatteryCollection();
            }
        }
        private BatteryControlStatus mStatus;

        /// <summary>
        /// Status is assigned first, so the battery list, the state derivation and any timer
        /// callback all see the new report. The first report (previous Status null) creates the
        /// timers. Later reports log only when HasLoggableChange says so. At most one
        /// noteable-change event is published per call.
        /// </summary>
        public void BatteryStatusUpdated(BatteryControlStatus newStatus)
        {
            var oldStatus = Status;
            bool doNoteableEventForVMUpdates = false;            

            Status = newStatus;

            if (oldStatus == null)
            {
                doNoteableEventForVMUpdates = true;

                // Both timers are created before LogStatus runs, so its Start at the end applies
                // to this new log timer. The power-check timer is started directly, 30 s out.
                mLogTimer = new OneShotTimer(OnLogTimerElapsed, STATUS_LOG_TIMEOUT_MSEC);
                mPowerCheckTimer = new OneShotTimer(OnPowerCheckTimerElapsed, POWER_CHECK_TIMEOUT_MINIMUM_SEC * 1000);
                mPowerCheckTimer.Start();

                LogStatus(newStatus, "INITIAL BATTERY STATUS");
            }
            else if (oldStatus.HasLoggableChange(newStatus))
            {
                LogStatus(newStatus, "BATTERY STATUS CHANGED");
                doNoteableEventForVMUpdates = true;

                // AC sounds play only on a flip of AC presence, and only inside a loggable change.
                if (newStatus.AC_Present != oldStatus.AC_Present)
                {
                    if (newStatus.AC_Present == true)
                    {
                        mInfo.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ACPowerSupplyConnected));
                    }
                    else
                    {
                        mInfo.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ACPowerSupplyRemoved));
                    }
                }
            }

            // When the derived level differs from the stored one, the database status moves from
            // the old level's list to the new one's. Ok maps to null, so Ok to Low sets only
            // LowBattery.
            var newBatteryStatusState = DetermineBatteryStatusStateFromBatteryControlStatus(Status);
            if (newBatteryStatusState != mCurrentBatteryStatusState)
            {
                doNoteableEventForVMUpdates = true;
                Log.Write("Updating db battery status");
                DeviceStatusHelper.Change(
                    info: mInfo,
                    deviceLocationId: mInfo.DeviceLocation.Id,
                    toolId: mInfo.Device.ToolId,
                    fromStatusStates: BatteryStateToToolStatusUpdate(mCurrentBatteryStatusState),
                    toStatusStates: BatteryStateToToolStatusUpdate(newBatteryStatusState)
                );
                mCurrentBatteryStatusState = newBatteryStatusState;
            }

            SystemInfo = mInfo.IdAndTimeStamp();

            // Runs on every report, including when the level did not change.
            CheckForShutdownEvent(newStatus);

            if (doNoteableEventForVMUpdates == true)
            {
                mInfo.EventManager.GetEvent<Events.BatteryStatusNoteableChangeEvent>().Publish(this);
            }
        }

        /// <summary>
        /// Runs a small state machine. A null check result leaves all flags untouched. A result
        /// that does not trigger shutdown clears both grace flags and cancels a pending low-battery
        /// shutdown. A triggering result first starts a grace period and publishes nothing. Only
        /// after the power-check timer has expired the grace does it publish BatteryDamaged
        /// (critical) or LowBattery (once, guarded by mLowBatteryShutdownPending).
        /// </summary>
        private void CheckForShutdownEvent(BatteryControlStatus status)
        {
            var tpl = status == null ? null : BatteryShutdownConstants.ShutdownCheck(status);

            if (tpl == null)
            {
                return;
            }

            const bool SHOW_MESSAGE = false;
            const string FAKE_VM_NAME = "BatteryStatusMonitor";

            if (tpl.Value.shouldTriggerShutdown == false)
            {
                mShutdownGracePending = false;
                mShutdownGraceExpired = false;

                if (mLowBatteryShutdownPending == true)
                {
                    mLowBatteryShutdownPending = false;
                    mInfo.EventManager.GetEvent<Events.ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.LowBatteryCancelled, FAKE_VM_NAME, SHOW_MESSAGE));
                }

                return;
            }

            if (mShutdownGraceExpired == false)
            {
                if (mShutdownGracePending == false)
                {
                    Log.Write(Common.Log.Type.WARNING, "Pending battery shutdown grace period beginning");
                    // This call runs while mShutdownGracePending is still false, so it restarts
                    // the power-check timer without expiring the grace at once. The flag is set
                    // only afterwards. The next elapse, at least 30 s later, then expires the
                    // grace and calls back here.
                    OnPowerCheckTimerElapsed();
                    mShutdownGracePending = true;
                }
                return;
            }

            // The critical case has no pending flag, so BatteryDamaged is published on each check
            // after expiry for as long as the condition holds.
            if (tpl.Value.isCritical == true)
            {
                mInfo.EventManager.GetEvent<Events.ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.BatteryDamaged, FAKE_VM_NAME, SHOW_MESSAGE));
            }
            else if (mLowBatteryShutdownPending == false)
            {
                mLowBatteryShutdownPending = true;
                mInfo.EventManager.GetEvent<Events.ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.LowBattery, FAKE_VM_NAME, SHOW_MESSAGE));
            }
        }

        /// <summary>
        /// Returns the tool statuses that represent a level. Ok returns null, meaning no battery
        /// status is active, and any other enum value throws.
        /// </summary>
        private List<ToolStatuses> BatteryStateToToolStatusUpdate(BatteryStatusStates state)
        {
            switch (state)
            {
                case BatteryStatusStates.Critical: return new List<ToolStatuses>() { ToolStatuses.CriticalBattery };
                case BatteryStatusStates.Low: return new List<ToolStatuses>() { ToolStatuses.LowBattery };
                case BatteryStatusStates.Ok: return null;
                default: throw new NotImplementedException(state.ToString());
            }
        }

        /// <summary>
        /// The log timer is stopped first and restarted last, so the 15-minute period counts from
        /// this log. The work between is text log, then per-slot events, then the device update.
        /// </summary>
        private void LogStatus(BatteryControlStatus statusToLog, string eventDescription)
        {
            mLogTimer?.Stop();

            Log.Write(statusToLog.LogInfo(eventDescription));

            ReportBatteryChanges(statusToLog.BatteryStatuses);

            new BatteryStatusDeviceUpdater(statusToLog, mInfo.EventInfo).ManageUpdate(new LogInfo(mInfo.DbConnectionString, -1, DateTime.UtcNow), mInfo.EventManager, true);

            mLogTimer?.Start();
        }

        /// <summary>
        /// Keyed by slot number plus the UPS flag, so UPS slot 1 and external slot 1 are tracked
        /// separately. Built lazily on the first report.
        /// </summary>
        private Dictionary<(int slot, bool isUps), BatterySlotEventInfo> mBatterySlotEventInfoDictionary;

        /// <summary>
        /// Reports battery errors to the device status and writes event logs
        ///   * Event log is called on battery removed or inserted
        ///   * Event log called on any power error OR bad data error
        /// </summary>
        /// <param name="batteries"></param>
        private void ReportBatteryChanges(BatteryDisplay[] batteries)
        {
            // BatteryError is set active when any battery has an error or power fault and cleared
            // otherwise. It is skipped when the device has no tool id.
            if (mInfo.Device.ToolId != null)
            {
                DeviceStatusHelper.UpdateDeviceStatusState(
                    setStatusActive: batteries.Any(b => b.HasError || b.BatteryState.HasPowerFault()),
                    status: ToolStatuses.BatteryError,
                    info: mInfo,
                    toolId: mInfo.Device.ToolId.Value,
                    onlyUpdateDb: false,
                    saveToDB: true);
            }

            //This dictionary will let us track a full history of what changed in each slot
            if (mBatterySlotEventInfoDictionary == null)
            {
                List<BatteryDisplay> batteriesFromDb;
                //Initialize
                using (var dbConn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConn.Open();

                    // Seeds the history from the stored batteries, leaving out those with data
                    // errors. A battery that was present before a restart and is still present
                    // then yields no insert event.
                    batteriesFromDb =
                        new BatteryDb(dbConn)
                        .GetListOfAll()
                        .Select(b => b.Clone<BatteryDisplay>())
                        .Where(b => !b.HasDataError)
                        .ToList();
                }

                mBatterySlotEventInfoDictionary = new Dictionary<(int slot, bool isUps), BatterySlotEventInfo>();
                foreach (var battery in batteriesFromDb)
                {
                    mBatterySlotEventInfoDictionary.Add(MakeKey(battery), new BatterySlotEventInfo(battery));
                }
            }

            List<WcfEventLog> eventLogs = new List<WcfEventLog>();

            foreach (var actualBat in batteries)
            {
                BatterySlotEventInfo ese;
                // A slot not seen before gets an entry with no battery, so a battery present in it
                // counts as newly inserted.
                if (mBatterySlotEventInfoDictionary.TryGetValue(MakeKey(actualBat), out ese) == false)
                {
                    ese = new BatterySlotEventInfo(null);
                    mBatterySlotEventInfoDictionary.Add(MakeKey(actualBat), ese);
                }

                bool hasOld = ese.Battery?.BatteryState.IsBatteryPresent() == true;
                bool hasNew = actualBat.BatteryState.IsBatteryPresent();
                // Validity means present and free of data errors. A present but invalid battery
                // still counts as present for the insert and eject tests.
                bool hasOldAndValid = hasOld && !ese.Battery.HasDataError;
                bool hasNewAndValid = hasNew && !actualBat.HasDataError;

                if(hasNew && hasNewAndValid == false)
                {
                    //There is a battery present, but it is invalid
                    Log.Write(Log.Type.WARNING, "\r\nBattery Validation Errors:\r\n" + string.Join(Environment.NewLine, WcfBatteryValidator.Validate(actualBat).Select(e => "- " + e.ToDisplayString())) + "\r\n");
                }

                //Get the battery SN
                var lastValid = ese.LastValidSerialNumber;
                // The serial to compare is the new one when valid, else the last valid one
                // remembered. A change counts only when both serials are known and differ. For
                // example, swapping battery A for B between two reports logs an eject of A and an
                // insert of B, although the slot never looked empty.
                var best = hasNewAndValid ? actualBat.SerialNumber : ese.LastValidSerialNumber;
                //Change if Different
                bool sNChanged = best != null && lastValid != null && !best.Equals(lastValid);

                //For changes in battery presence
                if (sNChanged)
                {
                    // A new battery clears the charge, failed and data throttles, so its errors
                    // are logged at once. PwrFault is not reset.
                    ese.ChargeErr = null;
                    ese.FailedErr = null;
                    ese.DataInvalid = null;
                }

                // The eject event names the old serial only when the old battery was valid,
                // otherwise "ERROR".
                if ((hasOld && !hasNew) || sNChanged)
                {
                    //battery has been removed
                    string ejectedSN;
                    if (hasOldAndValid)
                    {
                        ejectedSN = ese.Battery.SerialNumber;
                    }
                    else
                    {
                        ejectedSN = "ERROR";
                    }

                    eventLogs.Add(BatteryLogBuilder.Ejected(null, ejectedSN, actualBat.Slot, actualBat.UpsSlot, mInfo.EventInfo));
                }
                // The insert event names the new serial only when the new battery is valid,
                // otherwise "ERROR".
                if ((hasNew && !hasOld) || sNChanged)
                {
                    //battery has been inserted
                    string insertedSN;
                    if (hasNewAndValid)
                    {
                        insertedSN = actualBat.SerialNumber;
                    }
                    else
                    {
                        insertedSN = "ERROR";
                    }

                    eventLogs.Add(BatteryLogBuilder.Inserted(null, insertedSN, actualBat.Slot, actualBat.UpsSlot, mInfo.EventInfo));
                }
                
                // Label for the error events: the new valid serial; else the old valid serial with
                // "?" appended, marking it as assumed; else "ERROR".
                string sN = "ERROR";
                if (hasNewAndValid)
                {
                    sN = actualBat.SerialNumber;
                }
                else if (hasOld == true && hasOldAndValid == true)
                {
                    sN = ese.Battery.SerialNumber + "?";
                }

                // Each error kind is logged at most once per 24 hours per slot. For example, a
                // fault logged at 08:00 is skipped at 20:00 and logged again at 08:00 the next
                // day. The power-fault check runs even with no battery present, and then uses the
                // label "DISCONNECTED".
                if (ese.PwrFault == null || 
                    DateTime.UtcNow.Subtract(ese.PwrFault.Value).TotalHours >= 24)
                {
                    if (actualBat.BatteryState.HasPowerFault())
                    {
                        string ss = hasNew ? sN : "DISCONNECTED";
                        eventLogs.Add(BatteryLogBuilder.BatteryPowerFaultError(null, ss, actualBat.Slot, actualBat.UpsSlot, mInfo.EventInfo));
                        ese.PwrFault = DateTime.UtcNow;
                    }
                }

                if (hasNew == true)
                {
                    if(ese.ChargeErr == null || 
                        DateTime.UtcNow.Subtract(ese.ChargeErr.Value).TotalHours >= 24)
                    {
                        // A failed error takes precedence, so a charge error is logged only when
                        // the battery has not also failed.
                        if (actualBat.HasChargeError && !actualBat.HasFailedError)
                        {
                            eventLogs.Add(BatteryLogBuilder.BatteryChargeError(null, sN, actualBat.Slot, actualBat.UpsSlot, mInfo.EventInfo));
                            ese.ChargeErr = DateTime.UtcNow;
                        }
                    }

                    if (ese.FailedErr == null ||
                        DateTime.UtcNow.Subtract(ese.FailedErr.Value).TotalHours >= 24)
                    {
                        if (actualBat.HasFailedError)
                        {
                            eventLogs.Add(BatteryLogBuilder.BatteryFailedError(null, sN, actualBat.Slot, actualBat.UpsSlot, mInfo.EventInfo));
                            ese.FailedErr = DateTime.UtcNow;
                        }
                    }

                    if (ese.DataInvalid == null || 
                        DateTime.UtcNow.Subtract(ese.DataInvalid.Value).TotalHours >= 24)
                    {
                        if (actualBat.HasDataError)
                        {
                            eventLogs.Add(BatteryLogBuilder.DataInvalid(null, sN, actualBat.Slot, actualBat.UpsSlot, mInfo.EventInfo));
                            ese.DataInvalid = DateTime.UtcNow;
                        }
                    }
                }

                // Stores this reading as the old state for the next report. The Battery setter
                // also refreshes LastValidSerialNumber.
                ese.Battery = actualBat.Clone();
            }
            
            if (eventLogs.Count > 0)
            {
                // All events from one report are saved in a single call, and only when there is at
                // least one.
                mInfo.SaveEventLogsToDatabase(eventLogs);
            }
        }

        /// <summary>
        /// The same key is used for batteries seeded from the database and for live readings, so
        /// both land on the same slot history.
        /// </summary>
        internal static (int slot, bool isUps) MakeKey(WcfBattery battery)
        {
            return (battery.Slot, battery.UpsSlot);
        }

        /// <summary>
        /// Per-slot memory between reports: the last battery seen, the last serial that passed
        /// validation, and when each error kind was last logged.
        /// </summary>
        private class BatterySlotEventInfo
        {
            private BatteryDisplay mBattery;

            public BatterySlotEventInfo(BatteryDisplay battery)
            {
                Battery = battery;
            }
            
            public BatteryDisplay Battery
            {
                get => mBattery;
                set
                {
                    mBattery = value;

                    // A null result from the validator means the serial is valid. An invalid
                    // reading therefore leaves the previous valid serial in place, which lets a
                    // battery swap be detected.
                    if(WcfBatteryValidator.ValidateSerialNumber(Battery?.SerialNumber) == null)
                    {
                        LastValidSerialNumber = Battery.SerialNumber;
                    }
                }
            }
            
            public string LastValidSerialNumber { get; private set; }

            /// <summary>
            /// Time of the last logged event of each kind, in UTC. Null until the first such event.
            /// </summary>
            public DateTime? ChargeErr { get; set; } = null;
            public DateTime? FailedErr { get; set; } = null;
            public DateTime? PwrFault { get; set; } = null;
            public DateTime? DataInvalid { get; set; } = null;
        }


        /// <summary>
        /// 1800 s = 30 min. This is the spacing of the AC unplug prompt.
        /// </summary>
        private const int POWER_CHECK_TIMEOUT_SEC = 1800; // 30 minutes
        /// <summary>
        /// Starting at 1800 means the first check that adds its interval exceeds 1800, so the first
        /// prompt plays at once.
        /// </summary>
        private int mSecondsSinceLastUnplugACPowerPrompt = POWER_CHECK_TIMEOUT_SEC; // Start high and fire on first iteration
        
        /// <summary>
        /// Stops the timer, does all the work inside a try, then restarts the timer. The interval
        /// defaults to 30 s and can only be lengthened by the on-battery branches. An exception is
        /// logged, and the timer still restarts.
        /// </summary>
        private void OnPowerCheckTimerElapsed()
        {
            mPowerCheckTimer?.Stop();
            int repeatSeconds = POWER_CHECK_TIMEOUT_MINIMUM_SEC;

            try
            {
                if (Status == null)
                {
                    Log.Write(Common.Log.Type.WARNING, "Status unexpectedly NULL ... skipping all handling");
                }
                else
                {

                    // Reaching this point with a grace pending means at least one interval has
                    // passed since the grace began. The expired flag is set before calling
                    // CheckForShutdownEvent, so that call publishes the shutdown request.
                    if (mShutdownGracePending)
                    {
                        mShutdownGraceExpired = true;
                        Log.Write(Common.Log.Type.WARNING, "Pending battery shutdown grace period expired");
                        // Now can proceed to messaging of battery critically low
                        CheckForShutdownEvent(Status);
                    }

                    if (Status.AC_Present == false)
                    {
                        if (Status.Config == BatteryControlConfig.NanoFrontPanel)
                        {
                            repeatSeconds = 60; //Every minute
                        }
                        else if (Status.Config == BatteryControlConfig.WithUPS)
                        {
                            if (Status.CanClearUpsChargeErrorByDischarging() == false)
                            {
                                mInfo.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.BatteryErrorNoAC_ConnectBattery));
                            }

                            //Look at UPS batteries                        
                            int ups = Status.UPS_Battery.ChargePercentage; //Percent

                            if (ups < 50)
                            {
                                repeatSeconds = POWER_CHECK_TIMEOUT_MINIMUM_SEC; //Every 30 seconds
                            }
                            else if (ups < 60)
                            {
                                repeatSeconds = 60; //Every minute
                            }
                            else if (ups < 70)
                            {
                                repeatSeconds = 120; //Every two minutes
                            }
                            else
                            {
                                repeatSeconds = 180; //Every three minutes
                            }
                        }
                        else if (Status.Config != BatteryControlConfig.None) //None is very unlikely here (example GuiHoused with BKM)
                        {
                            //Look at non-UPS battery
                            int ext = Status.ExternalBatteryChargeMax;

                            if (ext < 2100)
                            {
                                if (Status.BatteryHasRecoverableChargeError == false)
                                {
                                    //If battery is Missing, Unusable or Faulty, then not recoverable        
                                    mInfo.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.BatteryRecoveryNoACCheckBattery));
                                }

                                if (ext < 1500)
                                {
                                    repeatSeconds = 60; //Every minute
                                }
                                else
                                {
                                    repeatSeconds = 120; //Every two minutes
                                }
                            }
                        }
                    }

                    // While AC is present the interval stays at 30 s, so the counter grows by 30
                    // per check. It prompts at 1830 (> 1800), resets to 30, and prompts again 60
                    // checks later, which is 30 minutes. In any other state it resets to 1800, so
                    // a new occurrence prompts immediately.
                    if (Status.AC_Present == true && Status.ExternalBatteryHasRecoverableChargeError)
                    {
                        mSecondsSinceLastUnplugACPowerPrompt += repeatSeconds;
                        if (mSecondsSinceLastUnplugACPowerPrompt > POWER_CHECK_TIMEOUT_SEC)
                        {
                            mInfo.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.BatteryRecoveryACConnectedUnplug));
                            mSecondsSinceLastUnplugACPowerPrompt = repeatSeconds;
                        }
                    }
                    else
                    {
                        mSecondsSinceLastUnplugACPowerPrompt = POWER_CHECK_TIMEOUT_SEC;
                    }
                }
            }
            catch(Exception e)
            {
                Log.Write(e);
            }

            // The timer is always restarted with the computed interval in milliseconds; Dispose
            // having set the timer to null stops the cycle.
            mPowerCheckTimer?.Start(repeatSeconds * 1000);
        }
    }
}
