/*
 * Base for the update managers that move responsibility for tools between a device and an admin
 * location. It holds the update request, the target device location, the user-defined field cache
 * and whether checks may run on the local database. Subclasses supply the condition location, the
 * affected child tools, the update type, and the ManageUpdate and LogChanges steps; this class
 * gives the shared log text and a default Validate that checks the tools and the destination
 * location.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    /// <summary>
    /// Moves the responsibility of tools between a device and an admin location (released or requested)
    /// </summary>
    public abstract class AbstractToolResponsibilityUpdater : IDbUpdateManager
    {
        protected readonly WcfToolResponsibilityUpdate mUpdate;
        protected readonly int mTargetDeviceLocationId;
        protected readonly IUserDefinedFieldCacheProvider mUdfCache;
        protected readonly bool mCanValidateOnLocalDb;
        /// <summary>
        /// Starts empty; whatever is put here is what GetPreviousInfo reports.
        /// </summary>
        protected readonly List<WcfTool> mPreviousItems = new List<WcfTool>();

        protected AbstractToolResponsibilityUpdater(WcfToolResponsibilityUpdate update, int targetDeviceLocationId, IUserDefinedFieldCacheProvider udfCache, bool canValidateOnLocalDb)
        {
            mUpdate = update;
            mTargetDeviceLocationId = targetDeviceLocationId;
            mUdfCache = udfCache;
            mCanValidateOnLocalDb = canValidateOnLocalDb;
        }

        public abstract ConditionLocations ConditionLocation { get; }

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public abstract List<int> GetAffectedChildToolIds();

        public abstract string GetUpdateType();

        public string GetUpdateInfo()
        {
            // A null update is logged as (Empty) rather than failing.
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            // One line per earlier tool; (Empty) when the list has no items.
            return mPreviousItems.Count == 0 ? "(Empty)" : string.Join("\n", mPreviousItems.Select(t => t?.LogInfo()));
        }

        /// <summary>
        /// On a database that holds them, the tools must be active and the location they go to must exist
        /// </summary>
        public virtual List<ValidationError> Validate(LogInfo logInfo)
        {
            var errors = new List<ValidationError>();
            // Without local validation no checks run and the list comes back empty.
            if (!mCanValidateOnLocalDb)
            {
                return errors;
            }
            var toolGetter = new WcfToolGetter(logInfo.DbConnection);
            foreach (var toolId in mUpdate.ToolIds)
            {
                var tool = toolGetter.GetByPrimaryKey(toolId);
                // A missing tool and a deactivated one give the same error, one per tool id.
                if (tool == null || tool.Deactivated)
                {
                    errors.Add(new ValidationError(toolId, ValidationErrorTypes.ExpectedRecordNotFound, FieldTypes.ToolId, toolId.ToString()));
                }
            }
            // Releasing moves the tools to the admin location; otherwise they go to the home
            // location, so that is the one that must exist.
            var locationId = mUpdate.IsReleasing ? mUpdate.AdminLocationId : mUpdate.HomeLocationId;
            if (new WcfLocationGetter(logInfo.DbConnection).GetByPrimaryKey(locationId) == null)
            {
                errors.Add(new ValidationError(locationId, ValidationErrorTypes.ExpectedRecordNotFound, FieldTypes.LocationId, locationId.ToString()));
            }
            return errors;
        }

        public abstract void ManageUpdate(LogInfo logInfo);

        public abstract List<WcfEventLog> LogChanges(LogInfo logInfo);
    }
}
