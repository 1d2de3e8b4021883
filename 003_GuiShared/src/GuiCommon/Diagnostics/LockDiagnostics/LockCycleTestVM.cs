/*
 * Runs a repeated lock and unlock test through two injected callbacks: one reports whether the
 * lock is locked, and one moves it. Start queries the state and issues the first move. Each move
 * result then starts a pause timer. When the timer fires, it re-reads the state, checks it against
 * the tracked expectation and sends the opposite move, so control loops through move, pause, query
 * and move until the test stops. One failed move is retried once in the same direction. A second
 * consecutive failure, a failed query or an unexpected state ends the test. Flags are shared under
 * mLockObject, and a stop pressed while a device call is pending waits for that call's callback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using Common.Timers;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using static GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayController;

namespace GuiShared.Device.Hardware.LockDiagnostics
{
    public class LockCycleTestVM : AbstractStandardDeviceOverlayBaseVM
    {
        /// <summary>
        /// Queries the lock state asynchronously; the callback gets a condition code and a nullable
        /// locked flag, and a null flag is rejected by the initial check.
        /// </summary>
        private readonly Action<Action<ConditionCodes, bool?>> mGetIsLockedStateFunction;
        /// <summary>
        /// The bool is the requested new state: the code passes !mCurrentStateIsLocked and flips
        /// the tracked state on success, so true asks for locked.
        /// </summary>
        private readonly Action<bool, Action<ConditionCodes>> mMoveLockWithCallbackFunction;
        private string mCurrentState = "";
        /// <summary>
        /// Default pause of 2000 ms between a move result and the next state query.
        /// </summary>
        private int mPauseMillecs = 2000;
        private EmbeddedDisplayController mEmbeddedDisplayController;
        private int mCycleCount;
        private int mSingleFailureCount;
        private bool mTestActive;
        /// <summary>
        /// True while a move or query issued during the test awaits its callback; Stop uses it to
        /// choose between stopping now and deferring. It is volatile, so other threads see the
        /// latest write.
        /// </summary>
        private volatile bool mCommandInFlight;
        /// <summary>
        /// Set after one failed move so that a second consecutive failure stops the test instead of
        /// retrying again.
        /// </summary>
        private bool mLastCommandFailed;
        /// <summary>
        /// Deferred stop flag checked by each in-test callback and by the timer; StopTest clears
        /// it.
        /// </summary>
        private volatile bool mStopRequested;
        /// <summary>
        /// Lock state the device is expected to report; it is flipped only after a successful move.
        /// </summary>
        private bool mCurrentStateIsLocked;
        private DateTime mStartTime;
        /// <summary>
        /// Serializes the Stop handler, device callbacks and timer expiry around the shared flags.
        /// </summary>
        private readonly object mLockObject = new object();
        private string mElapsedTime = "";
        private OneShotTimer mPauseTimer;

        public LockCycleTestVM(IDisplayManagerBase info,
            Action<Action<ConditionCodes, bool?>> getIsLockedStateFunction,
            Action<bool, Action<ConditionCodes>> moveLockWithCallbackFunction,
            Action<OverlayFinishTypes> closedCallback) : base("Lock Cycle Diagnostics",
                info,
                HelpMenuKey.None,
                writeToFile: false,
                closedCallback: closedCallback)
        {
            mGetIsLockedStateFunction = getIsLockedStateFunction;
            mMoveLockWithCallbackFunction = moveLockWithCallbackFunction;
            // The timer is built with the current pause, but each Start call passes PauseMillisecs
            // again, so later edits apply to the next pause.
            mPauseTimer = new OneShotTimer(OnPauseTimerElapsed, PauseMillisecs);

            // Availability follows TestActive: Start and Cancel use its negation and Stop uses it
            // directly, so only one side is usable at a time.
            StartCommand = Info.CommandFactory.Create(
                StartCommandExecute,
                this,
                x => x.TestActive,
                x => !x,
                ConditionLocations.LockCycleTestStart);
            StopCommand = Info.CommandFactory.Create(
                StopCommandExecute,
                this,
                x => x.TestActive,
                x => x,
                ConditionLocations.LockCycleTestStop);
        }

        public override void Activate()
        {
            // The embedded display controller is built only when an embedded display exists; it
            // gets CancelCommand and the message shown on that display.
            if (Info.EmbeddedDisplay != null)
            {
                mEmbeddedDisplayController
                    = new EmbeddedDisplayController(Info, CancelCommand, "Lock cycle test requires attached monitor and keyboard");
            }

            base.Activate();
        }

        protected override void OnFinished()
        {
            // Stops and releases the pause timer so that no expiry can start a new device query
            // after the overlay has finished.
            if (mPauseTimer != null)
            {
                mPauseTimer.Stop();
                mPauseTimer.Dispose();
                mPauseTimer = null;
            }

            if (mEmbeddedDisplayController != null)
            {
                mEmbeddedDisplayController.Dispose();
                mEmbeddedDisplayController = null;
            }
            
            base.OnFinished();
        }
        
        protected override ICommand CancelCommandCreate(
            ConditionLocations defaultLocation,
            bool defaultWriteToFile,
            Action defaultExecute,
            bool defaultCanExecute)
        {
            // Keeps the default execute action but ties availability to TestActive, so the overlay
            // cannot be cancelled mid-test; defaultWriteToFile and defaultCanExecute are not used.
            return Info.CommandFactory.Create(
                () => defaultExecute?.Invoke(),
                this,
                x => x.TestActive,
                x => !x,
                defaultLocation);
        }

        public ICommand StartCommand { get; }

        public ICommand StopCommand { get; }

        public string CurrentState
        {
            get => mCurrentState;
            set
            {
                mCurrentState = value;
                OnPropertyChanged(nameof(CurrentState));
            }
        }

        /// <summary>
        /// The number of milliseconds to pause between each command.
        /// </summary>
        public int PauseMillisecs
        {
            get => mPauseMillecs;

            set
            {
                // Values outside 0 to 19999 ms are ignored with no change notification; for
                // example, 25000 leaves the previous pause in place.
                if (value >= 0 && value < 20000)
                {
                    mPauseMillecs = value;
                    OnPropertyChanged(nameof(PauseMillisecs));
                }
            }
        }

        public int CycleCount
        {
            get => mCycleCount;
            set
            {
                mCycleCount = value;
                OnPropertyChanged(nameof(CycleCount));
            }
        }

        public int SingleFailureCount
        {
            get => mSingleFailureCount;
            set
            {
                mSingleFailureCount = value;
                OnPropertyChanged(nameof(SingleFailureCount));
            }
        }

        public bool TestActive
        {
            get => mTestActive;
            set
            {
                mTestActive = value;
                OnPropertyChanged(nameof(TestActive));
            }
        }

        public string ElapsedTime
        {
            get => mElapsedTime;
            set
            {
                mElapsedTime = value;
                OnPropertyChanged(nameof(ElapsedTime));
            }
        }

        private void StartCommandExecute()
        {
            lock (mLockObject)
            {
                TestActive = true;
                // Cleared so that a Stop during the initial query ends the test at once; the
                // initial callback then sees TestActive false and returns.
                mCommandInFlight = false;

                mGetIsLockedStateFunction(OnGetSensorStateInitialResult);
            }
        }

        private void OnGetSensorStateInitialResult(ConditionCodes result, bool? isLocked)
        {
            // Returns without resetting anything when the test was stopped while the initial query
            // was pending.
            if (!TestActive)
            {
                return;
            }

            if (result == ConditionCodes.Success && isLocked != null)
            {
                // Lock state must be known at this point to avoid redundant and failing lock commands
                mStartTime = DateTime.Now;
                ElapsedTime = "";
                CycleCount = 0;
                SingleFailureCount = 0;
                mLastCommandFailed = false;
                mStopRequested = false;
                mCommandInFlight = true;
                mCurrentStateIsLocked = isLocked.GetValueOrDefault();
                // The first move goes to the opposite of the reported state: a reported true
                // (locked) sends false to unlock.
                mMoveLockWithCallbackFunction(!mCurrentStateIsLocked, OnLockMoveResult);
            }
            else
            {
                // An error code or a null state ends the test before any move and shows a message
                // overlay.
                StopTest("Bad sensor state");
                new MessageOverlayVM("Cannot start with unknown sensor state", Info).Launch();
            }
        }

        private void StopCommandExecute()
        {
            lock (mLockObject)
            {
                if (mCommandInFlight)
                {
                    mStopRequested = true;
                }
                else
                {
                    StopTest(string.Empty);
                }
            }
        }

        private void OnLockMoveResult(ConditionCodes result)
        {
            lock (mLockObject)
            {
                // Every result counts as a cycle, success or failure, so CycleCount includes
                // retried moves.
                mCommandInFlight = false;
                CycleCount++;

                // Update elapsed time every move so the user sees it updating periodically
                ElapsedTime = (DateTime.Now - mStartTime).ToString(@"h\:mm\:ss");
                // Checked before the result is examined, so a deferred stop ends the test even
                // after a successful move and leaves CurrentState empty.
                if (mStopRequested)
                {
                    StopTest(string.Empty);
                    return;
                }

                if (result == ConditionCodes.Success)
                {
                    mLastCommandFailed = false;
                    mPauseTimer.Start(PauseMillisecs);
                    // The only place the tracked state flips; the query after the pause must
                    // report this new value.
                    mCurrentStateIsLocked = !mCurrentStateIsLocked;
                    CurrentState = mCurrentStateIsLocked ? GUIStrings.Locked : GUIStrings.Unlocked;
                }
                else if (mLastCommandFailed)
                {
                    // Second consecutive failure: the single retry has already been spent.
                    Log.Write($"Lock move failed: {result}");
                    StopTest($"Lock move failed: {result}");
                }
                else
                {
                    Log.Write($"Lock move failed, retrying 1 time: {result}");
                    // The tracked state is not flipped here, so the retry goes in the same
                    // direction. For example, with locked true and a failed unlock, the next query
                    // must still report true, and false is then sent again.
                    mLastCommandFailed = true;
                    SingleFailureCount++;
                    mPauseTimer.Start(PauseMillisecs);
                    CurrentState = GUIStrings.Failed + " : " + GUIStrings.Retry + " 1";
                }
            }
        }

        private void StopTest(string newStatus)
        {
            // Common exit path: it cancels any pending pause, clears TestActive so Start and
            // Cancel become available again, and resets the deferred stop flag for the next run.
            CurrentState = newStatus;
            mPauseTimer.Stop();
            TestActive = false;
            mStopRequested = false;
        }

        private void OnPauseTimerElapsed()
        {
            lock (mLockObject)
            {
                if (mStopRequested)
                {
                    StopTest(string.Empty);
                }
                else
                {
                    // Marked in flight before the query, so a Stop pressed while the query is
                    // pending is deferred to OnGetLockStateResultDuringTest.
                    mCommandInFlight = true;
                    mGetIsLockedStateFunction(OnGetLockStateResultDuringTest);
                }
            }
        }

        private void OnGetLockStateResultDuringTest(ConditionCodes result, bool? isLocked)
        {
            lock (mLockObject)
            {
                if (mStopRequested)
                {
                    StopTest(string.Empty);
                    return;
                }

                if (result != ConditionCodes.Success)
                {
                    StopTest($"Get Lock state failed: {result}");
                    return;
                }

                // Compares the nullable result with the tracked bool, so a null state also counts
                // as a mismatch.
                if (isLocked != mCurrentStateIsLocked)
                {
                    // Something is wrong with the device, so stop the test
                    StopTest($"Expected locked state = {mCurrentStateIsLocked}, actual = {isLocked}");
                    return;
                }

                // Shows the direction about to be moved: a tracked state of locked means
                // Unlocking.
                CurrentState = mCurrentStateIsLocked ? GUIStrings.Unlocking : GUIStrings.Locking;
                mMoveLockWithCallbackFunction(!mCurrentStateIsLocked, OnLockMoveResult);
            }
        }
    }
}
