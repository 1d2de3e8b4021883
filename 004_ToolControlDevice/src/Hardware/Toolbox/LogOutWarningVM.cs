/*
 * Shows an overlay that lists the warnings blocking logout and reports the user's decision through
 * a one-shot Boolean callback. Activate subscribes to drawer-state changes when the HAL offers a
 * provider, and it plays an alarm sound. OnFinished removes that subscription. Cancelling reports
 * false and finishing reports true. Opening a drawer while the overlay is up takes the finish
 * path, so it also reports true.
 */
using System.Collections.Generic;
using GuiShared.Device.Hardware;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlGUI;
using Common.EventAggregator.Events;
using GuiShared.Events;
using System;
using ToolControlGUI.Shared;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class LogOutWarningVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// This is nullable so it can be cleared after its first use. Every reporting path sets it
        /// to null, so at most one result reaches the caller.
        /// </summary>
        private Action<Boolean>? mCallback;
        private readonly IToolboxHAL mHAL;

        public DrawerStateMonitor DrawerMonitor { get; }
        public List<String> WarningList { get; }

        public LogOutWarningVM(List<String> warnings, DrawerStateMonitor drawerMonitor, IToolboxHAL hal, IDeviceInfo info, Action<Boolean>? callback)
            : base(GUIStrings.LogoutErrorPrompt, info, HelpMenuKey.None, false, 10, false, null)
        {
            mHAL = hal;
            mCallback = callback;
            WarningList = warnings;
            DrawerMonitor = drawerMonitor; 
        }

        public override void Activate()
        {
            // The provider is optional on the HAL. Without it no drawer event is watched, and only
            // the buttons can end the overlay.
            if (mHAL.DrawerStateChangeProvider != null)
            {
            mHAL.DrawerStateChangeProvider!.DrawerStateChangedEvent += OnDrawerStateChanged; 
            }
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.AlarmLevel1, null, default(GuiShared.SoundInfo.PlayOptions)));
            base.Activate();
        }

        protected override void OnFinished()
        {
            // This mirrors the subscription made in Activate, so the handler does not keep firing
            // after the overlay has finished.
            if (mHAL.DrawerStateChangeProvider != null)
            {
                mHAL.DrawerStateChangeProvider!.DrawerStateChangedEvent -= OnDrawerStateChanged;
            }
            base.OnFinished();
            
        }

        protected override void CancelCommandExecute()
        {
            mCallback?.Invoke(false);
            mCallback = null;
            base.CancelCommandExecute();
        }

        /// <summary>
        /// Always true, so the finish button is never shown as disabled.
        /// </summary>
        protected override bool FinishCommandCanExecute()
        {
            return true;
        }


        protected override void FinishCommandExecute()
        {
            mCallback?.Invoke(true);
            mCallback = null;
            base.FinishCommandExecute();
        }

        private void OnDrawerStateChanged(DrawerStateChangeData data)
        {
            // Only an opening drawer reacts here; closing events are ignored. The call goes
            // through FinishCommandExecute, so the callback gets true unless a button has already
            // consumed it.
            if (data.IsOpen)
            {
                Common.Log.Write("User opened drawer, cancelling logout");
                this.FinishCommandExecute();
            }
        }

    }
}
