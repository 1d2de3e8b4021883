/*
 * Wraps an overlay and cancels it when chosen toolbox events occur: a drawer opening or closing,
 * tool detection data arriving, or tool detection processing completing. Each trigger is an opt-in
 * flag, while cancelling on an employee change defaults to on and is handled by the base class.
 * Handlers are attached in the constructor and detached in HandleOverlayFinished, so the wrapper
 * stops reacting once the overlay is done.
 */
using GuiShared.Device.Hardware.Interfaces;
using System;
using System.Windows;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class ToolboxOverlayEventWrapper : AbstractOverlayEventWrapper
    {
        /// <summary>
        /// Not readonly because it is set to null after detaching, so a repeat teardown skips the
        /// unsubscribe.
        /// </summary>
        private GuiShared.Device.Hardware.Interfaces.IDrawerStateChangeEventProvider mDrawerChangeProvider;
        private readonly bool mCancelOnDrawerClosed;
        private readonly bool mCancelOnDrawerOpen;
        private readonly bool mCancelOnToolDetectStart;
        private readonly bool mCancelOnToolDetectFinish;

        public ToolboxOverlayEventWrapper(AbstractOverlayVM overlay, IDeviceInfo info, GuiShared.Device.Hardware.Interfaces.IDrawerStateChangeEventProvider drawerChangeProvider,
            Action cancelCallback, bool publishOverlay, bool cancelOnDrawerClosed = false, bool cancelOnDrawerOpened = false, bool cancelOnToolDetectStart = false, bool cancelOnToolDetectFinish = false, bool cancelOnCurrentEmployeeChanged = true)
            : base(overlay, info, cancelCallback, publishOverlay, cancelOnCurrentEmployeeChanged)
        {
            mDrawerChangeProvider = drawerChangeProvider;
            mCancelOnDrawerClosed = cancelOnDrawerClosed;
            mCancelOnDrawerOpen = cancelOnDrawerOpened;
            mCancelOnToolDetectStart = cancelOnToolDetectStart;
            mCancelOnToolDetectFinish = cancelOnToolDetectFinish;
            // The drawer provider is optional, but drawer-based cancelling cannot work without it,
            // so asking for it with a null provider throws. A null provider with only tool
            // detection flags is accepted.
            if (mDrawerChangeProvider != null)
            {
                mDrawerChangeProvider.DrawerStateChangedEvent += OnDrawerStateChangedEvent;
            }
            else if (mCancelOnDrawerClosed || mCancelOnDrawerOpen)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.Null_Value, ConditionLocations.Locked_Object648, null), null);
            }

            // Both tool detection events are subscribed regardless of flags; each handler checks
            // its own flag before cancelling.
            mInfo.EventManager.GetEvent<Events.ToolDetectionDataAvailableEvent>().Subscribe(OnToolDetectionDataAvailableEvent, true);
            mInfo.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Subscribe(OnToolDetectionProcessingCompleteEvent, true);
        }

        private void OnToolDetectionDataAvailableEvent(ToolDetectionSummaryData data)
        {
            if (mCancelOnToolDetectStart)
            {
                CancelOverlay();
            }
        }


        private void OnToolDetectionProcessingCompleteEvent(ToolDetectionMonitor.ToolBoxDrawerProcessingCompleteEventData obj)
        {
            if (mCancelOnToolDetectFinish)
            {
                CancelOverlay();
            }
        }

        private void OnDrawerStateChangedEvent(GuiShared.Device.Hardware.DrawerStateChangeData drawerStateChangeData)
        {
            // For example, a drawer opening with cancelOnDrawerOpened true cancels, while a drawer
            // closing with cancelOnDrawerClosed false is ignored.
            if ((drawerStateChangeData.IsOpen && mCancelOnDrawerOpen) //Opened
                || (!drawerStateChangeData.IsOpen && mCancelOnDrawerClosed)) //Closed
            {
                CancelOverlay();
            }
        }


        protected override void HandleOverlayFinished()
        {
            if (mDrawerChangeProvider != null)
            {
                mDrawerChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChangedEvent;
                mDrawerChangeProvider = null;
            }

            // The null-conditional on mInfo lets teardown run even when the info reference is
            // missing.
            mInfo?.EventManager.GetEvent<Events.ToolDetectionDataAvailableEvent>().Unsubscribe(OnToolDetectionDataAvailableEvent);
            mInfo?.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Unsubscribe(OnToolDetectionProcessingCompleteEvent);
        }
    }
}
