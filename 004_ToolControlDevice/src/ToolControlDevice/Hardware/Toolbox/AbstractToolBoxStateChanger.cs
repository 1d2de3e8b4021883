/*
 * Holds two toolbox helpers. AbstractToolBoxStateChanger drives a switch to a target system mode:
 * ChangeState stores the HAL and runs the subclass Setup. StartProcess then sends the mode command
 * if the subclass precondition holds, and OnSendNewModeResult routes the outcome. The first
 * failure opens a LockFailDialogVM, and later failures go to that dialog's RetryCallback. Success
 * closes the dialog before ResultReceived runs. LocateToolPrompterVM shows a tool locator overlay
 * with yes and no buttons and reports true, false, or null when the overlay is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlDevice.Hardware.Toolbox.UserControls;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.DrawerState;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox
{
    public abstract class AbstractToolBoxStateChanger : IDeviceChangeStateTransitionHelper
    {
        private readonly SystemModes mNewMode;
        protected IToolboxHAL? mHal;
        protected Boolean mFinished;
        protected readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// Non-null only while a failure dialog is open. It decides whether a failure launches a
        /// new dialog or retries in the existing one.
        /// </summary>
        private LockFailDialogVM? mFailureDialogVM;
        private readonly Boolean mAllowShutdown;
        private readonly Boolean mAllowContinueWithError;
        private readonly Boolean mAllowCancel;
        protected readonly ToolboxHardware? mToolboxHardware;
        /// <summary>
        /// Taken around the success path that closes the dialog and calls ResultReceived. It is
        /// protected so subclasses can use the same lock.
        /// </summary>
        protected readonly Object mLockingObject = new Object();

        protected AbstractToolBoxStateChanger(SystemModes newMode, IDeviceInfo deviceInfo, Boolean allowShutdown, Boolean allowContinueWithError, Boolean allowCancel, ToolboxHardware? toolboxHardware = null)
        {
            mToolboxHardware = toolboxHardware;
            mAllowContinueWithError = allowContinueWithError;
            mAllowShutdown = allowShutdown;
            mAllowCancel = allowCancel;
            mNewMode = newMode;
            mDeviceInfo = deviceInfo;
        }

        protected abstract Boolean CheckPrecondition();
        protected abstract void ResultReceived(ConditionCodes result);
        protected abstract void CancelInternal(Boolean continueWithError);
        protected abstract void Setup();

        /// <summary>
        /// The lock failure text warns about drawers and the key. The unlock failure text warns
        /// about pulling the drawer, chosen by whether the target mode is a locked mode.
        /// </summary>
        protected virtual String ErrorMessage
        {
            get
            {
                if (mNewMode.IsLockedMode())
                {
                    return GUIStrings.Lock + ": " + GUIStrings.Failed + "\n" + GUIStrings.CloseDrawersWarning + "\n" + GUIStrings.CheckKeyWarning;
                }
                return GUIStrings.Unlock + ": " + GUIStrings.Failed + "\n" + GUIStrings.OpenDrawerPullWarning;
            }
        }

        /// <summary>
        /// This is the only place mHal is set, and SendNewModeCommand dereferences mHal. So
        /// StartProcess and Retry depend on this having run first.
        /// </summary>
        public void ChangeState(IToolboxHAL hal)
        {
            mHal = hal;
            Setup();
            StartProcess();
        }

        /// <summary>
        /// Repeats only the precondition check and the mode command; Setup is not run again.
        /// </summary>
        public void Retry()
        {
            StartProcess();
        }

        /// <summary>
        /// Closes any open failure dialog and clears the field before the subclass cancels. A
        /// failure after that opens a fresh dialog.
        /// </summary>
        public void Cancel(Boolean continueWithError)
        {
            if (mFailureDialogVM != null)
            {
                mFailureDialogVM.Close();
                mFailureDialogVM = null;
            }
            CancelInternal(continueWithError);
        }

        protected void StartProcess()
        {
            // When the precondition is false nothing is sent, and this class reports no result.
            if (CheckPrecondition())
            {
                SendNewModeCommand();
            }
        }

        protected virtual void SendNewModeCommand()
        {
            mHal!.SendSetSystemMode(mNewMode, OnSendNewModeResult);
        }

        /// <summary>
        /// Trace: the first failure creates and launches the dialog. A second failure while it is
        /// still open calls its RetryCallback. A success then closes the dialog, clears the field
        /// and reports Success. Cancelled reports OperationCancelled and leaves any dialog as it
        /// is.
        /// </summary>
        protected void OnSendNewModeResult(CommandResults result)
        {
            if (result == CommandResults.Success)
            {
                lock (mLockingObject)
                {
                    //the mode was set, close any failure dialog
                    if (mFailureDialogVM != null)
                    {
                        mFailureDialogVM.Close();
                        mFailureDialogVM = null;
                    }
                    ResultReceived(ConditionCodes.Success);
                }
            }
            else if (result == CommandResults.Cancelled)
            {
                ResultReceived(ConditionCodes.OperationCancelled);
            }
            else if (mFailureDialogVM == null)
            {
                mFailureDialogVM = CreateLockFailureDialog();
                mFailureDialogVM.Launch();
            }
            else
            {
                mFailureDialogVM.RetryCallback();
            }
        }

        protected virtual LockFailDialogVM CreateLockFailureDialog()
        {
            // The retry label joins Retry with Lock or Unlock according to the target mode. This
            // object is handed to the dialog, together with the three permission flags.
            return new LockFailDialogVM(mDeviceInfo, ErrorMessage,
                GUIStrings.Retry + ": " + (mNewMode.IsLockedMode() ? GUIStrings.Lock : GUIStrings.Unlock),
                this, mToolboxHardware, mAllowContinueWithError, mAllowShutdown, mAllowCancel, InvokeCancelOnDiagnosticsLaunch, true);
        }

        /// <summary>
        /// Passed straight to the dialog. It is false unless a subclass overrides it.
        /// </summary>
        protected virtual Boolean InvokeCancelOnDiagnosticsLaunch
        {
            get { return false; }
        }
    }

    public class LocateToolPrompterVM
    {
        private readonly Object mLockObject = new Object();
        private readonly IDeviceInfo mDeviceInfo;
        private readonly ConditionLocations mDeclineLocation;
        /// <summary>
        /// Receives true for yes, false for no and null when the overlay is cancelled. It is
        /// cleared under mLockObject after the first call, so only one answer is delivered.
        /// </summary>
        private Action<Boolean?>? mCallback;
        private readonly ToolboxOverlayEventWrapper mOverlayWrapper;


        public LocateToolPrompterVM(IDeviceInfo info, 
            Int32 drawerNumber, 
            String serialNumber,
            String userPrompt,
            ConditionLocations acceptLocation,
            ConditionLocations declineLocation,
            IDrawerStateChangeEventProvider drawerChangeEventProvider,
            List<ToolControlSystem.Wcf.WcfRoi>? roiList,
            Action<Boolean?>? callback,
            Boolean cancelOnToolResults = false,
            string? toolDetails = null)
        {
            mCallback = callback;
            mDeviceInfo = info;
            mDeclineLocation = declineLocation;

            // Each button has its own condition location, so errors from yes and no are reported
            // at acceptLocation and declineLocation respectively.
            var userFunctions = new List<IGenericUserFunction>()
                { 
                    new GenericUserCommandVM("✓", GUIStrings.Yes, (Brush)Application.Current.FindResource("StdOkayBrush"),
                        () => OnDialogResult(true), info, acceptLocation, HandlerType.Overlay),
                    new GenericUserCommandVM("X", GUIStrings.No, (Brush)Application.Current.FindResource("StdAlertBrush"),  
                        () => OnDialogResult(false), info, declineLocation, HandlerType.Overlay)
                };
            var displayVm = new global::ToolControlGUI.Tools.ToolLocatorVM(info, roiList, drawerNumber, serialNumber, userPrompt, true, true, varationImage: toolDetails, userFunctions: userFunctions);

            // The wrapper cancels when a drawer opens and, if cancelOnToolResults is set, when
            // tool detection finishes. Its cancellation comes back through
            // OnOverlayCancelledEvent.
            mOverlayWrapper = new ToolboxOverlayEventWrapper(displayVm, info, drawerChangeEventProvider, OnOverlayCancelledEvent, true, cancelOnDrawerOpened: true, cancelOnToolDetectFinish: cancelOnToolResults);
      
            info.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.LocationResults, null, default(GuiShared.SoundInfo.PlayOptions)));
            
        }
        
        private void OnOverlayCancelledEvent()
        {
            // Runs under the error handler at the decline location, so a failure in the caller's
            // callback is handled like a declined prompt.
            mDeviceInfo.ErrorHandlerFactory.Invoke(() =>
            {
                lock (mLockObject)
                {
                    mCallback?.Invoke(null);
                    mCallback = null;
                }
            }, mDeclineLocation);
        }

        private void OnDialogResult(Boolean accepted)
        {
            lock (mLockObject)
            {
                // The overlay is closed before the answer is reported. Sharing the lock with
                // OnOverlayCancelledEvent keeps a button answer and a cancellation from both
                // reaching the callback.
                mOverlayWrapper.CloseOverlay();
                mCallback?.Invoke(accepted);
                mCallback = null;
            }
        }
    }
}
