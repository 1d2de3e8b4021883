/*
 * Runs one open-and-watch cycle for a set of locker hub doors. Start launches the highlighter,
 * unlatches the doors and, once that sequence answers, runs Monitor on a background task. Monitor
 * polls the board every half second and merges each reading with any problem queued in the shared
 * error reporter. It hands the result and the highlighter to the callback until the callback
 * returns false or Cancel is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    //  Opens locker hub doors and watches them: shows the item highlighter, reads the board's open doors until the callback
    //  returns false or the monitor is cancelled, and hands the callback each reading with the problem the user reported since
    public class DoorMonitor
    {
        /// <summary>
        /// A door opened and closed again within one pause is never seen open, so it cannot count
        /// toward TaskSuccessful.
        /// </summary>
        private const int POLL_MILLISECS = 500;
        private const int READ_TIMEOUT_MILLISECS = 5000;

        private readonly IDeviceInfo mInfo;
        private readonly List<int> mDoorAddresses;
        private readonly Func<DoorMonitorUpdateInfo, ItemHighlighterVM, bool> mCallback;
        private readonly HashSet<int> mDoorsOpenedAtLeastOnce = new HashSet<int>();
        /// <summary>
        /// Written by Cancel on another thread and read at each loop pass.
        /// </summary>
        private volatile bool mCancelled;

        internal DoorMonitor(IDeviceInfo info, List<int> doorAddresses, string waitMessage, FxUserErrorReportingVM userErrorReporter,
            Func<DoorMonitorUpdateInfo, ItemHighlighterVM, bool> callback, List<LegendItem> legendItems, ToolDisplay tool)
        {
            mInfo = info;
            mDoorAddresses = doorAddresses ?? new List<int>();
            mCallback = callback;
            // Without a reporter, one with no selectable errors is made, so diagnostics stay
            // disabled.
            UserErrorReporter = userErrorReporter ?? new FxUserErrorReportingVM(info, null);
            Highlighter = new ItemHighlighterVM(info, waitMessage, mDoorAddresses, UserErrorReporter, legendItems, tool);
        }

        public FxUserErrorReportingVM UserErrorReporter { get; }

        public ItemHighlighterVM Highlighter { get; }

        internal void Start()
        {
            Highlighter.Launch();
            // The open result's error is handed to Monitor for its first pass.
            DoorOperations.OpenDoors(mInfo, mDoorAddresses, result =>
            {
                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.LockerHubDoorMonitor, mInfo,
                    () => Monitor(result.UserReportedError),
                    () => Highlighter.HardCancel(OverlayFinishTypes.Cancelled));
            });
        }

        public void Cancel()
        {
            // The running pass, callback and sleep included, still finishes; the highlighter then
            // closes as Submitted.
            mCancelled = true;
        }

        private void Monitor(FxDoorOperationCancelReasons openError)
        {
            bool lastReadFailed = false;
            // Any open failure becomes HardwareError for the first pass, unless the user has
            // already reported a problem.
            var pendingError = openError == FxDoorOperationCancelReasons.None ? FxDoorOperationCancelReasons.None : FxDoorOperationCancelReasons.HardwareError;

            while (!mCancelled)
            {
                var openDoors = ReadOpenDoors();
                // Read and cleared together, so each report reaches the callback once.
                var userError = UserErrorReporter.GetUserReportedError(true);
                if (userError == FxDoorOperationCancelReasons.None)
                {
                    userError = pendingError;
                }
                pendingError = FxDoorOperationCancelReasons.None;

                if (openDoors == null)
                {
                    // Only the first of consecutive failed reads raises HardwareError; a good read
                    // rearms it.
                    if (!lastReadFailed && userError == FxDoorOperationCancelReasons.None)
                    {
                        userError = FxDoorOperationCancelReasons.HardwareError;
                    }
                    lastReadFailed = true;
                }
                else
                {
                    openDoors = openDoors.Where(mDoorAddresses.Contains).ToList();
                    mDoorsOpenedAtLeastOnce.UnionWith(openDoors);
                    lastReadFailed = false;
                }

                // Example for doors 3 and 5: readings [3], [5], [] give seen sets {3}, {3,5},
                // {3,5}; only the third is successful.
                var taskSuccessful = openDoors != null && openDoors.Count == 0 && mDoorsOpenedAtLeastOnce.Count == mDoorAddresses.Count;
                var update = new DoorMonitorUpdateInfo(openDoors, userError, taskSuccessful);
                if (userError != FxDoorOperationCancelReasons.None)
                {
                    Log.Write($"Door monitor {string.Join(",", mDoorAddresses)}: open {(openDoors == null ? "unknown" : string.Join(",", openDoors))}, user error {userError}");
                }
                if (!mCallback(update, Highlighter))
                {
                    break;
                }

                Thread.Sleep(POLL_MILLISECS);
            }

            Log.Write($"Door monitor {string.Join(",", mDoorAddresses)} ended");
            Highlighter.HardCancel(OverlayFinishTypes.Submitted);
        }

        //  the open doors the board reports, null when it cannot be read
        private List<int> ReadOpenDoors()
        {
            var answer = new TaskCompletionSource<List<int>>();
            DoorOperations.GetOpenDoors(mInfo, (result, doors) => answer.TrySetResult(result == ConditionCodes.NoError ? doors : null));
            // Blocks up to five seconds; a timeout gives null, and a later answer goes to an
            // abandoned source.
            return answer.Task.Wait(READ_TIMEOUT_MILLISECS) ? answer.Task.Result : null;
        }
    }
}
