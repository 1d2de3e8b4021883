/*
 * Adds, reactivates or updates a device record, and creates the location, the location-tree link
 * and the tool records that a new device needs. On a regular client, ManageUpdate first adjusts
 * the incoming device depending on whether it is the local device or one being paired. It then
 * loads the stored device by serial number and takes one of three branches: add a new device under
 * ParentLocationId, reactivate a device whose location was deactivated, or update the device while
 * keeping its stored location and tool. mPreviousItem is set only inside ManageUpdate, so
 * GetPreviousInfo and LogChanges see the earlier state only after ManageUpdate has run.
 * AddToolEntryForDeviceUpdate creates the default, master and tool records for a new device and
 * fills those fields of mUpdate.
 */
using System;
using System.Collections.Generic;
using Common;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    public class DeviceUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DeviceDbUpdater;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        private readonly WcfDeviceUpdate mUpdate;

        /// <summary>
        /// Device stored under the update's serial number before ManageUpdate writes anything; it
        /// is null until ManageUpdate runs and stays null for a new device.
        /// </summary>
        private WcfDevice mPreviousItem;
        /// <summary>
        /// When true, new records get the id -1 instead of the next local id, a new location is
        /// validated first, and master tool changes are added to RecordedEvents.
        /// </summary>
        private readonly bool mIsService;
        private readonly bool mIsAdminClient;
        /// <summary>
        /// Serial number of the device running this code, compared case-insensitively with the
        /// update's serial number to tell a self-update from pairing.
        /// </summary>
        private readonly string mCurrentDeviceSerialNumber;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        public DeviceUpdater(WcfDeviceUpdate update, string mySerialNumber, IUserDefinedFieldCacheProvider udfCache,
            bool isService = false, bool isAdmin = false)
        {
            mUpdate = update;
            mIsService = isService;
            mIsAdminClient = isAdmin;
            mCurrentDeviceSerialNumber = mySerialNumber;
            mUdfCache = udfCache;
        }

        /// <summary>
        /// Get the type of this update, useful for logging
        /// </summary>
        public string GetUpdateType()
        {
            return "DeviceUpdater";
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<ValidationError> Validate(ToolControl.Database.ChangeLogging.LogInfo logInfo)
        {
            return WcfDeviceUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mIsService);
        }

        public List<WcfEventLog> LogChanges(ToolControl.Database.ChangeLogging.LogInfo logInfo)
        {
            // Reads InventoryLocationId, which ManageUpdate overwrites with the location it
            // actually used, so the parent logging id depends on ManageUpdate having run.
            int parentLoggingId = new LocationTreeDb(logInfo.DbConnection).GetParentLocationLoggingForLocationId(mUpdate.Device.InventoryLocationId);
            return DeviceChangeLogger.LogChanges(mUpdate.Device, mPreviousItem, logInfo, parentLoggingId);
        }

        public void ManageUpdate(ToolControl.Database.ChangeLogging.LogInfo logInfo)
        {
            bool isDevicePairing = false;
            // Service and admin clients skip these adjustments and store the device as sent.
            if ((!mIsService) && (!mIsAdminClient))
            {
                // For example, if the local serial number is "ABC", an update for "abc" counts as
                // this device, while an update for "XYZ" is treated as pairing and its tool id and
                // runtime details are cleared.
                if (!mUpdate.Device.SerialNumber.Equals(mCurrentDeviceSerialNumber, StringComparison.OrdinalIgnoreCase))
                {
                    mUpdate.Device.ToolId = null; // This tool id does not apply to us when we are pairing
                    mUpdate.Device.SoftwareVersion = "";
                    mUpdate.Device.OsVersion = null;
                    mUpdate.Device.HwInfo = null;
                    mUpdate.Device.LastConnect = null;
                    isDevicePairing = true;
                }
                else
                {
                    // Forcing the software version on the device record to update because of the application
                    // restarting after an update.  The db must change on pair, so send an incorrect version to force this
                    // for the version number, which will only be changed after another update.
                    mUpdate.Device.SoftwareVersion = "9.15.2.0729";
                }
            }
            DeviceDb deviceDb = new DeviceDb(logInfo.DbConnection);
            LocationDb locationDb = new LocationDb(logInfo.DbConnection, mIsService);
            WcfLocationGetter locationGetter = new WcfLocationGetter(logInfo.DbConnection);

            // The stored device is read after the adjustments above but before any write, so it
            // reflects the state prior to this update.
            mPreviousItem = new WcfDeviceGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Device.SerialNumber);

            // Loaded only for an existing device; the reactivation check uses its Deactivated
            // flag.
            WcfLocation previousLocation = mPreviousItem == null ? null : locationGetter.GetByPrimaryKey(mPreviousItem.InventoryLocationId);

            // The serial number alone supplies the location type and the default part number and
            // description used below.
            var deviceInfo = SerialNumberValidator.GetDeviceInfoFromSerialNumber(mUpdate.Device.SerialNumber);

            if (mPreviousItem == null) // Adding a device
            {
                // The service uses -1 as the id, while a client reuses the device's
                // InventoryLocationId. Both the name and the customer id are set to the serial
                // number.
                var location = new WcfLocation(deviceInfo.Type)
                {
                    Id = mIsService ? -1 : mUpdate.Device.InventoryLocationId,
                    Name = mUpdate.Device.SerialNumber,
                    CustomerId = mUpdate.Device.SerialNumber
                };

                bool wasLocationAlreadyAdded;
                WcfLocation existingLocation = locationGetter.GetByPrimaryKey(location.Id);
                if (mIsService)
                {
                    // Any validation error aborts the update before the location or device is
                    // written.
                    List<ValidationError> errors = WcfLocationValidator.Validate(location, existingLocation, logInfo.DbConnection, true);
                    if (errors.Count > 0)
                    {
                        throw new ToolControlValidationException(ConditionLocation, errors);
                    }
                }
                if (existingLocation == null) // There is not a previous location by this name
                {
                    wasLocationAlreadyAdded = false;
                    locationDb.Add(location);
                }
                else // There was a previously created temp location with this name, this will be an update
                {
                    wasLocationAlreadyAdded = true;
                    // An existing location is overwritten only when it still carries the temp name
                    // for this id; otherwise it is left unchanged but still counts as already
                    // added.
                    if (existingLocation.Name == LocationUpdater.GetTempLocationName(location.Id)) // Only update the location is it's a temp location
                    {
                        locationDb.Update(location);
                    }
                }

                if (mUpdate.ParentLocationId != null)
                {
                    LocationTreeDb locationTreeDb = new LocationTreeDb(logInfo.DbConnection);
                    var parentLocationIdRelation = new WcfIdRelation {Id1 = mUpdate.ParentLocationId.Value, Id2 = location.Id};

                    // If the relation already exists, nothing changes. A location that already
                    // existed is moved under the parent with MoveSubTree, and a location added
                    // above gets a new relation.
                    if (!locationTreeDb.DoesRelationExist(parentLocationIdRelation)) // There is not a previous parent id relation, this will be an update
                    {
                        if (wasLocationAlreadyAdded)
                        {
                            locationTreeDb.MoveSubTree(location.Id, mUpdate.ParentLocationId.Value);
                        }
                        else
                        {
                            locationTreeDb.Add(parentLocationIdRelation);
                        }
                    }
                }
                else
                {
                    // A new device must have a parent location; this is thrown after the location
                    // row may already have been added or updated.
                    throw new ArgumentException("ParentLocationId does not have value for new device");
                }

                // The device is pointed at the location handled above, whichever id it holds now.
                mUpdate.Device.InventoryLocationId = location.Id;

                if (!isDevicePairing) // Only create a new tool id if we are adding the device NEW, this is not an else statement because we want the ToolId to be null for inserts
                {
                    AddToolEntryForDeviceUpdate(logInfo.DbConnection, logInfo, location.Id, deviceInfo);
                }
                deviceDb.Add(mUpdate.Device);
            }
            else
            {
                // The device is reactivated by clearing the Deactivated flag on its stored
                // location.
                if (previousLocation.Deactivated) // Reactivating a device
                {
                    previousLocation.Deactivated = false;
                    locationDb.Update(previousLocation);

                    // The tool is reactivated only when the incoming device carries a tool id. The
                    // stored tool is reactivated and its id replaces the incoming one; if no tool
                    // is stored, a new one is created at the previous location, which also sets
                    // ToolId.
                    if (mUpdate.Device.ToolId != null)
                    {
                        if (mPreviousItem.ToolId != null)
                        {
                            var previousTool = new WcfToolGetter(logInfo.DbConnection).GetByPrimaryKey(mPreviousItem.ToolId.Value);
                            previousTool.Deactivated = false;
                            new ToolsDb(logInfo.DbConnection, mIsService).Update(previousTool);
                            mUpdate.Device.ToolId = previousTool.ID;
                        }
                        else
                        {
                            Log.Write(Log.Type.Error, "Expected to have a previous tool id and did not, creating it");
                            AddToolEntryForDeviceUpdate(logInfo.DbConnection, logInfo, previousLocation.Id, deviceInfo);
                        }
                    }
                    deviceDb.Update(mUpdate.Device);
                }
                else // Updating a device, not reactivating it, do not change the tool id
                {
                    // A plain update keeps the stored location and tool, so incoming values for
                    // these two fields are ignored.
                    mUpdate.Device.InventoryLocationId = mPreviousItem.InventoryLocationId;
                    mUpdate.Device.ToolId = mPreviousItem.ToolId;
                    deviceDb.Update(mUpdate.Device);
                }
            }
        }

        /// <summary>
        /// If we are a regular client or the service client, then we want to update the default tool parts
        /// </summary>
        /// <param name="dbConnection">Database Connection</param>
        /// <param name="logInfo">Information about the update to be made</param>
        /// <param name="deviceLocationId">Location Id of the device</param>
        /// <param name="deviceInfo">Additional information about the device</param>
        private void AddToolEntryForDeviceUpdate(System.Data.Common.DbConnection dbConnection, LogInfo logInfo, 
            int deviceLocationId, DeviceInfo deviceInfo)
        {
            // Tool records are looked up by part number with IssueFromAnyLocation; the default and
            // master tools are created only when no such default tool exists.
            var defaultPartNumber = deviceInfo.DefaultPartNumber;
            DefaultToolDb defToolsDb = new DefaultToolDb(dbConnection, mIsService);
            WcfDefaultToolGetter defToolsGetter = new WcfDefaultToolGetter(logInfo.DbConnection);

            WcfDefaultTool existingDefaultTool = defToolsGetter.GetByPartNumberAndIssueBehavior(defaultPartNumber, IssueBehavior.IssueFromAnyLocation);
            if (existingDefaultTool == null)
            {
                if (mUpdate.DefaultTool == null)
                {
                    // Built only if the update did not already supply a default tool. The id is -1
                    // on the service and the next free local id elsewhere.
                    mUpdate.DefaultTool = new WcfDefaultTool(mIsService ? -1 : defToolsGetter.GetNextAvailableLocalId(),
                        defaultPartNumber, deviceInfo.DefaultDescription, -1, IssueBehavior.IssueFromAnyLocation);
                }
                MasterToolDb masteToolsDb = new MasterToolDb(dbConnection, mIsService, mUdfCache);
                if (mUpdate.MasterTool == null)
                {
                    mUpdate.MasterTool = new WcfMasterTool
                    {
                        Id = mIsService ? -1 : new Getters.WcfMasterToolGetter(dbConnection, mUdfCache).GetNextAvailableLocalId(),
                        Deactivated = false,
                        Description = mUpdate.DefaultTool.Description,
                        PartNumber = mUpdate.DefaultTool.PartNumber,
                        IssueBehavior = IssueBehavior.IssueFromAnyLocation,
                    };
                }

                // The master tool is added before the default tool, which then references it
                // through MasterIdDefault.
                masteToolsDb.Add(mUpdate.MasterTool);
                if (mIsService)
                {
                    // Only the service records the master tool as a new entry, passing null as its
                    // previous state.
                    RecordedEvents.AddRange(MasterToolChangeLogger.LogChanges(mUpdate.MasterTool, null, logInfo, null));
                }

                mUpdate.DefaultTool.MasterIdDefault = mUpdate.MasterTool.Id;
                defToolsDb.Add(mUpdate.DefaultTool);
                existingDefaultTool = mUpdate.DefaultTool;
            }

            ToolsDb toolsDb = new ToolsDb(dbConnection, mIsService);
            if (mUpdate.Tool == null)
            {
                // A new tool is built from the default tool's master id and id, placed at the
                // device location under the parent location. Its id is -1 on the service and the
                // next free local id on a client.
                mUpdate.Tool = new WcfTool(existingDefaultTool.MasterIdDefault,
                    existingDefaultTool.Id, deviceLocationId, mUpdate.ParentLocationId,
                    null, mIsService ? -1 : new WcfToolGetter(logInfo.DbConnection).GetNextAvailableLocalId());
            }
            toolsDb.Add(mUpdate.Tool);
            // The device is linked to the new tool so the following deviceDb.Add or Update stores
            // the link.
            mUpdate.Device.ToolId = mUpdate.Tool.ID;
        }
    }
}
