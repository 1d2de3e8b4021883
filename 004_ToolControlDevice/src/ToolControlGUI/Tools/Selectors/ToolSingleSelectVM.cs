/*
 * Overlay that lists tools, optionally sorted, and calls the callback at most once. Touches go
 * through SelectByTouch and scans arrive as ProcessedScanEvent while subscribed, while cancel and
 * the inactivity time-out pass null; every path ends in Choose. Choose takes the callback under a
 * lock and clears it, so whichever path comes first wins and later ones do nothing. OnFinished
 * removes the scan subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Selectors
{
    //  One tool chosen from a list, by touch or, with selectByScan, by scanning its tag; with tagScanRequired a tool that has a tag
    //  can only be chosen by its scan. The callback gets the tool, or null when the user cancels or the overlay times out
    //  (ended from outside with HardCancel, the overlay calls nobody)
    public class ToolSingleSelectVM : AbstractOverlayVM
    {
        private readonly object mSelectLock = new object();
        private readonly bool mSelectByScan;
        private readonly bool mTagScanRequired;
        private readonly Action mDiagnosticsCallback;
        /// <summary>
        /// Not readonly: Choose sets it to null once it has been taken.
        /// </summary>
        private Action<ToolDisplay> mCallback;

        public ToolSingleSelectVM(string title, IDisplayManagerInfo info, List<ToolDisplay> tools, Action<ToolDisplay> callback, bool allowCancel = true,
            List<SortDescription> sortDescriptions = null, Action diagnosticsCallback = null, bool selectByScan = false, bool tagScanRequired = false,
            int inactivityTimeoutSeconds = 0)
            : base(info, inactivityTimeoutSeconds)
        {
            Title = title;
            Tools = tools ?? new List<ToolDisplay>();
            mCallback = callback;
            mDiagnosticsCallback = diagnosticsCallback;
            // A required tag scan implies scan selection, so the scan subscription exists whenever
            // tagScanRequired is set.
            mSelectByScan = selectByScan || tagScanRequired;
            mTagScanRequired = tagScanRequired;
            // The view sorts without reordering the Tools list itself.
            ToolsView = new ListCollectionView(Tools);
            foreach (SortDescription sort in sortDescriptions ?? new List<SortDescription>())
            {
                ToolsView.SortDescriptions.Add(sort);
            }
            SelectCommand = info.CommandFactory.Create(x => SelectByTouch((ToolDisplay)x), ConditionLocations.SelectCommand,
                HandlerType.DisplayOverlay_Background, true, true, true);
            CancelCommand = info.CommandFactory.Create(x => Choose(null, OverlayFinishTypes.Cancelled), ConditionLocations.CancelCommand, HandlerType.DisplayOverlay_Background, true, allowCancel);
            DiagnosticsCommand = info.CommandFactory.Create(x => mDiagnosticsCallback(), ConditionLocations.SelectCommand,
                HandlerType.DisplayOverlay_Background, true, diagnosticsCallback != null);
            if (mSelectByScan)
            {
                Info.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnProcessedScanEvent);
            }
        }

        public string Title { get; }
        public List<ToolDisplay> Tools { get; }
        public ICollectionView ToolsView { get; }
        public ICommand SelectCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand DiagnosticsCommand { get; }

        private void SelectByTouch(ToolDisplay tool)
        {
            // Any touch counts as activity, even one that is then refused.
            ResetInactivityTimer();
            // A tool without a tag, or without ToolInfo, can still be touched when scans are
            // required.
            if (mTagScanRequired && !string.IsNullOrEmpty(tool.ToolInfo?.Tag))
            {
                // Publishes a sound request with no sound file and the ScanTag text, and leaves
                // the overlay open.
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.ScanTag));
                return;
            }
            Choose(tool);
        }

        private void OnProcessedScanEvent(UserScanData processedScan)
        {
            // Only tool barcode scans that carry an item count; other scan data falls through to
            // the not-found notice.
            if (processedScan is BarCodeScanData<ToolDisplay> toolScan && toolScan.Item != null)
            {
                // Matched by id against this overlay's list, so a scanned tool that is not offered
                // here is reported as not found.
                ToolDisplay tool = Tools.FirstOrDefault(t => t.Id == toolScan.Item.Id);
                if (tool != null)
                {
                    Log.Write($"Tool {tool.Id} selected by scan");
                    Choose(tool);
                    return;
                }
            }
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.NotFound));
        }

        private void Choose(ToolDisplay tool, OverlayFinishTypes finishType = OverlayFinishTypes.Submitted)
        {
            Action<ToolDisplay> callback;
            // The lock makes reading and clearing one step, so two concurrent callers cannot both
            // obtain the callback.
            lock (mSelectLock)
            {
                callback = mCallback;
                mCallback = null;
            }
            if (callback == null)
            {
                return;
            }
            // The finish type and OnFinished come before the callback, so the scan subscription is
            // already gone when the caller's code runs.
            FinishType = finishType;
            OnFinished();
            callback(tool);
        }

        protected override void OnInactivityTimerExpired()
        {
            // A time-out reports ChildVmTimedOut and passes null, as a cancel does.
            Choose(null, OverlayFinishTypes.ChildVmTimedOut);
        }

        protected override void OnFinished()
        {
            // Matches the constructor: only an overlay that selects by scan has subscribed.
            if (mSelectByScan)
            {
                Info.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedScanEvent);
            }
            base.OnFinished();
        }
    }
}
