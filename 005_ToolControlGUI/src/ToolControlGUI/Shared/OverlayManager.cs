/*
 * Keeps the stack of open overlays for the view: the last entry of Overlays is the top one and is
 * CurrentOverlay. Launch requests may arrive on any thread, but adding and removing both run on
 * the UI thread under mLock. After each change, IsTop is recomputed for every overlay and
 * CurrentOverlay is announced again. IsChanged reports whether any open overlay holds changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlOperations;

namespace ToolControlGUI.Shared
{
    //  Shows the program's overlays: takes each one launched (OverlayLaunchRequestEvent), activates it on top of
    //  the others and drops it when it finishes
    public class OverlayManager : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Guards Overlays so that readers on other threads see a consistent list while the UI
        /// thread adds or removes overlays.
        /// </summary>
        private readonly object mLock = new object();

        public OverlayManager(IDisplayManagerInfo info)
        {
            info.EventManager.GetEvent<OverlayLaunchRequestEvent>().Subscribe(OnOverlayLaunchRequest, true);
        }

        public ObservableCollectionRange<AbstractOverlayBaseVM> Overlays { get; } = new ObservableCollectionRange<AbstractOverlayBaseVM>();

        public AbstractOverlayBaseVM CurrentOverlay
        {
            get
            {
                lock (mLock)
                {
                    return Overlays.LastOrDefault();
                }
            }
        }

        public bool IsChanged => GetChangedOverlays().Count > 0;

        public List<AbstractOverlayBaseVM> GetChangedOverlays()
        {
            lock (mLock)
            {
                return Overlays.Where(o => o.IsChanged).ToList();
            }
        }

        private void OnOverlayLaunchRequest(AbstractOverlayBaseVM overlay)
        {
            // A null overlay, or one already finished, is neither shown nor subscribed.
            if (overlay == null || overlay.IsFinished)
            {
                return;
            }
            overlay.Finished += OnOverlayFinished;
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                lock (mLock)
                {
                    Overlays.Add(overlay);
                    // Only the overlay just added ends with IsTop set; the flags are set while
                    // walking a copy, not the list itself.
                    Overlays.ToList().ForEach(o => o.IsTop = o == Overlays.LastOrDefault());
                }
                OnPropertyChanged(nameof(CurrentOverlay));
                overlay.Activate();
            });
        }

        private void OnOverlayFinished(object sender, EventArgs e)
        {
            var overlay = (AbstractOverlayBaseVM)sender;
            // Unsubscribing at once means a second Finished from the same overlay does not run the
            // removal again.
            overlay.Finished -= OnOverlayFinished;
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                lock (mLock)
                {
                    Overlays.Remove(overlay);
                    // After a removal, the new last overlay becomes the top one; when none are
                    // left, no flag is set.
                    Overlays.ToList().ForEach(o => o.IsTop = o == Overlays.LastOrDefault());
                }
                OnPropertyChanged(nameof(CurrentOverlay));
            });
        }
    }
}
