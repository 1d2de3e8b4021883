/*
 * Adds, changes or deletes one customization, then maintains its ties to employees and locations.
 * ManageUpdate loads the stored copy by ID first, and LogChanges and GetPreviousInfo use it, so
 * ManageUpdate must run before them. With database identity, the update sets or clears a single
 * employee or location default and flags active devices when a different default was in place.
 * Without it, the full employee and location id lists are written as relationships.
 */
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    public class CustomizationUpdater : IDbUpdateManager
    {
        private readonly WcfCustomizationUpdate mUpdate;

        private WcfCustomization mPreviousItem;

        /// <summary>
        /// Chooses between the default-setting path and the relationship-list path after the row is
        /// written; it is also passed to the database class and the validator.
        /// </summary>
        private readonly bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocalOnly | ConditionLocations.Custom |
                                                               ConditionLocations.Employee |
                                                               ConditionLocations.LocationTree;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public CustomizationUpdater(WcfCustomizationUpdate update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(CustomizationUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return CustomizationChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfCustomizationUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var custDb = new CustomizationDb(logInfo.DbConnection, mUseDbIdentity);

            var getter = new WcfCustomizationGetter(logInfo.DbConnection, null, null);
            mPreviousItem = getter.GetByPrimaryKey(mUpdate.Customization.ID);
            // A delete for a customization that is not stored does nothing here, and the method
            // then returns at the Delete check below.
            if (mPreviousItem == null)
            {
                if (!mUpdate.Delete)
                    custDb.Add(mUpdate.Customization);
            }
            else if (mUpdate.Delete)
            {
                // To remove relationships in relationship tables
                custDb.UpdateEmployeeRelationships(mUpdate.Customization, null);
                custDb.UpdateLocationRelationships(mUpdate.Customization, null);
                // Relationship rows are cleared, by passing null lists, before the customization
                // row itself is removed.
                custDb.Delete(mUpdate.Customization.ID);
            }
            else
            {
                // Changed
                custDb.Update(mUpdate.Customization);
            }

            // Deletes stop here, so no default or relationship is written for a removed
            // customization.
            if (mUpdate.Delete) return;

            if (mUseDbIdentity)
            {
                // EmployeeId is checked first, so an update carrying both ids changes only the
                // employee default; with neither id, nothing further happens.
                if (mUpdate.EmployeeId.HasValue)
                {
                    // If old default exists & is changing, need to update status of old device customization
                    var oldDefaultCustomizationId = custDb.GetEmployeeDefaultIdForType(mUpdate.EmployeeId.Value, mUpdate.Customization.CustomizationType);
                    // Devices are flagged only when a different customization was the default. For
                    // example, replacing old default 4 with 9 queues a master-change pending
                    // update for id 4 on every active device, while saving 9 again queues nothing.
                    if (oldDefaultCustomizationId.HasValue && oldDefaultCustomizationId.Value != mUpdate.Customization.ID)
                    {
                        var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
                        // NOTE - We don't have location info so better to update all to be safe
                        pendingUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.CustomizationMasterChange,
                            oldDefaultCustomizationId.Value, logInfo.LogTime));
                    }

                    // Now update the new default
                    if (mUpdate.IsSetDefault)
                        custDb.SetEmployeeDefault(mUpdate.Customization, mUpdate.EmployeeId.Value);
                    else
                        custDb.ClearEmployeeDefault(mUpdate.Customization, mUpdate.EmployeeId.Value);
                }
                else if (mUpdate.LocationId.HasValue)
                {
                    // If old default exists, need to update status of old device customization
                    var oldDefaultCustomizationId = custDb.GetLocationDefaultIdForType(mUpdate.LocationId.Value, mUpdate.Customization.CustomizationType);
                    // Applies the same rule as the employee branch, but to the location's default
                    // for this customization type.
                    if (oldDefaultCustomizationId.HasValue && oldDefaultCustomizationId.Value != mUpdate.Customization.ID)
                    {
                        var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
                        // NOTE - We don't have location info so better to update all to be safe
                        pendingUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.CustomizationMasterChange,
                            oldDefaultCustomizationId.Value, logInfo.LogTime));
                    }

                    // Now update the new default
                    if (mUpdate.IsSetDefault)
                        custDb.SetLocationDefault(mUpdate.Customization, mUpdate.LocationId.Value);
                    else
                        custDb.ClearLocationDefault(mUpdate.Customization, mUpdate.LocationId.Value);
                }
            }
            else
            {
                // Writes the update's employee and location id lists as the customization's
                // relationships.
                custDb.UpdateEmployeeRelationships(mUpdate.Customization, mUpdate.EmployeeIds);
                custDb.UpdateLocationRelationships(mUpdate.Customization, mUpdate.LocationIds);
            }
        }
    }
}
