/*
 * Records whether a device is offline by adding or removing a DeviceOffline status on the tool
 * that belongs to that device. ManageUpdate looks the device up by serial number and builds one
 * status for its tool, stamped with the log time. It deletes that status when the device comes
 * online, and adds it when the device goes offline and no matching status exists yet. Validate and
 * LogChanges return empty lists, so ManageUpdate does all the work.
 */
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    public class DeviceOnlineUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DeviceOnlineDbUpdater;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        private readonly string mDeviceSerialNumber;
        private readonly bool mIsOnline;
        private readonly bool mUseDbIdentity;

        public DeviceOnlineUpdater(string deviceSerialNumber, bool isOnline, bool useDbIdentity = false)
        {
            mDeviceSerialNumber = deviceSerialNumber;
            mIsOnline = isOnline;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// Get the type of this update, useful for logging
        /// </summary>
        public string GetUpdateType()
        {
            return "DeviceOnlineUpdater";
        }

        public string GetUpdateInfo()
        {
            return "Device " + mDeviceSerialNumber + " is " + (mIsOnline ? "Online" : "Offline");
        }

        /// <summary>
        /// We don't save the previous state of this one
        /// </summary>
        public string GetPreviousInfo()
        {
            // Returns null rather than an empty string.
            return null;
        }

        public List<ValidationError> Validate(ToolControl.Database.ChangeLogging.LogInfo logInfo)
        {
            // Do nothing
            return new List<ValidationError>(0);
        }

        public List<WcfEventLog> LogChanges(ToolControl.Database.ChangeLogging.LogInfo logInfo)
        {
            // Do not care
            return new List<WcfEventLog>();
        }

        public void ManageUpdate(ToolControl.Database.ChangeLogging.LogInfo logInfo)
        {
            ToolStatusDb statusDb = new ToolStatusDb(logInfo.DbConnection);
            WcfDevice device = new WcfDeviceGetter(logInfo.DbConnection).GetByPrimaryKey(mDeviceSerialNumber);
            // The same status object is the key for the delete and the row for the add, so both
            // branches act on the pair of tool id and DeviceOffline.
            var status = new WcfToolStatus
            {
                ToolID = device.ToolId.Value,
                StatusID = (int) ToolStatuses.DeviceOffline,
                DateApplied = logInfo.LogTime
            };

            if (mIsOnline)
            {
                // Delete is called whether or not an offline status exists for the tool.
                statusDb.Delete(status);
            }
            else if (new WcfToolStatusGetter(logInfo.DbConnection).GetByToolIdAndStatusId(status.ToolID, status.StatusID) == null)
            {
                // Added only when no status with this tool id and status id exists, so a repeated
                // offline report adds nothing. For example, the first offline report adds the row,
                // and a second finds it and leaves the table as it is.
                statusDb.Add(status);
            }
        }
    }
}
