/*
 * Watches free space on fixed drives. Construction hooks log rollover and writes one drive summary
 * to the log. Start then subscribes to date changes and runs a first space check in the
 * background. Each date change logs the summary again and rechecks it. Any drive at or under the
 * threshold gets a diagnostics event saved and a line in one error overlay, which replaces the
 * overlay from the previous check. Both the summary and the check are skipped for
 * ControlledAccessBox and for GUI types whose software does not control the OS, and Dispose
 * removes both subscriptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Common;
using ToolControlSystem;
using ToolControlSystem.EventLog.Events.Device;

namespace GuiShared.Device
{
    class DriveDiagnosticsMonitor : IDisposable
    {
        private readonly IDeviceInfoBase mInfo;
        /// <summary>
        /// The threshold is 2,500,000,000 bytes in decimal units. The check uses
        /// less-than-or-equal, so a drive with exactly this much free space counts as low.
        /// </summary>
        private const long MIN_FREE_SPACE = 2500000000L; //We should be able to support a 1gb log and a 1gb external transfer.
        /// <summary>
        /// Only the overlay from the most recent check is kept, so the next check can cancel it.
        /// </summary>
        private ViewModels.ErrorMessageOverlayVM mLastOverlay;
        /// <summary>
        /// Serializes CheckDriveSpace, which can run from Start and from date changes on background
        /// tasks at the same time.
        /// </summary>
        private readonly object mLock = new object();

        //===========================================================================================================
        public DriveDiagnosticsMonitor(IDeviceInfoBase info)
        {
            mInfo = info;
            // Subscribed in the constructor, before Start, so rollovers are caught even if Start
            // is never called. Dispose removes it.
            Common.Log.LogRolloverEvent += OnLogRollover;
            LogDriveInfo();
        }

        //===========================================================================================================
        public void Start()
        {
            mInfo.EventManager.GetEvent<ToolControlSystem.Events.DateChangedEvent>().Subscribe(OnDateChanged);
            // Runs on a background task with exceptions logged, so Start returns without waiting
            // on drive queries.
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(CheckDriveSpace);
        }

        //===========================================================================================================
        public void Dispose()
        {
            mInfo.EventManager.GetEvent<ToolControlSystem.Events.DateChangedEvent>().Unsubscribe(OnDateChanged);
            Common.Log.LogRolloverEvent -= OnLogRollover;
        }

        //===========================================================================================================
        private void OnLogRollover()
        {
            //A new log file has been started, save the info again
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(LogDriveInfo);
        }

        //===========================================================================================================
        private void LogDriveInfo()
        {
            try
            {
                // ControlledAccessBox is tested first so it gets its own message, even if the
                // general check below would also exclude it.
                if (mInfo.GuiType == GuiTypes.ControlledAccessBox)
                {
                    Log.Write(String.Format("Drive Info not available from Linux OS (GuiType {0})", mInfo.GuiType));
                }
                else if (!mInfo.GuiType.DoesGuiTypeSoftwareControlOS())
                {
                    Log.Write(String.Format("Drive Info not available for GuiType {0}", mInfo.GuiType));
                }
                else
                {
                    // Writes one line per fixed drive; for example, 50,000,000,000 free of
                    // 200,000,000,000 total logs as 25.0%. Exceptions from the drive queries fall
                    // to the catch below and are only logged.
                    Log.Write(string.Join("\n", System.IO.DriveInfo.GetDrives().Where(di => di.DriveType == DriveType.Fixed).Select(di =>
                                                                                                            string.Format(
                                                                                                                "{0} ({1}) space available {2}/{3} {4:0.0}%",
                                                                                                                di.Name,
                                                                                                                di.VolumeLabel,
                                                                                                                di.AvailableFreeSpace,
                                                                                                                di.TotalSize,
                                                                                                                ((double)di.AvailableFreeSpace / (double)di.TotalSize) * 100)).ToList()));
                }
            }
            catch (Exception e)
            {
                Log.Write(Log.Type.Event, String.Format("Failed to get DriveInfo: {0}", e));
            }
        }

        //===========================================================================================================
        private void OnDateChanged(object obj)
        {
            // Logging and the check run in sequence on one background task, so the summary is
            // written before any overlay appears.
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                LogDriveInfo();
                CheckDriveSpace();
            });

        }

        //===========================================================================================================
        private void CheckDriveSpace()
        {
            // Applies the same GUI-type exclusions as LogDriveInfo, written as a single negated
            // condition.
            if (!(mInfo.GuiType.DoesGuiTypeSoftwareControlOS() && mInfo.GuiType != GuiTypes.ControlledAccessBox)) return;

            lock (mLock)
            {
                IEnumerable<DriveInfo> drives = DriveInfo.GetDrives().Where(di => di.DriveType == DriveType.Fixed);

                List<string> badDrives = new List<string>();

                // our FMS app runs on two drives, a boot and OS drive (second drive handles our app and database)
                foreach (DriveInfo di in drives)
                {
                    // Every low drive is reported on each check, so a drive that stays full raises
                    // a new event and overlay on each date change.
                    if (di.AvailableFreeSpace <= MIN_FREE_SPACE)
                    {
                        // In the past we weren't validating drive space and there are already some too full to even save a few days worth of logs.
                        // Notify that this drive needs cleaning up still, but continue to not flood logs or poll/alert elsewhere.
                        badDrives.Add(string.Format("{0} ({1}) space available {2:0.00} GB", di.Name, di.VolumeLabel, (double)di.AvailableFreeSpace / 1000000000.0));
                        try
                        {
                            // A failure while saving the event is logged, and the loop continues
                            // with the next drive.
                            mInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DeviceLowDriveSpaceDetected(mInfo.EventInfo, String.Format("{0} {1:0.00} GB ({2})", di.Name, (double)di.AvailableFreeSpace / 1000000000.0, di.VolumeLabel)));
                        }
                        catch (Exception e)
                        {
                            Log.Write(e);
                        }
                    }
                }

                try
                {
                    // The previous overlay is cancelled on every check, even when no drive is low
                    // now, so a drive that has been cleaned up clears its old warning.
                    mLastOverlay?.HardCancel();
                    mLastOverlay = null;
                }
                catch (Exception e)
                {
                    Log.Write(e);

                }

                if (badDrives.Count > 0)
                {
                    // All low drives share one overlay, and its close callback clears the stored
                    // reference.
                    mLastOverlay = new ViewModels.ErrorMessageOverlayVM(
                        new ConditionInfo(ToolControlSystem.Enums.ConditionCodes.Diagnostics_LowDriveSpace,
                                         ToolControlSystem.Enums.ConditionLocations.DriveDiagnosticsMonitor_CheckDriveSpace,
                                         String.Join(Environment.NewLine, badDrives) + Environment.NewLine + ToolControlSystem.LocalizedText.GUIStrings.ContactTechSupport),
                        mInfo,
                        () => { mLastOverlay = null; return; });

                    mLastOverlay.Launch();
                }
            }
        }
    }
}
