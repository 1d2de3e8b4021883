/*
 * Builds event logs for battery slot events at the device. Each public method only picks a
 * LogActions value and passes its arguments on to Create, which fills one WcfEventLog. The device
 * from info stands as source, destination and data id, so every record is about the device itself,
 * and the current employee from info is the actor. The slot, whether it is a UPS slot, and the
 * serial number go into the Data text.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    //  Event logs of a device's batteries: the slot and the battery's serial number in the data
    public static class BatteryLogBuilder
    {
        /// <summary>
        /// Ejected and the other public methods differ only in the LogActions value they record.
        /// </summary>
        public static WcfEventLog Ejected(DateTime? time, string serialNumber, int slot, bool isUpsSlot, EventLogInfo info)
        {
            return Create(time, LogActions.BatteryEjected, serialNumber, slot, isUpsSlot, info);
        }

        public static WcfEventLog Inserted(DateTime? time, string serialNumber, int slot, bool isUpsSlot, EventLogInfo info)
        {
            return Create(time, LogActions.BatteryInserted, serialNumber, slot, isUpsSlot, info);
        }

        public static WcfEventLog BatteryPowerFaultError(DateTime? time, string serialNumber, int slot, bool isUpsSlot, EventLogInfo info)
        {
            return Create(time, LogActions.BatteryPowerFaultError, serialNumber, slot, isUpsSlot, info);
        }

        public static WcfEventLog BatteryChargeError(DateTime? time, string serialNumber, int slot, bool isUpsSlot, EventLogInfo info)
        {
            return Create(time, LogActions.BatteryChargeError, serialNumber, slot, isUpsSlot, info);
        }

        public static WcfEventLog BatteryFailedError(DateTime? time, string serialNumber, int slot, bool isUpsSlot, EventLogInfo info)
        {
            return Create(time, LogActions.BatteryFailedError, serialNumber, slot, isUpsSlot, info);
        }

        public static WcfEventLog DataInvalid(DateTime? time, string serialNumber, int slot, bool isUpsSlot, EventLogInfo info)
        {
            return Create(time, LogActions.BatteryDataInvalid, serialNumber, slot, isUpsSlot, info);
        }

        //  time null: now
        private static WcfEventLog Create(DateTime? time, LogActions action, string serialNumber, int slot, bool isUpsSlot, EventLogInfo info)
        {
            // For example, UPS slot 2 with serial S1 gives Data "UPS 2: S1", and a non-UPS slot 2
            // gives "2: S1"; a null serial leaves the text after the colon empty. The fallback
            // time is taken in UTC.
            return new WcfEventLog
            {
                EventTime = time ?? DateTime.UtcNow,
                ActionID = action,
                DeviceID = info.DeviceLocationId,
                LocationSourceID = info.DeviceLocationId,
                LocationDestID = info.DeviceLocationId,
                ParentSourceID = info.DeviceParentLocationId,
                EmployeeID = info.CurrentEmployeeId,
                DataType = EventLogDataTypes.Device,
                DataIdIs = info.DeviceLocationId,
                Data = $"{(isUpsSlot ? "UPS " : string.Empty)}{slot}: {serialNumber}",
            };
        }
    }
}
