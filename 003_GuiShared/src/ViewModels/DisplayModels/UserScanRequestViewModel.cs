/*
 * Shows an overlay that waits for a user scan and gives up after a set time, returning the scanned
 * value, or null on timeout, through a callback. Activate announces the request through events,
 * starts a 100 ms periodic timer and subscribes to scan events on a background thread. Each tick
 * advances the elapsed time and an optional embedded progress bar. A scan that passes the optional
 * filter, or the timer reaching the limit, calls Finish. Its OnFinished stops the timer, releases
 * the display, announces the end and unsubscribes, all before the callback runs.
 */
using Common;
using Common.EventAggregator.Events;
using Common.Timers;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using GuiShared.Events;
using System;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    public class UserScanRequestVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        #region Fields

        private EmbeddedDisplayProgressBar mDisplayController;
        private readonly Action<string> mCallback;
        /// <summary>
        /// Serves as both the timer period and the amount added to MilliSecsElapsed per tick; with
        /// the default 10000 ms limit the overlay times out after 100 ticks.
        /// </summary>
        private readonly int MILLISEC_PER_TICK = 100;
        private readonly Func<UserScanData, bool> mFilterMethod;
        private PeriodicTimer mTimer;
        private readonly object mTimerLockObject = new object();
        /// <summary>
        /// Guards Activate so the events, timer and subscription are set up only once.
        /// </summary>
        private bool mActivated;
        private readonly bool mSpeakUserPrompt;

        #endregion Fields

        #region Constructors

        public UserScanRequestVM(string userPrompt, Action<string> callback, IDisplayManagerBase info, int milliSecToShow = 10000, bool speakUserPrompt = false, Func<UserScanData, bool> filterMethod = null)
            : base(info)
        {
            UserPromptText = userPrompt;
            MilliSecsToShow = milliSecToShow;
            MilliSecsElapsed = 0;

            mCallback = callback;
            mSpeakUserPrompt = speakUserPrompt;
            mFilterMethod = filterMethod;

            if (Info.EmbeddedDisplay != null)
            {
                // The progress bar exists only with an embedded display, and the timer checks it
                // for null.
                mDisplayController = new EmbeddedDisplayProgressBar(info, null, userPrompt);
            }
        }

        #endregion Constructors

        #region Methods

        private void TimerStart()
        {
            lock (mTimerLockObject)
            {
                // The first call creates and starts the timer; a later call calls Reset on the
                // existing one instead of creating another.
                if (mTimer == null)
                {
                    mTimer = new PeriodicTimer(() =>
                    {
                        //Stop the timer once the time to show has elapsed
                        bool finished = false;
                        // Shares the lock with Dispose, so the elapsed update, the progress update
                        // and the stop happen together while the timer cannot be disposed halfway
                        // through.
                        lock (mTimerLockObject)
                        {
                            //Update the progress bar
                            MilliSecsElapsed += MILLISEC_PER_TICK;

                            // A display failure is only logged, so the elapsed count and the
                            // timeout check still run.
                            try
                            {
                                mDisplayController?.UpdateTimer(MilliSecsElapsed, MilliSecsToShow);
                            }
                            catch (Exception e)
                            {
                                Log.Write(e);
                            }
                            

                            if (MilliSecsElapsed >= MilliSecsToShow)
                            {
                                finished = true;
                                mTimer.Stop();
                            }
                        }

                        // Finish, which disposes the timer through OnFinished, is called after the
                        // lock is released.
                        if (finished)
                        {
                            Finish(null);
                        }
                    }, MILLISEC_PER_TICK);
                    mTimer.Start();
                }
                else
                {
                    mTimer.Reset();
                }
            }
        }

        public override void Activate()
        {
            if (!mActivated)
            {
                // These are published with true here and with false in Dispose, bracketing the
                // overlay's life.
                Info.EventManager.GetEvent<UserScanRequestEvent>().Publish(true);
                Info.EventManager.GetEvent<UserScanIgnoreEvent>().Publish(true);
                mActivated = true;
                TimerStart();
                // Virtual so subclasses can change how scans are subscribed to; DisposeTearDown is
                // its counterpart at the end.
                ActivateSetup();
                if (mSpeakUserPrompt)
                {
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(ToolControlSystem.Enums.SoundFiles.talking_kiosk, UserPromptText, SoundInfo.PlayOptions.Once));
                }
                base.Activate();
            }
        }

        protected virtual void ActivateSetup()
        {
            // Scans are handled on a background thread, so OnUserScanReceived can run alongside
            // timer ticks.
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceived, ThreadOption.BackgroundThread, true);
        }

        protected virtual void DisposeTearDown()
        {
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceived);
        }

        private void Finish(string result)
        {
            OnFinished();
            mCallback?.Invoke(result);
        }

        private void Dispose()
        {
            if (mDisplayController != null)
            {
                mDisplayController.Dispose();
                mDisplayController = null;
            }
            // The timer is disposed under the tick lock and the field cleared, so a later
            // TimerStart would create a fresh one.
            lock (mTimerLockObject)
            {
                mTimer?.Dispose();
                mTimer = null;
            }
            Info.EventManager.GetEvent<UserScanRequestEvent>().Publish(false);
            Info.EventManager.GetEvent<UserScanIgnoreEvent>().Publish(false);
            DisposeTearDown();
        }

        #endregion Methods

        #region Properties

        public string UserPromptText { get; }
        public double MilliSecsToShow { get; }
        private double mMilliSecsElapsed;
        public double MilliSecsElapsed
        {
            get => mMilliSecsElapsed;
            set
            {
                mMilliSecsElapsed = value;
                OnPropertyChanged(nameof(MilliSecsElapsed));
            }
        }

        #endregion Properties

        #region Event Handlers

        private void OnUserScanReceived(UserScanData data)
        {
            // A missing filter accepts every scan, and a rejected scan leaves the overlay waiting.
            if (mFilterMethod?.Invoke(data) ?? true)
            {
                Finish(data.ScanValue);
            }
        }

        protected override void OnFinished()
        {
            // Cleanup runs before the base finish handling.
            Dispose();
            base.OnFinished();
        }

        #endregion Event Handlers
    }
}
