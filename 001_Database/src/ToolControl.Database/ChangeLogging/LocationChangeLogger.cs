/*
 * Builds event log entries for a location, its configuration, its favorites and its tool quantity
 * monitors. All events are filed under the location and the parent location id that the caller
 * supplies, with time and employee taken from LogInfo. Simple data member changes come from
 * PropertyChanges.Between. They are filtered by their "Name:" prefix where a property is logged
 * another way or not at all.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.ChangeLogging
{
    public static class LocationChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfLocation update, WcfLocation previous, int parentLocationId, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (previous == null)
            {
                logs.Add(LocationLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, parentLocationId));
                return logs;
            }
            // When a location's Deactivated flag flips, its other changed properties are still
            // logged after the Deactivated or Reactivated event.
            if (update.Deactivated != previous.Deactivated)
            {
                logs.Add(update.Deactivated
                    ? LocationLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id, parentLocationId)
                    : LocationLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.Id, parentLocationId));
            }
            logs.AddRange(PropertyChanges.Between(previous, update).Where(change => !change.StartsWith(nameof(WcfLocation.Deactivated) + ":"))
                .Select(change => LocationLogBuilder.Changed(info.LogTime, info.EmployeeId, update.Id, parentLocationId, change)));
            return logs;
        }
    }

    public static class ConfigChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfConfig update, WcfConfig previous, LogInfo info, int locationId, int parentLocationId)
        {
            // Deleting a config that was never stored yields no event.
            if (update.Delete)
            {
                return previous == null
                    ? new List<WcfEventLog>()
                    : new List<WcfEventLog> { LocationLogBuilder.ConfigDeleted(info.LogTime, info.EmployeeId, locationId, parentLocationId) };
            }
            if (previous == null)
            {
                // A newly stored config is logged as a single ConfigChanged event with no change
                // description.
                return new List<WcfEventLog> { LocationLogBuilder.ConfigChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, null) };
            }
            return PropertyChanges.Between(previous, update)
                .Select(change => LocationLogBuilder.ConfigChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, change))
                .ToList();
        }
    }

    public static class LocationsFavoritesChangeLogger
    {
        public static List<WcfEventLog> LogChanges(List<int> favoriteIds, int locationId, int parentLocationId, List<int> previousFavoriteIds, LogInfo info)
        {
            // Except works as a set difference, so a duplicate id counts once. For example,
            // favorites [1, 2, 3] against previous [2, 4] give Added events for 1 and 3, then a
            // Deleted event for 4. Both lists must be non-null.
            return favoriteIds.Except(previousFavoriteIds).Select(id => LocationsFavoritesLogBuilder.Added(info.EmployeeId, locationId, parentLocationId, id, info.LogTime))
                .Concat(previousFavoriteIds.Except(favoriteIds).Select(id => LocationsFavoritesLogBuilder.Deleted(info.EmployeeId, locationId, parentLocationId, id, info.LogTime)))
                .ToList();
        }
    }

    public static class ToolQuantityMonitorLogger
    {
        public static List<WcfEventLog> LogChanges(WcfToolQuantityMonitor update, WcfToolQuantityMonitor previous, int parentLocationId, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (update.IsDeleted)
            {
                if (previous != null)
                {
                    // The deleted event takes its location and master tool from the update, but
                    // its details come from the stored monitor's LogInfo().
                    logs.Add(ToolQuantityMonitorLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.LocationID, parentLocationId, update.MasterToolID, previous.LogInfo()));
                }
            }
            else if (previous == null)
            {
                logs.Add(ToolQuantityMonitorLogBuilder.Added(info.LogTime, info.EmployeeId, update.LocationID, parentLocationId, update.MasterToolID, update.LogInfo()));
            }
            else
            {
                // LocationPath differences are left out of the changed events.
                logs.AddRange(PropertyChanges.Between(previous, update).Where(change => !change.StartsWith(nameof(WcfToolQuantityMonitor.LocationPath) + ":"))
                    .Select(change => ToolQuantityMonitorLogBuilder.Changed(info.LogTime, info.EmployeeId, update.LocationID, parentLocationId, update.MasterToolID, change)));
            }
            return logs;
        }
    }
}
