/*
 * Ties an overlay view model's lifetime to the current-employee-updated event. The constructor
 * hooks the overlay's Finished event, subscribes to employee changes and can launch the overlay.
 * An employee change may hard-cancel the overlay and run the cancel callback. When the overlay
 * finishes, the subclass's HandleOverlayFinished runs and both handlers are removed. The shared
 * lock and the OverlayFinished flag ensure the finish handling runs once, and that cancelling does
 * nothing once the overlay has finished.
 */
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using System;
using ToolControlSystem.Wcf;
using GuiShared.Events;

namespace ToolControlDevice
{
    public abstract class AbstractOverlayEventWrapper
    {
        /// <summary>
        /// Becomes true only inside OnOverlayFinished and never goes back to false.
        /// </summary>
        public bool OverlayFinished { get; private set; }

        protected AbstractOverlayEventWrapper(AbstractOverlayBaseVM overlay, 
                                              IDeviceInfo info,
                                              Action cancelCallback,
                                              bool publishOverlay,
                                              bool cancelOnCurrentEmployeeChanged = true)
        {
            mCancelCallback = cancelCallback;
            mCancelOnCurrentEmployeeChanged = cancelOnCurrentEmployeeChanged;
            mInfo = info;
            mOverlay = overlay;
            mOverlay.Finished += OnOverlayFinished;
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdatedEvent, true);

            if (publishOverlay)
            {
                overlay.Launch();
            }
        }

        /// <summary>
        /// Unlike CancelOverlay, this takes no lock, checks no flag and does not run the cancel
        /// callback.
        /// </summary>
        public void CloseOverlay()
        {
            mOverlay.HardCancel(OverlayFinishTypes.Cancelled);
        }

        private void OnCurrentEmployeeUpdatedEvent(WcfEmployee emp)
        {
            // When the constructor was given false, employee changes are ignored, although the
            // subscription stays in place until the overlay finishes.
            if (mCancelOnCurrentEmployeeChanged)
            {
                CancelOverlay();
            }
        }
   
        protected void CancelOverlay()
        {
            lock (mLockObject)
            {
                if (OverlayFinished == false)
                {
                    mOverlay.HardCancel(OverlayFinishTypes.Cancelled);
                    mCancelCallback?.Invoke();
                    // Clearing the callback means a later CancelOverlay call cannot invoke it a
                    // second time.
                    mCancelCallback = null;
                }
            }
        }

        protected abstract void HandleOverlayFinished();

        protected void OnOverlayFinished(object sender, EventArgs e)
        {
            lock (mLockObject)
            {
                if (OverlayFinished == false)
                {
                    // The flag is set before the subclass handler and the unsubscribes, so a
                    // repeated Finished notification skips all of this work.
                    OverlayFinished = true;
                    HandleOverlayFinished();
                    mInfo?.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdatedEvent);
                    mOverlay.Finished -= OnOverlayFinished;
                }
            }
        }

        private readonly object mLockObject = new object();
        protected readonly IDeviceInfo mInfo;
        private Action mCancelCallback;
        private readonly bool mCancelOnCurrentEmployeeChanged;
        private readonly AbstractOverlayBaseVM mOverlay;
    }
}
