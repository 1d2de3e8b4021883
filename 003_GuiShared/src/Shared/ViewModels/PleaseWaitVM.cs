using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using System;
namespace GuiShared.ViewModels
{
    /// <summary>
    /// Overlay that shows a wait message while an action runs in the background, then reports
    /// success or the failure condition.
    /// </summary>
    public class PleaseWaitVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        private readonly Action mTheWork;
        private readonly Action mSuccessCallback;
        private readonly Action<ConditionCodes> mExceptionCallback;
        private readonly ConditionLocations mConditionLocation;
        private readonly bool mUseDisplayHandler;

        public string WaitMessage { get; }
        public override bool IsChanged { get; set; }

        /// <summary>
        /// The chained constructor runs first; after it, failures are routed through the display
        /// error handler for this location.
        /// </summary>
        public PleaseWaitVM(Action theWork, string waitMessage, IDisplayManagerBase info, ConditionLocations location, Action successAction = null, Action<ConditionCodes> exceptionAction = null, bool promptOnExit = true)
            : this(theWork, waitMessage, info, successAction, exceptionAction, promptOnExit)
        {
            mConditionLocation = location;
            mUseDisplayHandler = true;
        }

        /// <summary>
        /// Adapts a parameterless failure action; the condition code is dropped.
        /// </summary>
        public PleaseWaitVM(Action theWork, string waitMessage, IDisplayManagerBase info, ConditionLocations location, Action successAction, bool promptOnExit, Action exceptionAction)
            : this(theWork, waitMessage, info, location, successAction, exceptionAction == null ? null : new Action<ConditionCodes>(c => exceptionAction()), promptOnExit)
        {
        }

        public PleaseWaitVM(Action theWork, string waitMessage, IDisplayManagerBase info, Action successAction = null, Action<ConditionCodes> exceptionAction = null, bool promptOnExit = true)
            : base(info, 0, null)
        {
            mTheWork = theWork;
            WaitMessage = waitMessage;
            mSuccessCallback = successAction;
            mExceptionCallback = exceptionAction;

            IsChanged = promptOnExit;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private PleaseWaitVM(string waitMessage, IDisplayManagerBase info)
            : base(info, 0, null)
        {
            WaitMessage = waitMessage;
        }

        /// <summary>
        /// Shows the Please Wait...message and does the work.
        /// This is the way to do the right thing when you're on the display thread, even if there isn't an IDisplayManagerBase available.
        /// </summary>
        public static T PleaseWaitSynchronous<T>(string waitMessage, IDisplayManagerBase info, Func<T> theWork)
        {
            T result = default(T);

            PleaseWaitSynchronous(waitMessage, info, () =>
                {
                    result = theWork();
                });

            return result;
        }

        /// <summary>
        /// Shows the Please Wait...message and does the work.
        /// This is the way to do the right thing when you're on the display thread, even if there isn't an IDisplayManagerBase available.
        /// </summary>
        public static void PleaseWaitSynchronous(string waitMessage, IDisplayManagerBase info, Action theWork)
        {
            var waitViewModel = new PleaseWaitVM(waitMessage, info);
            waitViewModel.Launch();
            try
            {
                theWork();
            }
            finally
            {
                // Runs even when the work throws, so the overlay always closes; the exception
                // still propagates.
                waitViewModel.HardCancel(OverlayFinishTypes.Upgrading);
            }
        }

        /// <summary>
        /// Launches the "Please Wait..." overlay in the "background",
        /// and returns the overlay VM so that the user can control
        /// when/if/how it finally exits(if desired at all).
        /// </summary>
        public static PleaseWaitVM PleaseWaitBackgroundCover(string waitMessage, IDisplayManagerBase info)
        {
            var waitViewModel = new PleaseWaitVM(waitMessage, info);
            waitViewModel.Launch();
            return waitViewModel;
        }

        /// <summary>
        /// Overrides the base to the control the display and hides the "Please Wait.."
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            // With no work the overlay stays up until something else finishes it.
            if (mTheWork != null)
            {
                if(mUseDisplayHandler)
                {
                    ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(mConditionLocation, Info, DoTheWork);
                }
                else
                {
                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(DoTheWork);
                }
            }
        }

        private void DoTheWork()
        {
            var condition = ConditionCodes.NoError;
            try
            {
                mTheWork();
            }
            catch (ToolControlException e)
            {
                // A ToolControlException supplies its own condition; any other exception is
                // reported as SoftwareFailure. Both are rethrown after the finally block.
                condition = e.Condition.Condition;
                throw;
            }
            catch (Exception)
            {
                condition = ConditionCodes.SoftwareFailure;
                throw;
            }
            finally
            {
                // The overlay finishes before either callback runs, on success and failure alike.
                OnFinished();

                if (condition == ConditionCodes.NoError)
                {
                    mSuccessCallback?.Invoke();
                }
                else
                {
                    mExceptionCallback?.Invoke(condition);
                }
            }
        }
    }
}
