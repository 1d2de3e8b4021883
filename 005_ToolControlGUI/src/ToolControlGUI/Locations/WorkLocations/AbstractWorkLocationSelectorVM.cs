/*
 * Base for overlays that pick a location by buttons. Subclasses fill Choices and supply select, up
 * and optional home behaviour. Every command resets the inactivity timer before it acts. Scans are
 * received from Activate until OnFinished. A scan the subclass does not claim ends the overlay and
 * goes to the work order callback, but only when work-order entry is on and the scan is not blank.
 */
using System;
using System.Windows.Input;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Locations.WorkLocations
{
    //  Picks a location one level at a time from buttons; a scan the screen does not take is the work order when
    //  work-order entry is on
    public abstract class AbstractWorkLocationSelectorVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<string> mWorkOrderCallback;
        /// <summary>
        /// Protected so that subclasses can read whether a scan may end the overlay as a work
        /// order.
        /// </summary>
        protected readonly bool mWorkOrderEntryEnabled;
        private string mUserInstructions;
        private string mErrorDisplayMessage;
        private string mOverrideChoicesText;

        protected AbstractWorkLocationSelectorVM(IDisplayManagerInfo info, string userInstructions, bool workOrderEntryEnabled, Action<string> workOrderCallback,
            WorkOrderUiOptions workOrderUiOption, bool speakPromptText, int inactivityTimeoutSecs)
            : base(userInstructions, info, HelpMenuKey.None, true, inactivityTimeoutSecs)
        {
            mUserInstructions = userInstructions;
            mWorkOrderEntryEnabled = workOrderEntryEnabled;
            mWorkOrderCallback = workOrderCallback;
            WorkOrderUiOption = workOrderUiOption;
            SpeakPromptText = speakPromptText;

            // Select is enabled only with a non-null parameter, the object of the pressed button.
            // Each command resets the inactivity timer before running the subclass's logic, so a
            // press keeps the overlay open.
            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SelectCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => x != null,
                ExecuteDelegate = x => { ResetInactivityTimer(); SelectCommandExecute(x); }
            };
            UpCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UpCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => UpCommandCanExecute(),
                ExecuteDelegate = x => { ResetInactivityTimer(); UpCommandExecute(); }
            };
            HomeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.HomeCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => HomeCommandCanExecute(),
                ExecuteDelegate = x => { ResetInactivityTimer(); HomeCommandExecute(); }
            };
            // Lets the view report any user activity that should keep the overlay open; it only
            // resets the timer.
            ResetInactivityTimerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ResetInactivityTimerCommand)
            {
                ExecuteDelegate = x => ResetInactivityTimer()
            };
        }

        public WorkOrderUiOptions WorkOrderUiOption { get; }
        public bool SpeakPromptText { get; }
        public ObservableCollectionRange<IScreenObject> Choices { get; } = new ObservableCollectionRange<IScreenObject>();

        public ICommand SelectCommand { get; }
        public ICommand UpCommand { get; }
        public ICommand HomeCommand { get; }
        public ICommand ResetInactivityTimerCommand { get; }

        public string UserInstructions
        {
            get => mUserInstructions;
            set
            {
                mUserInstructions = value;
                OnPropertyChanged(nameof(UserInstructions));
            }
        }

        public string ErrorDisplayMessage
        {
            get => mErrorDisplayMessage;
            set
            {
                mErrorDisplayMessage = value;
                OnPropertyChanged(nameof(ErrorDisplayMessage));
            }
        }

        public string OverrideChoicesText
        {
            get => mOverrideChoicesText;
            set
            {
                mOverrideChoicesText = value;
                OnPropertyChanged(nameof(OverrideChoicesText));
            }
        }

        protected abstract void SelectCommandExecute(object obj);
        protected abstract bool UpCommandCanExecute();
        protected abstract void UpCommandExecute();

        /// <summary>
        /// Home stays disabled unless a subclass turns it on.
        /// </summary>
        protected virtual bool HomeCommandCanExecute() => false;
        protected virtual void HomeCommandExecute() { }

        /// <summary>
        /// True when the screen took the scan
        /// </summary>
        protected virtual bool HandleScanEvent(UserScanData scan) => false;

        public override void Activate()
        {
            // Scans are delivered on the UI thread from the moment the overlay becomes active.
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScan, ThreadOption.UIThread, true);
            base.Activate();
        }

        protected override void OnFinished()
        {
            // The unsubscription sits in OnFinished, so a finished overlay takes no more scans;
            // Finish goes through here too.
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScan);
            base.OnFinished();
        }

        /// <summary>
        /// Ends the overlay, then hands on the result
        /// </summary>
        protected void Finish(Action callback)
        {
            // The finish type is set before OnFinished runs, so the overlay ends as submitted. The
            // callback, which may be null, runs only after the scan subscription is gone.
            FinishType = GuiShared.ViewModels.OverlayFinishTypes.Submitted;
            OnFinished();
            callback?.Invoke();
        }

        private void OnUserScan(UserScanData scan)
        {
            // Any scan counts as activity, even one that is then ignored.
            ResetInactivityTimer();
            // The subclass gets the scan first. An unclaimed scan becomes a work order only when
            // entry is on and the value is not blank; for example, "   " is dropped, and so is
            // every unclaimed scan when entry is off.
            if (!HandleScanEvent(scan) && mWorkOrderEntryEnabled && !string.IsNullOrWhiteSpace(scan.ScanValue))
            {
                Common.Log.Write($"User scanned work order {scan.ScanValue}");
                // The lambda captures the scan, so the callback receives its value after the
                // overlay has finished.
                Finish(() => mWorkOrderCallback?.Invoke(scan.ScanValue));
            }
        }
    }
}
