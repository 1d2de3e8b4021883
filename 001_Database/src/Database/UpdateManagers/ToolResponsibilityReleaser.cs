/*
 * Releases responsibility for a set of tools to an admin location. ManageUpdate first reassigns
 * the issued-tool employee of each tool to the transferring employee through a ToolChangeUpdater
 * and keeps that updater's event logs. It then walks the parent–child table to collect every kit
 * descendant and updates responsibility on the descendants and then on the requested tools,
 * queueing device updates for each one. mKitChildren and mToolIssueEventLogs are filled only in
 * ManageUpdate, and LogChanges reads mKitChildren.AdminLocationId, so LogChanges must run after
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    public class ToolResponsibilityReleaser : AbstractToolResponsibilityUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.Tdts |
                                                                       ConditionLocations.Supercrib_1 |
                                                                       ConditionLocations.Supercrib_2 |
                                                                       ConditionLocations.Dts;

        /// <summary>
        /// Built by ManageUpdate from the collected descendants; GetAffectedChildToolIds returns
        /// null until then.
        /// </summary>
        private WcfToolResponsibilityUpdate mKitChildren;
        private readonly List<WcfEventLog> mToolIssueEventLogs = new List<WcfEventLog>();

        public ToolResponsibilityReleaser(WcfToolResponsibilityUpdate update, int targetDeviceLocationId,
                                          IUserDefinedFieldCacheProvider udfCache, bool canValidateOnLocalDb) 
            : base(update, targetDeviceLocationId, udfCache, canValidateOnLocalDb)
        { }

        public override List<int> GetAffectedChildToolIds()
        {
            return mKitChildren?.ToolIds;
        }

        public override string GetUpdateType() => $"{nameof(ToolResponsibilityReleaser)}";

        public override  List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Log order is issue changes first, then the kit children, then the requested tools.
            // Both responsibility logs look up their before-images in the same mPreviousItems
            // list.
            return mToolIssueEventLogs.Concat(ToolResponsibilityChangeLogger.LogChanges(mKitChildren, mPreviousItems, mKitChildren.AdminLocationId, logInfo))
                                    .Concat(ToolResponsibilityChangeLogger.LogChanges(mUpdate, mPreviousItems, mUpdate.AdminLocationId, logInfo)).ToList();
        }

        public override void ManageUpdate(LogInfo logInfo)
        {

            var toolDb = new ToolsDb(logInfo.DbConnection, false);
            var toolGetter = new WcfToolGetter(logInfo.DbConnection);
            var issuedToolDb = new IssuedToolDb(logInfo.DbConnection);
            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);

            var issuedUpdates = new List<WcfToolChangeUpdate>();

            // update the related wep tool issuance
            foreach (var tId in mUpdate.ToolIds)
            {
                //get whether last receiver WEP was issued for this tool
                var oldIssue = issuedToolDb.GetById(tId);

                // The multiplier is 1 only when an issue record has to be created here, and 0 when
                // one already existed.
                var multiplier = 0;
                if (oldIssue == null)
                {
                    // A tool with no issued record gets a new one with quantity 1 and employee id
                    // -1.
                    oldIssue = new WcfIssuedTool()
                               {
                                       EmployeeId = -1,
                                       ToolId = tId,
                                       LoggingToolId = tId,
                                       IssuedTime = logInfo.LogTime,
                                       Quantity = 1
                               };
                    multiplier = 1;
                }

                // Change updates are queued only when the employee actually changes. For example,
                // an issue already held by employee 7, transferred by employee 7, produces no
                // update.
                if (oldIssue.EmployeeId != mUpdate.TransferringEmployeeId)
                {
                    oldIssue.EmployeeId = mUpdate.TransferringEmployeeId;
                    issuedUpdates.Add(new WcfToolChangeUpdate(tId, null,
                                                              new WcfIssuedToolUpdate(oldIssue, logInfo.EmployeeId,
                                                                                      multiplier, 0, false)));
                }
            }

            var toolIssueUpdater = new ToolChangeUpdater(issuedUpdates,
                                                         new EventLogInfo
                                                         { CurrentEmployeeId = logInfo.EmployeeId, DeviceLocationId = mTargetDeviceLocationId }, mUdfCache);

            toolIssueUpdater.ManageUpdate(logInfo);

            // Logs are taken right after the issue updates are applied, and kept for LogChanges.
            mToolIssueEventLogs.AddRange(toolIssueUpdater.LogChanges(logInfo));

            var toolParentChildDb = new ToolsParentChildDb(logInfo.DbConnection);
            var childToolIds = new List<int>();

            // Depth-first search: a child's descendants are added before the child itself. For
            // example, if A contains B and B contains C, starting at A yields [C, B].
            void FindChildToolIds(int toolId)
            {
                toolParentChildDb.GetChildIdListForParentId(toolId).ForEach(cId =>
                {
                    FindChildToolIds(cId);
                    childToolIds.Add(cId);
                });
            }

            mUpdate.ToolIds.ForEach(tId => FindChildToolIds(tId));
            mKitChildren = new WcfToolResponsibilityUpdate(childToolIds, mUpdate.AdminLocationId, mUpdate.TransferringEmployeeId, true, false);
            // Kit children are handled before the requested tools. Each tool's row is read into
            // mPreviousItems before its responsibility is changed.
            mKitChildren.ToolIds.Concat(mUpdate.ToolIds).ToList().ForEach(toolId =>
            {
                mPreviousItems.Add(toolGetter.GetByPrimaryKey(toolId));
                toolDb.UpdateToolResponsibility(toolId, mUpdate.AdminLocationId);
                pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate { ToolId = toolId, TimeUpdated = DateTime.UtcNow, LocationId = mTargetDeviceLocationId, UpdateType = PendingUpdateTypes.Tools });
                // One pending update carries both responsibility flags combined.
                pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate { ToolId = toolId, TimeUpdated = DateTime.UtcNow, LocationId = mTargetDeviceLocationId, UpdateType = PendingUpdateTypes.ToolResponsibility | PendingUpdateTypes.LocationManagerResponsibility });
            });
        }
    }
}
