using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
  /// <summary>
  /// This class is responsible for getting sub locations of a device with ids adjusted so that
  /// they don't conflict with ids used by the service.  Those should get fixed up when this returned
  /// object is passed to the service.  RemapSubLocations()
  /// </summary>
  public class DeviceSubLocationSyncer
  {
    /// <summary>
    /// Will get a WcfDeviceSubLocationSyncInfo for passing to service during joining to sync
    /// sub locations from device to service (and from that the locations that are missing on the
    /// service side will get automatically added).  Returns null if there are no sub-locations to send.
    /// The WcfDeviceSubLocationSyncInfo is only for one level of new locations - those immediately
    /// under the device location, because they will eventually cascade to taking all their
    /// children.
    /// </summary>
    /// <param name="locationId">Device location id for which to get sub-locations</param>
    public WcfDeviceSubLocationSyncInfo GetSubLocationSyncInfo(DbConnection dbConnection, int locationId)
    {
      var locationGetter = new WcfLocationGetter(dbConnection);
      var locationTreeDb = new LocationTreeDb(dbConnection);
      var childrenLocationIds = locationTreeDb.GetListOfChildrenIds(locationId);

      // With no children there is nothing to sync, and null is returned rather than an empty info.
      if (childrenLocationIds.Count == 0)
        return null;

      var syncInfo = new WcfDeviceSubLocationSyncInfo();
      var subLocations = new List<WcfDeviceLocationSyncInfo>();
      foreach (var childLocationId in childrenLocationIds)
      {
        // Deactivated sub-locations are never sent to the service.
        if (locationGetter.GetByPrimaryKey(childLocationId).Deactivated)
          continue;

        var parentLocationId = locationGetter.GetByChildLocationId(childLocationId).Id;
        var locationUpdate = new WcfDeviceLocationSyncInfo
        {
          LocalLocationId = childLocationId,
          LocalParentId = parentLocationId,
          LocationUpdate = new WcfLocationUpdate
          {
            Location = locationGetter.GetByPrimaryKey(childLocationId),
            ParentId = parentLocationId
          }
        };
        subLocations.Add(locationUpdate);
      }

      syncInfo.LocationId = locationId;
      syncInfo.SubLocations = subLocations;
      // Every child may have been skipped as deactivated, which leaves nothing to send, so null is
      // returned here too.
      if (syncInfo.SubLocations.Count == 0)
        return null;

      return syncInfo;
    }

    /// <summary>
    /// If the service operation resulted in any locations being remapped (mapping form device ids to
    /// service ids) then those remaps have to be applied to the location db.  This is the method
    /// that applies those remaps.
    /// </summary>
    public void RemapSubLocations(DbConnection dbConnection, List<WcfDeviceLocationSyncInfo> remaps)
    {
      var locationDb = new LocationDb(dbConnection);
      var locationGetter = new WcfLocationGetter(dbConnection);
      var preServiceJoinPrepper = new DevicePreServiceJoinPrepper();

      //remap the assigned sub locations and their parent ids
      foreach (var remap in remaps)
      {
        var origLocationId = remap.LocalLocationId;
        var newLocationId = remap.LocationUpdate.Location.Id;
        // Ids the service kept unchanged need no remap.
        if (origLocationId == newLocationId)
          continue;

        var remappedLocation = locationGetter.GetByPrimaryKey(newLocationId);
        // If the target id already holds a location, that location is moved to a free id first.
        // Remapping origLocationId straight onto it would collide.
        if (remappedLocation != null)
        {
          //The newLocationId is already taken so before remapping origLocationId we need
          //to remap newLocationId to a new not taken id
          var unusedNewId = locationDb.GetNextAvailableId();
          preServiceJoinPrepper.LocationRemap(dbConnection, newLocationId, unusedNewId);
          // If the displaced location is itself a later entry in remaps, its LocalLocationId is
          // moved along with it. For example, with remaps 5→7 and 7→9, handling 5→7 moves 7 to a
          // free id such as 12, and the second entry becomes 12→9.
          var alreadyRemappedLocations = remaps.FirstOrDefault(r => r.LocalLocationId == newLocationId);
          if (alreadyRemappedLocations != null)
            alreadyRemappedLocations.LocalLocationId = unusedNewId;
        }

        preServiceJoinPrepper.LocationRemap(dbConnection, origLocationId, newLocationId);
      }
    }
  }
}
