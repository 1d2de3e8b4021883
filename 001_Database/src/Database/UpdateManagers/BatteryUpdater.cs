/*
 * Applies a list of battery states in one of two modes chosen by the constructor. In device mode,
 * ManageUpdate replaces the whole battery table: it keeps the old rows for GetPreviousInfo,
 * deletes them, adds back only the present batteries that pass validation, and queues a
 * battery-state pending update for the device location. In location mode, the whole list goes to a
 * single location-scoped database call. LogChanges adds no events in either mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControl.Database.UpdateManagers
{
    public class BatteryUpdater : IDbUpdateManager
    {
        /// <summary>
        /// True only when the EventLogInfo constructor is used; it selects the replace-all path in
        /// ManageUpdate, which is the only path that reads mEventLogInfo.
        /// </summary>
        private readonly bool mIsDevice;
        private readonly List<WcfBattery> mBatteryStatuses;
        /// <summary>
        /// Set only by the device path of ManageUpdate, so GetPreviousInfo returns "(Empty)" before
        /// that call and always in location mode.
        /// </summary>
        private List<WcfBattery> mPreviousItem;
        /// <summary>
        /// Used only by the location path; it stays 0 when the device constructor is used.
        /// </summary>
        private readonly int mDeviceLocationId;
        private readonly EventLogInfo mEventLogInfo;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationTree | ConditionLocations.Battery;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public BatteryUpdater(List<WcfBattery> batteryStatuses, int deviceLocationId)
        {
            mIsDevice = false;
            mBatteryStatuses = batteryStatuses;
            mDeviceLocationId = deviceLocationId;
        }

        public BatteryUpdater(List<WcfBattery> batteryStatuses, EventLogInfo eventInfo)
        {
            mIsDevice = true;
            mEventLogInfo = eventInfo;
            mBatteryStatuses = batteryStatuses;
        }

        public string GetPreviousInfo()
        {
            if (mPreviousItem != null)
            {
                var sb = new System.Text.StringBuilder();
                foreach (var item in mPreviousItem)
                    sb.AppendLine(item.LogInfo());
                return sb.ToString();
            }

            return "(Empty)";
        }

        public string GetUpdateInfo()
        {
            if (mBatteryStatuses != null)
            {
                var sb = new System.Text.StringBuilder();
                foreach (var item in mBatteryStatuses)
                    sb.AppendLine(item.LogInfo());
                return sb.ToString();
            }

            return "(Empty)";
        }

        public string GetUpdateType()
        {
            return nameof(BatteryUpdater);
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var db = new BatteryDb(logInfo.DbConnection);
            // Device Database (desktop/mobile)
            if (mIsDevice)
            {
                mPreviousItem = db.GetListOfAll();
                // Rows are removed before the loop, so a battery that is absent or fails
                // validation ends up with no row at all instead of keeping its old one.
                db.DeleteAll();

                // The presence filter runs before validation, so empty slots are neither stored
                // nor reported in a warning.
                foreach (var item in mBatteryStatuses.Where(batt => batt.BatteryState.IsBatteryPresent()))
                {
                    var errors = WcfBatteryValidator.Validate(item);
                    if (errors.Count == 0)
                    {
                        db.Add(item);
                    } 
                    else
                    {
                        // An invalid battery is logged and skipped rather than failing the update,
                        // so the valid ones are still stored.
                        Log.Write(Log.Type.Warning, $"Invalid connected battery: {string.Join(",", errors)}\n {item.LogInfo()}");
                    }
                }

                var pendingDb = new PendingUpdateDb(logInfo.DbConnection);
                // The battery pending update is keyed with id 0, and the device location comes
                // from the EventLogInfo given to the device constructor.
                pendingDb.UpdateForDevice(new WcfPendingUpdate(PendingUpdateTypes.BatteryStateChange, 0, logInfo.LogTime)
                {
                    LocationId = mEventLogInfo.DeviceLocationId
                });
                return;
            }

            db.UpdateBatteryStatesForLocation(mDeviceLocationId, mBatteryStatuses);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            var errorList = new List<ValidationError>();
            if (mBatteryStatuses != null)
            {
                foreach (var item in mBatteryStatuses)
                {
                    errorList.AddRange(WcfBatteryValidator.Validate(item));
                }
            }
            return errorList;
        }
    }
}
