/*
 * Records a responsibility request for a set of tools without changing the tool rows. ManageUpdate
 * reads the current row of each tool into mPreviousItems and queues a ToolsAndResponsibilities
 * pending update at the update's home location, with UpdateId set to the acting employee's id. The
 * instance LogChanges throws, so change logging goes through the static overload, which takes the
 * old tools from the caller.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;

namespace ToolControl.Database.UpdateManagers
{
    public class ToolResponsibilityRequester : AbstractToolResponsibilityUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.Service_1 |
                                                                       ConditionLocations.Service_2 |
                                                                       ConditionLocations.Dts;

        public ToolResponsibilityRequester(WcfToolResponsibilityUpdate update, int targetDeviceLocationId, IUserDefinedFieldCacheProvider udfCache, bool canValidateOnLocalDb) 
            : base(update, targetDeviceLocationId, udfCache, canValidateOnLocalDb)
        { }

        public override List<int> GetAffectedChildToolIds()
        {
            // A request does not affect kit children, so the list is always empty.
            return new List<int>();
        }

        public override string GetUpdateType() => $"{nameof(ToolResponsibilityRequester)}";

        public override List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Any call through the instance method fails; callers use the static LogChanges
            // instead.
            throw new NotSupportedException();
        }

        public static List<WcfEventLog> LogChanges(LogInfo logInfo, List<WcfTool> oldTools,
                                                   WcfToolResponsibilityUpdate update)
        {
            // Logs against the home location, where the release logger uses the admin location.
            return ToolResponsibilityChangeLogger.LogChanges(update, oldTools, update.HomeLocationId, logInfo);
        }



        public override void ManageUpdate(LogInfo logInfo)
        {
            var toolGetter = new WcfToolGetter(logInfo.DbConnection);
            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);

            foreach (var tId in mUpdate.ToolIds)
            {
                // The before-image is taken for each tool here, although this method itself does
                // not change the tool rows.
                mPreviousItems.Add(toolGetter.GetByPrimaryKey(tId));
                pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate
                {
                    UpdateId = logInfo.EmployeeId,
                    ToolId = tId,
                    TimeUpdated = DateTime.UtcNow,
                    LocationId = mUpdate.HomeLocationId,
                    UpdateType = PendingUpdateTypes.ToolsAndResponsibilities
                });
            }
        }
                
    }
}
