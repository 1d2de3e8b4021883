/*
 * Turns location, favorite and tool-quantity-monitor changes into WcfEventLog records, with one
 * static factory per action. Each public method picks a LogActions value and forwards its
 * arguments to a private Create in the same class. That Create calls DbChangeLog.Create with the
 * class's data type and then fills the extra id fields that type needs on the returned record.
 * Nothing is shared between calls: every call returns a new record, and the caller supplies the
 * time and the acting employee.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// Every record from this class has data type Locations, unless a device method overrides it.
    /// LocationSourceID is always set to the location id that was passed in.
    /// </summary>
    public static class LocationLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int locationId, int parentLocationId)
        {
            return Create(time, employeeId, LogActions.LocationAdded, locationId, parentLocationId);
        }

        public static WcfEventLog Deactivated(DateTime time, int employeeId, int locationId, int parentLocationId)
        {
            return Create(time, employeeId, LogActions.LocationDeactivated, locationId, parentLocationId);
        }

        public static WcfEventLog Reactivated(DateTime time, int employeeId, int locationId, int parentLocationId)
        {
            return Create(time, employeeId, LogActions.LocationReactivated, locationId, parentLocationId);
        }

        public static WcfEventLog Changed(DateTime time, int employeeId, int locationId, int parentLocationId, string change)
        {
            return Create(time, employeeId, LogActions.LocationChanged, locationId, parentLocationId, change);
        }

        public static WcfEventLog ParentAdded(DateTime time, int employeeId, int locationId, int parentLocationId)
        {
            return Create(time, employeeId, LogActions.LocationParentAdded, locationId, parentLocationId);
        }

        public static WcfEventLog ParentRemoved(DateTime time, int employeeId, int locationId, int parentLocationId)
        {
            return Create(time, employeeId, LogActions.LocationParentRemoved, locationId, parentLocationId);
        }

        public static WcfEventLog ConfigChanged(DateTime time, int employeeId, int locationId, int parentLocationId, string change)
        {
            return Create(time, employeeId, LogActions.ConfigChanged, locationId, parentLocationId, change);
        }

        public static WcfEventLog ConfigDeleted(DateTime time, int employeeId, int locationId, int parentLocationId)
        {
            return Create(time, employeeId, LogActions.ConfigDeleted, locationId, parentLocationId);
        }

        /// <summary>
        /// A device event starts as a location record, with the device's location id as the item id
        /// and the serial number as data. It then switches DataType to Device and copies the same
        /// id into DeviceID, so LocationSourceID and DeviceID end up equal.
        /// </summary>
        public static WcfEventLog DeviceAdded(DateTime time, int employeeId, int deviceLocationId, int parentLocationId, string serialNumber)
        {
            var log = Create(time, employeeId, LogActions.DeviceAdded, deviceLocationId, parentLocationId, serialNumber);
            log.DataType = EventLogDataTypes.Device;
            log.DeviceID = deviceLocationId;
            return log;
        }

        /// <summary>
        /// Shaped the same way as DeviceAdded, but the data is the change text instead of a serial
        /// number.
        /// </summary>
        public static WcfEventLog DeviceChanged(DateTime time, int employeeId, int deviceLocationId, int parentLocationId, string change)
        {
            var log = Create(time, employeeId, LogActions.DeviceChanged, deviceLocationId, parentLocationId, change);
            log.DataType = EventLogDataTypes.Device;
            log.DeviceID = deviceLocationId;
            return log;
        }

        /// <summary>
        /// data defaults to null, so actions that carry no text, such as added, deactivated or
        /// parent added, call this with five arguments.
        /// </summary>
        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, int locationId, int parentLocationId, string data = null)
        {
            var log = DbChangeLog.Create(time, employeeId, action, EventLogDataTypes.Locations, locationId, parentLocationId, data);
            log.LocationSourceID = locationId;
            return log;
        }
    }

    /// <summary>
    /// Favorites are logged under the Locations data type, but the item id passed is the favorite's
    /// id, not the owning location's id.
    /// </summary>
    public static class LocationsFavoritesLogBuilder
    {
        public static WcfEventLog Added(int employeeId, int locationId, int parentLocationId, int favoriteLocationId, DateTime time)
        {
            return Create(employeeId, LogActions.LocationFavoriteAdded, locationId, parentLocationId, favoriteLocationId, time);
        }

        public static WcfEventLog Deleted(int employeeId, int locationId, int parentLocationId, int favoriteLocationId, DateTime time)
        {
            return Create(employeeId, LogActions.LocationFavoriteDeleted, locationId, parentLocationId, favoriteLocationId, time);
        }

        private static WcfEventLog Create(int employeeId, LogActions action, int locationId, int parentLocationId, int favoriteLocationId, DateTime time)
        {
            // For locationId 5 with favorite 9, the item id is 9, LocationSourceID is 5 and
            // LocationDestID is 9. No data text is passed.
            var log = DbChangeLog.Create(time, employeeId, action, EventLogDataTypes.Locations, favoriteLocationId, parentLocationId);
            log.LocationSourceID = locationId;
            log.LocationDestID = favoriteLocationId;
            return log;
        }
    }

    /// <summary>
    /// Quantity monitors are logged under the MasterTools data type, with the master tool id as the
    /// item id. The monitored location is stored only in LocationSourceID.
    /// </summary>
    public static class ToolQuantityMonitorLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int locationId, int parentLocationId, int masterToolId, string data)
        {
            return Create(time, employeeId, LogActions.ToolQuantityMonitorAdded, locationId, parentLocationId, masterToolId, data);
        }

        public static WcfEventLog Changed(DateTime time, int employeeId, int locationId, int parentLocationId, int masterToolId, string data)
        {
            return Create(time, employeeId, LogActions.ToolQuantityMonitorChanged, locationId, parentLocationId, masterToolId, data);
        }

        public static WcfEventLog Deleted(DateTime time, int employeeId, int locationId, int parentLocationId, int masterToolId, string data)
        {
            return Create(time, employeeId, LogActions.ToolQuantityMonitorDeleted, locationId, parentLocationId, masterToolId, data);
        }

        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, int locationId, int parentLocationId, int masterToolId, string data)
        {
            var log = DbChangeLog.Create(time, employeeId, action, EventLogDataTypes.MasterTools, masterToolId, parentLocationId, data);
            log.LocationSourceID = locationId;
            return log;
        }
    }
}
