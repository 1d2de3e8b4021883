/*
 * Runs the lock motor until a sensor reports the requested state, then reports the outcome through
 * a callback. Lock or Unlock starts a run by powering the driver, storing the callback and arming
 * a 3 s timeout. A run ends one of two ways: a matching sensor change stops the motor after a
 * configurable extra delay, or the timeout stops it and reports failure. Sensor changes arrive
 * through a callback registered in the constructor, and changes seen while no run is active are
 * reported as spontaneous errors. The caller, the timer thread and the dispatched stop action all
 * read and write shared state such as mRun, mIsLocking and mCompletedCallback without locks.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.LockSystem
{
    public class LockManager
    {
        private const string LOG_PREFIX = "LOCK";
        private const int TIMEOUT_MS = 3000;

        /// <summary>
        /// Extra time in milliseconds that the motor keeps running after the sensor reaches the
        /// target, used by the stop action in LockSensorChanged. Both default to 0.
        /// </summary>
        public int LockDelay_ms { get; set; }
        public int UnlockDelay_ms { get; set; }

        /// <summary>
        /// Sampled once at construction and updated on every sensor change.
        /// </summary>
        public bool IsLocked { get; private set; }

        #region Run

        private readonly Action<bool> mPowerController;
        private readonly Action<bool> mSleepController;
        private readonly Action<bool> mDriveController;
        private readonly Action<Action> mPriorityDispatcher;
        private readonly Action mDiagnosticsLogger;
        private readonly Func<bool> mIsLockedCallback;
        private readonly Action<ReportErrorStateErrors, byte[]> mReportError;

        private bool mRun;
        private bool mIsLocking;
        /// <summary>
        /// Starts true so the first run logs diagnostics. A timeout sets it back to true, so the
        /// next run after a failure is logged too.
        /// </summary>
        private bool mLogNextGoodRun = true;
        /// <summary>
        /// Limits spontaneous-change reports from sensor changes to one, until the next StartRun
        /// clears it.
        /// </summary>
        private bool mSpontaneousConditionSent;

        private Timer mTimeoutTimer;
        private Action<HardwareResponseCodes> mCompletedCallback;

        /// <summary>
        /// Acts only when the value changes. Starting enables power, then releases sleep, then
        /// enables drive; stopping does the same in reverse. mRun is assigned last, so a callback
        /// that throws leaves Run at its old value even if some pins have already changed.
        /// </summary>
        public bool Run
        {
            get => mRun;
            set
            {
                if (mRun != value)
                {
                    if (value == true)
                    {
                        mPowerController(true);
                        mSleepController(false);
                        mDriveController(true);
                    }
                    else
                    {
                        mDriveController(false);
                        mSleepController(true);
                        mPowerController(false);
                    }

                    mRun = value;
                }
            }
        }

        #endregion

        public LockManager(Action<bool> driveController, Action<bool> sleepController, Action<bool> powerController, Func<bool> isLockedCallback,
            Action logDiagnosticsCallback, Action<ReportErrorStateErrors, byte[]> reportError, Action<Action<bool>> addLockSensorChangeCallback, Action<Action> priorityDispatcher)
        {
            mIsLockedCallback = isLockedCallback;
            // The sensor is read before any callback fields are set, and the sensor-change
            // callback is registered last, so no change can reach LockSensorChanged before the
            // timer exists.
            IsLocked = mIsLockedCallback();

            mDriveController = driveController;
            mSleepController = sleepController;
            mPowerController = powerController;
            mPriorityDispatcher = priorityDispatcher;

            mDiagnosticsLogger = logDiagnosticsCallback;
            mReportError = reportError;


            // System.Timers.Timer raises Elapsed on a thread-pool thread. AutoReset stays at its
            // default, so the handler stops the timer to prevent repeats.
            mTimeoutTimer = new Timer { Interval = TIMEOUT_MS };
            mTimeoutTimer.Elapsed += OnTimeoutTimer_Elapsed;

            addLockSensorChangeCallback(LockSensorChanged);
        }


        public void Dispose()
        {
            try
            {
                Run = false;
            }
            catch (Exception)
            {
                DisplayLogHelper.Add(LOG_PREFIX, "Dispose failed");
            }

            if (mTimeoutTimer != null)
            {
                mTimeoutTimer.Stop();
                mTimeoutTimer.Elapsed -= OnTimeoutTimer_Elapsed;
                mTimeoutTimer.Dispose();
                mTimeoutTimer = null;
            }
        }

        public void Unlock(Action<HardwareResponseCodes> callback)
        {
            StartRun(false, callback);
        }

        public void Lock(Action<HardwareResponseCodes> callback)
        {
            StartRun(true, callback);
        }

        /// <summary>
        /// A run already in progress answers Busy without touching mIsLocking. A target equal to
        /// the last known sensor state answers Success without moving the motor. Otherwise the
        /// callback is stored before the motor starts, so a later sensor change or timeout can find
        /// it.
        /// </summary>
        private void StartRun(bool isLocking, Action<HardwareResponseCodes> callback)
        {
            if (Run == true)
            {
                DisplayLogHelper.Add(LOG_PREFIX, "Lock already running");
                callback?.Invoke(HardwareResponseCodes.Busy);
                return;
            }

            mSpontaneousConditionSent = false;
            mIsLocking = isLocking;
            if (isLocking == IsLocked)
            {
                callback?.Invoke(HardwareResponseCodes.Success);
                return;
            }

            try
            {
                mCompletedCallback = callback;
                Run = true;
                // Diagnostics run after the motor has started and before the timeout is armed, so
                // their duration adds to the 3 s allowed for the run.
                if (mLogNextGoodRun == true)
                {
                    try
                    {
                        DisplayLogHelper.Add(LOG_PREFIX, "Trying to get good lock run reference");
                        mDiagnosticsLogger?.Invoke();
                    }
                    catch (Exception)
                    {
                        DisplayLogHelper.Add(LOG_PREFIX, "Failure to log diagnostics");
                    }
                    finally
                    {
                        mLogNextGoodRun = false;
                    }
                }
                mTimeoutTimer.Start();
            }
            catch (Exception ex)
            {
                // An exception from the pin callbacks, from starting the timer or from elsewhere
                // in this block is reported with the failure code for the requested direction.
                var result = mIsLocking ? HardwareResponseCodes.LockFailed : HardwareResponseCodes.UnlockFailed;
                DisplayLogHelper.Add(LOG_PREFIX, $"{result} = {ex.Message}");
                callback?.Invoke(result);
            }
        }

        /// <summary>
        /// Runs on a timer thread. The failure code is sent even if stopping the motor threw, and
        /// the next run is flagged for diagnostics logging.
        /// </summary>
        private void OnTimeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            mTimeoutTimer.Stop();
            mLogNextGoodRun = true;
            try
            {
                try
                {
                    mDiagnosticsLogger?.Invoke();
                }
                catch (Exception)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, "Failure to log diagnostics");
                }
                Run = false;
            }
            catch (Exception)
            {
                DisplayLogHelper.Add(LOG_PREFIX, "Failure to stop run");
            }

            DisplayLogHelper.Add(LOG_PREFIX, "TIMEOUT");
            mCompletedCallback?.Invoke(mIsLocking ? HardwareResponseCodes.LockFailed : HardwareResponseCodes.UnlockFailed);
        }

        private volatile bool mStoppingRun;

        /// <summary>
        /// For example, if a lock run is active and the sensor now reports locked, the stop path is
        /// taken; if it reports unlocked during a lock run, the change is only logged. mStoppingRun
        /// stops a second matching change, arriving before the stop action finishes, from
        /// dispatching another stop.
        /// </summary>
        public void LockSensorChanged(bool isLocked)
        {
            IsLocked = isLocked;
            DisplayLogHelper.Add(LOG_PREFIX, $"{nameof(isLocked)}={isLocked}");
            if (Run == true)
            {
                if ((mIsLocking == IsLocked) && (mStoppingRun == false))
                {
                    mTimeoutTimer.Stop();
                    mStoppingRun = true;

                    var sw = new Stopwatch();
                    sw.Start();

                    // The stop action goes through the supplied dispatcher, which may run it on
                    // another thread. It busy-waits until the stopwatch passes the delay for the
                    // current direction. With LockDelay_ms at 50, the motor keeps driving about 50
                    // ms past the sensor change before Run is cleared.
                    mPriorityDispatcher(() =>
                    {
                        var threadStart = sw.ElapsedMilliseconds;
                        var delay = mIsLocking ? LockDelay_ms : UnlockDelay_ms;
                        while (sw.IsRunning && sw.ElapsedMilliseconds < delay) ;
                        var preStop = sw.ElapsedMilliseconds;

                        try
                        {
                            Run = false;
                        }
                        catch (Exception)
                        {
                            DisplayLogHelper.Add(LOG_PREFIX, "Failed to stop run");
                        }
                        var postStop = sw.ElapsedMilliseconds;
                        sw.Stop();
                        DisplayLogHelper.Add(LOG_PREFIX, $"{nameof(mIsLocking)}={mIsLocking};{nameof(delay)}={delay};{nameof(threadStart)}={threadStart};{nameof(preStop)}={preStop};{nameof(postStop)}={postStop};");
                        // The sensor is read again after stopping. A mismatch with the requested
                        // direction gives LockFailed; otherwise the result is Success.
                        var result = ((mIsLocking != mIsLockedCallback()) ? HardwareResponseCodes.LockFailed : HardwareResponseCodes.Success);

                        mStoppingRun = false;
                        // The callback is handed to the thread pool so the reply does not hold up
                        // the dispatcher.
                        Task.Run(() =>
                        {
                            mCompletedCallback?.Invoke(result);
                        });
                    });
                }
                else
                {
                    DisplayLogHelper.Add(LOG_PREFIX, $"UNEXPECTED CHANGE WHILE RUNNING - {nameof(IsLocked)}={IsLocked}");
                }
            }
            else
            {
                DisplayLogHelper.Add(LOG_PREFIX, $"SPONTANEOUS CHANGE - {nameof(IsLocked)}={IsLocked}");
                // After one report, further spontaneous changes are only logged until the next run
                // starts.
                if (mSpontaneousConditionSent == false)
                {
                    ReportSpontaneousChange();
                }
            }
        }

        /// <summary>
        /// Reports whenever the last known state is unlocked, even if a spontaneous report was
        /// already sent, and marks it as sent.
        /// </summary>
        public void CheckForUnexpectedUnlock()
        {
            if (IsLocked == false)
            {
                ReportSpontaneousChange();
            }
        }

        private void ReportSpontaneousChange()
        {
            // The error code is chosen from the current state, and no extra data is sent.
            mReportError?.Invoke(IsLocked ? ReportErrorStateErrors.LockSpontaneousChangeToLock : ReportErrorStateErrors.LockSpontaneousChangeToUnlock, null);
            mSpontaneousConditionSent = true;
        }
    }
}
