/*
 * Turns a device update into event log entries under the given parent location. A device with no
 * previous version yields one DeviceAdded event carrying its serial number; otherwise there is one
 * DeviceChanged event per changed simple data member.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.ChangeLogging
{
    public static class DeviceChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfDevice update, WcfDevice previous, LogInfo info, int parentLocationId)
        {
            if (previous == null)
            {
                return new List<WcfEventLog> { LocationLogBuilder.DeviceAdded(info.LogTime, info.EmployeeId, update.InventoryLocationId, parentLocationId, update.SerialNumber) };
            }
            return PropertyChanges.Between(previous, update)
                .Select(change => LocationLogBuilder.DeviceChanged(info.LogTime, info.EmployeeId, update.InventoryLocationId, parentLocationId, change))
                .ToList();
        }
    }
}
