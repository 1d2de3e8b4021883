/*
 * Shows the end-of-session summary at a device and decides whether the session goes on. Activation
 * plays one sound per summary block and, when a scan callback is given, listens for processed
 * scans. Continue and an accepted scan set mContinued before finishing. OnFinished does its work
 * once: it drops the scan subscription and calls the end-of-session callback only when mContinued
 * is false, so logout, cancel or any other finish ends the session. Printing a receipt resets the
 * inactivity timer and leaves the overlay open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared.Devices
{
    //  The end of a session at a device: what was issued, returned, dropped off... Continue (or a scan the scan callback handles) keeps
    //  the session, anything else (logout, a tap, the timeout) ends it through the callback
    public class SessionSummaryOverlayVM : AbstractOverlayVM
    {
        public class SummaryBlockInfo
        {
            public SummaryBlockInfo(string title, SoundFiles doneSound, SoundFiles noneSound, int count = 0, int? durableCount = null,
                int? consumableCount = null, int? personalToolCount = null, string customText = null)
            {
                Title = title;
                DoneSound = doneSound;
                NoneSound = noneSound;
                Count = count;
                DurableCount = durableCount;
                ConsumableCount = consumableCount;
                PersonalToolCount = personalToolCount;
                CustomText = customText;
            }

            public string Title { get; }
            public SoundFiles DoneSound { get; }
            public SoundFiles NoneSound { get; }
            public int Count { get; }
            public int? DurableCount { get; }
            public int? ConsumableCount { get; }
            public int? PersonalToolCount { get; }
            public string CustomText { get; }
            /// <summary>
            /// With CustomText set, Count fills its placeholder; for example, "{0} tools" with
            /// Count 3 gives "3 tools". Without CustomText the bare number is shown.
            /// </summary>
            public string CountText => CustomText == null ? Count.ToString() : string.Format(CustomText, Count);
        }

        private readonly Action mCallback;
        private readonly Func<bool> mContinueCallback;
        private readonly Action mPrintReceiptCallback;
        private readonly Func<UserScanData, bool> mScanCallback;
        /// <summary>
        /// Becomes true only when continuing was accepted. OnFinished reads it to decide whether to
        /// call the end-of-session callback.
        /// </summary>
        private bool mContinued;

        /// <summary>
        /// timeoutSeconds is passed to the base overlay as its inactivity timeout.
        /// </summary>
        public SessionSummaryOverlayVM(List<SummaryBlockInfo> summaryBlocks, IDisplayManagerInfo info, int statusChangeQty, int maintQty,
            int timeoutSeconds, Action callback, Action printReceiptCallback, string continueText, Func<bool> continueCallback, string logoutText,
            Func<UserScanData, bool> scanCallback = null, string customText = null, Brush customTextBackground = null)
            : base(info, timeoutSeconds)
        {
            SummaryBlocks = summaryBlocks;
            StatusChangeQty = statusChangeQty;
            MaintQty = maintQty;
            mCallback = callback;
            mPrintReceiptCallback = printReceiptCallback;
            ContinueText = continueText;
            mContinueCallback = continueCallback;
            LogoutText = logoutText;
            mScanCallback = scanCallback;
            CustomText = customText;
            CustomTextBackground = customTextBackground;

            ContinueCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SessionSummaryOverlay_ContinueCommand, HandlerType.Feedback, true)
            {
                CanExecuteDelegate = x => mContinueCallback != null,
                ExecuteDelegate = x =>
                {
                    // The continue callback can refuse. When it returns false the overlay stays
                    // open. When it returns true, mContinued must be set before OnFinished, which
                    // reads it.
                    if (mContinueCallback())
                    {
                        mContinued = true;
                        OnFinished();
                    }
                }
            };
            LogoutCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SessionSummaryOverlay_LogoutCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => OnFinished()
            };
            // Cancel is the very same command object as logout, so cancelling also ends the
            // session through the callback.
            CancelCommand = LogoutCommand;
            PrintReceiptCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SessionSummaryOverlay_PrintReceiptCommand, HandlerType.Feedback, true)
            {
                CanExecuteDelegate = x => mPrintReceiptCallback != null,
                ExecuteDelegate = x =>
                {
                    // Printing counts as activity, so the inactivity timer restarts before the
                    // receipt callback runs.
                    ResetInactivityTimer();
                    mPrintReceiptCallback();
                }
            };
        }

        public List<SummaryBlockInfo> SummaryBlocks { get; }
        public int StatusChangeQty { get; }
        public int MaintQty { get; }
        public string ContinueText { get; }
        public string LogoutText { get; }
        public string CustomText { get; }
        public Brush CustomTextBackground { get; }
        /// <summary>
        /// These mirror the can-execute tests of continue and print, so a missing callback both
        /// hides the button and disables its command.
        /// </summary>
        public bool ShowContinue => mContinueCallback != null;
        public bool ShowPrintReceipt => mPrintReceiptCallback != null;

        public ICommand ContinueCommand { get; }
        public ICommand LogoutCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand PrintReceiptCommand { get; }

        public override void Activate()
        {
            base.Activate();
            if (mScanCallback != null)
            {
                // Scans are handled on the UI thread. The subscription exists only when there is a
                // scan callback, matching the conditional unsubscribe in OnFinished.
                Info.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnUserScan, ThreadOption.UIThread, true);
            }
            foreach (var block in SummaryBlocks)
            {
                // Each block plays its done sound when its count is above zero and its none sound
                // otherwise. For example, blocks with counts 2 and 0 play the first block's done
                // sound and the second block's none sound.
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(block.Count > 0 ? block.DoneSound : block.NoneSound));
            }
        }

        protected override void OnFinished()
        {
            // Returns early once the overlay counts as finished, so a second finish neither
            // unsubscribes again nor calls the end-of-session callback twice.
            if (IsFinished)
            {
                return;
            }
            if (mScanCallback != null)
            {
                Info.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnUserScan);
            }
            base.OnFinished();
            if (!mContinued)
            {
                // The end-of-session callback runs after the base finish.
                mCallback?.Invoke();
            }
        }

        private void OnUserScan(UserScanData scan)
        {
            // Scan handling comes from an event rather than a command, so it goes through the
            // error handler here, at its own location with Feedback handling.
            Info.ErrorHandlerFactory(() =>
            {
                // A rejected scan leaves the overlay open. An accepted scan finishes it, and the
                // session continues only if a continue callback exists and returns true. For
                // example, with no continue callback mContinued stays false and mCallback ends the
                // session.
                if (mScanCallback(scan))
                {
                    mContinued = mContinueCallback?.Invoke() == true;
                    OnFinished();
                }
            }, ConditionLocations.SessionSummaryOverlay_OnUserScan, HandlerType.Feedback);
        }
    }
}
