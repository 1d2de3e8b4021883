/*
 * Applies a group update and records its change entries. The group row is added or updated, and
 * then member and location-profile links are replaced when lists are supplied. ManageUpdate must
 * run before LogChanges, since it captures mPreviousItem. When an active group is deactivated, its
 * notifications and scheduled reports are removed and its link lists are emptied so every link is
 * removed. On the service database the deleted notification recipients are written straight to the
 * event log.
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
    public class GroupUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.GroupUpdater;

        private readonly WcfGroupUpdate mUpdate;
        /// <summary>
        /// Stored group as read inside ManageUpdate; null until then and for a new group.
        /// </summary>
        private WcfGroup mPreviousItem;
        private readonly bool mIsServiceDb;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public GroupUpdater(WcfGroupUpdate update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        public string GetUpdateType()
        {
            return nameof(GroupUpdater);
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
            return GroupChangeLogger.LogChanges(mUpdate.Group, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfGroupUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mIsServiceDb);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var groupDb = new GroupDb(logInfo.DbConnection, mIsServiceDb);
            // On the non-service database the group's name is cleared from other groups first,
            // before the previous row is read.
            if (!mIsServiceDb)
            {
                groupDb.ClearUniqueFieldsNotAssignedToGroup(mUpdate.Group.Id, mUpdate.Group.Name);
            }

            mPreviousItem = new WcfGroupGetter(logInfo.DbConnection, null).GetByPrimaryKey(mUpdate.Group.Id);

            if (mPreviousItem == null)
            {
                groupDb.Add(mUpdate.Group);
            }
            else if (!mPreviousItem.Deactivated && mUpdate.Group.Deactivated)
            {
                groupDb.Update(mUpdate.Group);
                // Empty lists make the link blocks below remove every member and profile link.
                mUpdate.Employees = new List<int>(0);
                mUpdate.LocationProfiles = new List<WcfProfileRelation>(0);
                var notificationsDb = new NotificationsDb(logInfo.DbConnection, mIsServiceDb);
                var recipients = notificationsDb.DeleteForGroup(mUpdate.Group.Id, mIsServiceDb);
                // Deleted notification recipients are logged only on the service database.
                if (recipients.Count > 0 && mIsServiceDb)
                {
                    var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                    foreach (var deletedRecipient in recipients)
                    {
                        var logs = NotificationChangeLogger.LogChanges(deletedRecipient, null, logInfo);
                        foreach (var log in logs)
                        {
                            eventLogDb.AddEventLog(log);
                        }
                        RecordedEvents.AddRange(logs);
                    }
                }
                var scheduledReportDb = new ScheduledReportDb(logInfo.DbConnection, mIsServiceDb);
                scheduledReportDb.DeleteForGroupId(mUpdate.Group.Id);
            }
            else
            {
                groupDb.Update(mUpdate.Group);
            }

            // A null list leaves links untouched; any list, even an empty one, replaces them and
            // the returned events are recorded.
            if (mUpdate.Employees != null)
            {
                var employeesDb = mIsServiceDb ? new EmployeesGroupsDb(logInfo) : new EmployeesGroupsDb(logInfo.DbConnection);
                RecordedEvents.AddRange(employeesDb.UpdateEmployeesForGroup(mUpdate.Group.Id, mUpdate.Employees));
            }

            if (mUpdate.LocationProfiles != null)
            {
                var profilesDb = mIsServiceDb ? new GroupsLocationsProfilesDb(logInfo) : new GroupsLocationsProfilesDb(logInfo.DbConnection);
                RecordedEvents.AddRange(profilesDb.UpdateLocationProfilesForGroup(mUpdate.Group.Id, mUpdate.LocationProfiles));
            }
        }
    }
}
