/*
 * Tracks each toolbox drawer's open state and scan quality. It reconciles hardware open and close
 * reports with a per-drawer bad-scan flag stored in the database and with the current employee.
 * Once the hardware layer is handed in, it builds one DrawerStateDisplay per calibrated drawer and
 * loads or seeds that drawer's database row. It then sounds alerts for bad drawers and subscribes
 * to tool, employee, training-signature and detection events. Those events and the drawer
 * callbacks change the shared DrawerStates list, then funnel into a throttled refresh that reloads
 * drawer states and recomputes the incorrect-drawer-state device status.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Events;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Wcf;
using ToolDetectionMonitor;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class DrawerStateMonitor : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Supplies the event bus, error-handler factory, database connection string, device config
        /// and current employee used throughout.
        /// </summary>
        private readonly IDeviceInfo mInfo;
        /// <summary>
        /// Null until HardwareLayerInitialized runs; the drawer callback reads calibration data
        /// through it.
        /// </summary>
        private IToolboxHAL mHardwareLayer;
        /// <summary>
        /// Created on the first RefreshDrawerConditions call and reused, so bursts of refresh
        /// requests share one throttled action.
        /// </summary>
        private Throttler mRefreshDrawerConditionsThrottler;

        /// <summary>
        /// One entry per drawer, with Id equal to the list index plus one, so drawer number n lives
        /// at index n - 1. The list is replaced as a whole during initialization and is empty
        /// before that.
        /// </summary>
        public List<DrawerStateDisplay> DrawerStates { get; private set; }

        /// <summary>
        /// DrawerStates starts empty, so drawer callbacks that index into it depend on
        /// initialization having filled it first.
        /// </summary>
        public DrawerStateMonitor(IDeviceInfo info)
        {
            mInfo = info;
            DrawerStates = new List<DrawerStateDisplay>();
        }

        public void HardwareLayerInitialized(IToolboxHAL hardwareLayer)
        {
            mHardwareLayer = hardwareLayer;
            // The open/close handler is attached even when calibration data is missing and the
            // rest of initialization is skipped.
            if (mHardwareLayer.DrawerStateChangeProvider != null)
            {
                mHardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent += OnDrawerStateChanged;
            }

            // Only calibration set 0 is used. Without it, DrawerStates stays empty and no event
            // subscriptions are made.
            if (mHardwareLayer?.CameraCalibrationDataSet?[0] != null)
            {
                mInfo.ErrorHandlerFactory.Get(new Action(() =>
                {
                    var camCalData = mHardwareLayer.CameraCalibrationDataSet[0];
                    var numDrawers = camCalData.NumToolboxDrawers;
                    var drawerHeightsMillimeters =
                        camCalData.DrawerCalData.Take(numDrawers).Select(d => d.DrawerPosition);
                    var drawerHeightsDiffs = new List<int>();
                    // Starting at -1 makes the first entry the first position plus one. For
                    // example, positions 100, 250, 400 give differences 101, 150, 150.
                    var prevHeight = -1;
                    foreach (var dh in drawerHeightsMillimeters)
                    {
                        drawerHeightsDiffs.Add(dh - prevHeight);
                        prevHeight = dh;
                    }

                    var drawerHeightsDifferences = drawerHeightsDiffs
                        .Select((dh, idx) => new DrawerStateDisplay(idx + 1, dh)).ToList();
                    using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        conn.Open();
                        var drawerDataDb = new DrawerDataDb(conn);
                        foreach (var drawerState in drawerHeightsDifferences)
                        {
                            // An existing row sets IsGoodScan from its stored BadScan flag. A
                            // missing row is created as not bad, and the display keeps the
                            // IsGoodScan value it was constructed with.
                            var drawerData = drawerDataDb.GetByDrawerNumber(drawerState.Id);
                            if (drawerData != null)
                            {
                                drawerState.IsGoodScan = !drawerData.BadScan;
                            }
                            else
                            {
                                drawerDataDb.Add(new WcfDrawerData(drawerState.Id) { BadScan = false });
                            }
                        }
                    }

                    foreach (var ds in drawerHeightsDifferences.Where(ds => !ds.IsGoodScan))
                    {
                        // Each drawer's sound is found by offset from BadScanDrawer1, which relies
                        // on the per-drawer sounds being consecutive enum values. Drawer 3, for
                        // example, gives BadScanDrawer1 + 2.
                        mInfo.EventManager
                            .GetEvent<SoundRequestEvent>()
                            .Publish(new SoundInfo((SoundFiles)((int)SoundFiles.BadScanDrawer1 + (ds.Id - 1)),
                                null, SoundInfo.PlayOptions.SoundPlayingPriority));
                    }

                    // The list is published only after the database values are applied, so
                    // observers never see a half-loaded set.
                    DrawerStates = drawerHeightsDifferences;
                    OnPropertyChanged("DrawerStates");

                    // The first refresh runs before the subscriptions, so handlers only ever queue
                    // later refreshes.
                    RefreshDrawerConditions();

                    // All four handlers run on background threads, so they can run at the same
                    // time as drawer callbacks and the throttled refresh.
                    mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdateEvent,
                        ThreadOption.BackgroundThread, true);
                    mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>()
                        .Subscribe(OnCurrentEmployeeUpdated, ThreadOption.BackgroundThread, true);
                    mInfo.EventManager.GetEvent<Events.DrawerTrainingSignaturesUpdatedEvent>().Subscribe(
                        OnDrawerTrainingSignaturesUpdatedEvent, ThreadOption.BackgroundThread, true);
                    mInfo.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Subscribe(
                        OnToolDetectionDataProcessingCompleteEvent, ThreadOption.BackgroundThread, true);
                }), ConditionLocations.DrawerStateMonitorOnHardwareLayerInitialized).Invoke();
            }
            else
            {
                Log.Write("No camera calibration data for DrawerStateMonitor, skipping init");
            }
        }

        public void Dispose()
        {
            // Nulling the throttler means any later RefreshDrawerConditions call would build a
            // fresh one.
            mRefreshDrawerConditionsThrottler?.Dispose();
            mRefreshDrawerConditionsThrottler = null;

            if (mHardwareLayer?.DrawerStateChangeProvider != null)
            {
                mHardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;
            }

            // These unsubscribes also run when initialization was skipped and nothing was ever
            // subscribed.
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdated);
            mInfo.EventManager.GetEvent<Events.DrawerTrainingSignaturesUpdatedEvent>()
                .Unsubscribe(OnDrawerTrainingSignaturesUpdatedEvent);
            mInfo.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>()
                .Unsubscribe(OnToolDetectionDataProcessingCompleteEvent);
        }

        private void OnDrawerStateChanged(DrawerStateChangeData drawerStateChangeData)
        {
            mInfo.ErrorHandlerFactory.Get(new Action(() =>
            {
                // Converts the 1-based drawer number to a list index.
                var drawerState = DrawerStates[drawerStateChangeData.DrawerNumber - 1];
                drawerState.IsOpen = drawerStateChangeData.IsOpen;

                var eventLogs = new List<WcfEventLog>();
                if (drawerStateChangeData.IsOpen)
                {
                    eventLogs.Add(AccessLogBuilder.DrawerOpen(drawerStateChangeData.DrawerNumber, mInfo.EventInfo));
                }
                else
                {
                    eventLogs.Add(AccessLogBuilder.DrawerClose(drawerStateChangeData.DrawerNumber, mInfo.EventInfo));

                    // The line count a complete scan must reach comes from this drawer's fiducial
                    // spacing in its calibration data.
                    var linesNeededForCompleteDrawerScan =
                        FoamConstants.GetCompleteScanBackLineInPixels(
                            mHardwareLayer.CameraCalibrationDataSet[0].DrawerCalData[drawerStateChangeData.DrawerNumber - 1].FidSpacingInPixels);
                    // A scan counts as complete only when LastLineSeen is less than or equal to
                    // that threshold.
                    var lineCountSeenCloseEnough =
                        drawerStateChangeData.LastLineSeen <= linesNeededForCompleteDrawerScan;

                    if (!drawerStateChangeData.IsGoodScan)
                    {
                        eventLogs.Add(AccessLogBuilder.DrawerFailedBadScan(drawerStateChangeData.DrawerNumber,
                            mInfo.EventInfo));
                    }

                    // The redo and per-drawer nag sounds play if the hardware reports a bad scan,
                    // or if an already-bad drawer closes with an incomplete scan, or if complete
                    // drawer opening is forced and the scan is incomplete.
                    if (!drawerStateChangeData.IsGoodScan ||
                        (!drawerState.IsGoodScan && !lineCountSeenCloseEnough) ||
                        (mInfo.DeviceConfig.CompleteDrawerOpenForce && !lineCountSeenCloseEnough))
                    {
                        mInfo.EventManager
                            .GetEvent<SoundRequestEvent>()
                            .Publish(new SoundInfo(SoundFiles.RedoToolBox, null,
                                SoundInfo.PlayOptions.InterruptAndNag));
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                            new SoundInfo((SoundFiles)((int)SoundFiles.BadScanDrawer1 +
                                                       (drawerStateChangeData.DrawerNumber - 1)), null,
                                SoundInfo.PlayOptions.InterruptAndNag));
                    }

                    // Once a drawer is bad, only a good and complete scan clears it. Clearing also
                    // drops its pending incomplete-scan log and stops its nag. A good but
                    // incomplete scan leaves the drawer bad.
                    if (drawerState.IsGoodScan == false)
                    {
                        if (drawerStateChangeData.IsGoodScan)
                        {
                            if (lineCountSeenCloseEnough)
                            {
                                drawerState.IsGoodScan = true;
                                drawerState.PendingIncompleteScanEventLog = null;
                                mInfo.EventManager
                                    .GetEvent<SoundStopNagRequestEvent>()
                                    .Publish((SoundFiles)((int)SoundFiles.BadScanDrawer1 +
                                                          (drawerStateChangeData.DrawerNumber - 1)));
                            }
                        }
                    }
                    else
                    {
                        // For a drawer that was good, forced complete opening with an incomplete
                        // scan marks it bad. It also holds an incomplete-scan log that
                        // OnCurrentEmployeeUpdated saves later, when it receives an employee with
                        // a negative Id.
                        if (mInfo.DeviceConfig.CompleteDrawerOpenForce && !lineCountSeenCloseEnough)
                        {
                            drawerState.IsGoodScan = false;
                            drawerState.PendingIncompleteScanEventLog =
                                AccessLogBuilder.DrawerFailedIncompleteScan(
                                    drawerNumber: drawerStateChangeData.DrawerNumber, info: mInfo.EventInfo);
                        }
                        else
                        {
                            drawerState.IsGoodScan = drawerStateChangeData.IsGoodScan;
                        }

                        // The alert here uses normal priority rather than InterruptAndNag.
                        if (drawerState.IsGoodScan == false)
                        {
                            mInfo.EventManager
                                .GetEvent<SoundRequestEvent>()
                                .Publish(new SoundInfo(
                                    (SoundFiles)((int)SoundFiles.BadScanDrawer1 +
                                                 (drawerStateChangeData.DrawerNumber - 1)), null,
                                    SoundInfo.PlayOptions.SoundPlayingPriority));
                        }
                        else if (drawerState.IsGoodScan)
                        {
                            mInfo.EventManager
                                .GetEvent<SoundStopNagRequestEvent>()
                                .Publish((SoundFiles)((int)SoundFiles.BadScanDrawer1 +
                                                      (drawerStateChangeData.DrawerNumber - 1)));
                        }
                    }
                }

                // Refresh runs for both open and close, after every flag change above.
                drawerState.Refresh();

                try
                {
                    // A busy database only logs a warning. When that happens, these event logs and
                    // the status update are dropped for this change. Any other SQLite error is
                    // rethrown to the error handler.
                    mInfo.SaveEventLogsToDatabase(eventLogs);

                    // The incorrect-drawer-state status is set when any drawer reports
                    // GeneratesBadDrawerStateStatus.
                    DeviceStatusHelper.UpdateDeviceStatusState(DrawerStates.Any(ds =>
                                ds.GeneratesBadDrawerStateStatus), ToolStatuses.IncorrectDrawerState, mInfo,
                            mInfo.Device.ToolId.Value,
                            true);
                }
                catch (SQLiteException sqlExc)
                {
                    if (sqlExc.ResultCode == SQLiteErrorCode.Busy)
                    {
                        Log.Write(Log.Type.WARNING, "Db busy during OnDrawerStateChange, suppressing error display");
                    }
                    else
                    {
                        throw;
                    }
                }
            }), ConditionLocations.DrawerStateMonitorOnDrawerStateChanged, HandlerType.ErrorHandler).Invoke();
        }

        /// <summary>
        /// An employee with a negative Id clears all pending verify or confirm flags. It then
        /// persists the in-memory scan flags and saves any held incomplete-scan logs. A refresh
        /// follows in every case.
        /// </summary>
        private void OnCurrentEmployeeUpdated(WcfEmployee employee)
        {
            if (employee.Id < 0)
            {
                foreach (var drawerState in DrawerStates)
                {
                    drawerState.HasPendingVerifyOrConfirm = false;
                }

                // Bad-scan flags are written before the held logs are flushed.
                UpdateBadScanInDb();

                var eventLogList = new List<WcfEventLog>();
                foreach (var drawerState in DrawerStates)
                {
                    if (drawerState.PendingIncompleteScanEventLog != null)
                    {
                        // Each held log is cleared once it is queued, so it is saved only once.
                        eventLogList.Add(drawerState.PendingIncompleteScanEventLog);
                        drawerState.PendingIncompleteScanEventLog = null;
                    }
                }

                mInfo.SaveEventLogsToDatabase(eventLogList);
            }

            RefreshDrawerConditions();
        }

        private void OnToolUpdateEvent(List<int> updates)
        {
            RefreshDrawerConditions();
        }

        private void OnDrawerTrainingSignaturesUpdatedEvent(int drawerNumber)
        {
            RefreshDrawerConditions();
        }

        /// <summary>
        /// Requests go through the throttler, created with 500, instead of running immediately. The
        /// queued action reloads drawer states for the current employee, refreshes each display and
        /// recomputes the device status.
        /// </summary>
        private void RefreshDrawerConditions()
        {
            if (mRefreshDrawerConditionsThrottler == null)
            {
                mRefreshDrawerConditionsThrottler = new Throttler(() =>
                {
                    mInfo.ErrorHandlerFactory.Invoke(new Action(() =>
                    {
                        try
                        {
                            using (var db = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                            {
                                db.Open();
                                var drawerDataDb = new DrawerDataDb(db);
                                drawerDataDb.RefreshDrawerStates(DrawerStates, mInfo.CurrentEmployee.Id);
                            }

                            foreach (var ds in DrawerStates)
                            {
                                ds.Refresh();
                            }

                            DeviceStatusHelper.UpdateDeviceStatusState(DrawerStates.Any(ds =>
                                    ds.GeneratesBadDrawerStateStatus), ToolStatuses.IncorrectDrawerState, mInfo,
                                mInfo.Device.ToolId.Value,
                                true);
                        }
                        catch (SQLiteException sqlExc)
                        {
                            if (sqlExc.ResultCode == SQLiteErrorCode.Busy)
                            {
                                Log.Write(Log.Type.WARNING,
                                    "Db busy during drawer monitor refresh, suppressing error display and retrying");
                                // On a busy database the refresh asks for itself again through the
                                // throttler, so it retries until the database is free. Other
                                // SQLite errors are rethrown.
                                RefreshDrawerConditions();
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }), ConditionLocations.DrawerStateMonitorRefreshDrawerConditions);
                }, 500);
            }

            mRefreshDrawerConditionsThrottler.RequestAction();
        }

        /// <summary>
        /// Copies each drawer's in-memory scan state to its database row. Rows with no matching
        /// drawer, or whose flag already matches, are not written. BadScanDateTime is stamped in
        /// UTC only when a row changes from good to bad.
        /// </summary>
        private void UpdateBadScanInDb()
        {
            mInfo.ErrorHandlerFactory.Get(new Action(() =>
            {
                using (var db = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    db.Open();
                    var drawerDataDb = new DrawerDataDb(db);
                    drawerDataDb.GetListOfAll().ForEach(d =>
                    {
                        var state = DrawerStates.FirstOrDefault(s => s.Id == d.DrawerNumber);
                        if (state != null)
                        {
                            if (state.IsGoodScan && d.BadScan)
                            {
                                d.BadScan = false;
                                drawerDataDb.Update(d);
                            }
                            else if (!state.IsGoodScan && !d.BadScan)
                            {
                                d.BadScan = true;
                                d.BadScanDateTime = DateTime.UtcNow;
                                drawerDataDb.Update(d);
                            }
                        }
                    });
                }
            }), ConditionLocations.DrawerStateMonitorUpdateBadScanInDb, HandlerType.ErrorHandler).Invoke();
        }

        private void OnToolDetectionDataProcessingCompleteEvent(ToolBoxDrawerProcessingCompleteEventData data)
        {
            // A drawer needs verify or confirm whenever not all of its returns are confirmed.
            UpdatePendingVerifyOrConfirmForDrawer(data.Drawer, !data.AllReturnsConfirmedForDrawer);
        }

        private void UpdatePendingVerifyOrConfirmForDrawer(int drawerNumber, bool newNeedsVerifyOrConfirmState)
        {
            var drawerState = DrawerStates.FirstOrDefault(s => s.Id == drawerNumber);
            // A refresh is queued only when the flag actually changes. Drawer numbers with no
            // display are ignored.
            if (drawerState != null && drawerState.HasPendingVerifyOrConfirm != newNeedsVerifyOrConfirmState)
            {
                drawerState.HasPendingVerifyOrConfirm = newNeedsVerifyOrConfirmState;
                RefreshDrawerConditions();
            }
        }

        /// <summary>
        /// Going unsecured logs a spontaneous unlock and marks every drawer bad. Both paths store
        /// Locked as the opposite of isUnsecured in memory and in the database, and then set the
        /// Locked status from isUnsecured.
        /// </summary>
        public void ToolboxUnsecuredStateUpdated(bool isUnsecured)
        {
            if (isUnsecured)
            {
                var log = AccessLogBuilder.UnlockedStartedSpontaneous(mInfo.EventInfo);
                mInfo.SaveEventLogToDatabase(log);

                MarkAllDrawersBadScan();
            }

            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                mInfo.DeviceParameters.Locked = !isUnsecured;
                var db = new DeviceParametersDb(connection);
                db.UpdateSingleParameter(ParameterNamesDevice.ToolBoxLocked, null, null, null, null, !isUnsecured,
                    false);
            }

            DeviceStatusHelper.UpdateDeviceStatusState(isUnsecured, ToolStatuses.Locked, mInfo, mInfo.Device.ToolId.Value,
                true);
        }

        /// <summary>
        /// Gives outside callers the same all-drawers-bad marking used when the toolbox becomes
        /// unsecured.
        /// </summary>
        public void MarkAllDrawersSuspect()
        {
            MarkAllDrawersBadScan();
        }

        /// <summary>
        /// Marks every drawer bad and discards any held incomplete-scan logs, since the drawer is
        /// now bad anyway. The status is set directly, without checking
        /// GeneratesBadDrawerStateStatus, and then the new flags are persisted. With an empty
        /// DrawerStates the status is still set.
        /// </summary>
        private void MarkAllDrawersBadScan()
        {
            foreach (var drawerState in DrawerStates)
            {
                drawerState.IsGoodScan = false;
                drawerState.PendingIncompleteScanEventLog = null;
                drawerState.Refresh();
            }

            DeviceStatusHelper.UpdateDeviceStatusState(true, ToolStatuses.IncorrectDrawerState, mInfo,
                mInfo.Device.ToolId.Value,
                true);

            UpdateBadScanInDb();
        }
    }
}
