/*
 * Builds the event-log entries that describe how a master tool record changed, by comparing the
 * incoming record with the stored one field by field and adding one entry per difference found. A
 * null stored record is treated as a new tool: an Added entry and an issue-behavior entry are
 * written, then every later comparison runs against a blank record that carries only the Id. Unit
 * and verification references are resolved through getters opened on info.DbConnection, so the log
 * shows readable text rather than keys. User-defined field differences are handed to
 * UserDefinedFieldChangeLogger and appended after all master tool entries.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.LocalizedText;

namespace ToolControl.Database.ChangeLogging
{
    public static class MasterToolChangeLogger
    {
        /// <summary>
        /// Logs changes for MasterTool objects
        /// </summary>
        /// <param name="update">WcfMasterTool being updated</param>
        /// <param name="old">WcfMasterTool to update</param>
        /// <param name="info">LogInfo</param>
        /// <param name="userDefinedFieldInfo">Does not need to be logged, only to get the Ids' of locations, groups, departments</param>
        /// <returns>List<WcfEventLog></returns>
        public static List<WcfEventLog> LogChanges(this WcfMasterTool update, WcfMasterTool old, LogInfo info, List<WcfUserDefinedField> userDefinedFieldInfo)
        {
            var logs = new List<WcfEventLog>();

            // A missing old record means an insert; issue behavior is logged unconditionally here
            // because it is not part of the field comparisons below.
            if (old == null)
            {
                logs.Add(MasterToolLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id));

                // Replacing old with an Id-only record lets the comparisons below log every field
                // of the new tool that differs from a freshly constructed WcfMasterTool, so
                // inserts and updates share one path.
                old = new WcfMasterTool { Id = update.Id };

                logs.Add(MasterToolLogBuilder.IssueBehaviorSet(info.LogTime, info.EmployeeId, update.Id, update.IssueBehavior.ToString()));
            }

            // The two activation checks are mutually exclusive, so at most one of Deactivated or
            // Reactivated is logged per call.
            if (update.Deactivated && !old.Deactivated)
            {
                logs.Add(MasterToolLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id));
            }
            if (!update.Deactivated && old.Deactivated)
            {
                logs.Add(MasterToolLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.Id));
            }
            if (update.Description != old.Description)
            {
                logs.Add(MasterToolLogBuilder.DescriptionChanged(info.LogTime, info.EmployeeId, update.Id, old.Description, update.Description));
            }
            if (update.PartNumber != old.PartNumber)
            {
                logs.Add(MasterToolLogBuilder.PartNumberChanged(info.LogTime, info.EmployeeId, update.Id, old.PartNumber, update.PartNumber));
            }
            // Only the fact that ImageUpdated differs is logged; neither the old nor the new value
            // is passed to the builder.
            if (update.ImageUpdated != old.ImageUpdated)
            {
                logs.Add(MasterToolLogBuilder.ImageUpdatedChanged(info.LogTime, info.EmployeeId, update.Id));
            }
            // IssueUnit is a nullable key; each side is looked up on its own and its CustomText
            // logged, with EMPTY_SYMBOL used when the key is null or the lookup returns null. For
            // example, old null and new 5 logs EMPTY_SYMBOL changing to the custom text of unit 5.
            if (update.IssueUnit != old.IssueUnit)
            {
                var unitGet = new WcfUnitGetter(info.DbConnection);
                var oldIssueUnit = old.IssueUnit == null ? null : unitGet.GetByPrimaryKey(old.IssueUnit.Value);
                var newIssueUnit = update.IssueUnit == null ? null : unitGet.GetByPrimaryKey(update.IssueUnit.Value);
                logs.Add(MasterToolLogBuilder.IssueUnitChanged(
                    info.LogTime, info.EmployeeId, update.Id,
                    oldIssueUnit == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : oldIssueUnit.CustomText.ToString(),
                    newIssueUnit == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : newIssueUnit.CustomText.ToString()));
            }
            // Same lookup pattern as the issue unit, but for verification references, logging each
            // verification's Name instead of its key.
            if (update.IssueVerify != old.IssueVerify)
            {
                var verificationGet = new WcfVerificationGetter(info.DbConnection);
                var oldIssueVerify = old.IssueVerify == null ? null : verificationGet.GetByPrimaryKey(old.IssueVerify.Value);
                var newIssueVerify = update.IssueVerify == null ? null : verificationGet.GetByPrimaryKey(update.IssueVerify.Value);
                logs.Add(MasterToolLogBuilder.IssueVerifyChanged(
                    info.LogTime, info.EmployeeId, update.Id,
                    oldIssueVerify == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : oldIssueVerify.Name,
                    newIssueVerify == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : newIssueVerify.Name));
            }
            // Mirrors the issue-verify branch for ReturnVerify; the locals keep the names
            // oldIssueVerify and newIssueVerify but hold the return verification lookups.
            if (update.ReturnVerify != old.ReturnVerify)
            {
                var verificationGet = new WcfVerificationGetter(info.DbConnection);
                var oldIssueVerify = old.ReturnVerify == null ? null : verificationGet.GetByPrimaryKey(old.ReturnVerify.Value);
                var newIssueVerify = update.ReturnVerify == null ? null : verificationGet.GetByPrimaryKey(update.ReturnVerify.Value);
                logs.Add(MasterToolLogBuilder.ReturnVerifyChanged(
                    info.LogTime, info.EmployeeId, update.Id,
                    oldIssueVerify == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : oldIssueVerify.Name,
                    newIssueVerify == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : newIssueVerify.Name));
            }
            // A null tolerance is written as EMPTY_SYMBOL, otherwise as Value.ToString(), so a
            // cleared tolerance still produces a readable entry.
            if (update.DefaultTolerance != old.DefaultTolerance)
            {
                logs.Add(MasterToolLogBuilder.DefaultToleranceChanged(info.LogTime, info.EmployeeId, update.Id,
                    old.DefaultTolerance == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : old.DefaultTolerance.Value.ToString(),
                    update.DefaultTolerance == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : update.DefaultTolerance.Value.ToString()));
            }
            // A tag change is written as a removal of the old tag plus an addition of the new one,
            // each skipped when that side is null or empty. For example, "A" to "" logs only a
            // delete, "A" to "B" logs a delete then an add, and null to "" passes the inequality
            // test but logs nothing.
            if (update.Tag != old.Tag)
            {
                if (!string.IsNullOrEmpty(old.Tag))
                {
                    logs.Add(TagLogBuilder.MasterToolDeleted(info.LogTime, info.EmployeeId, update.Id, old.Tag));
                }

                if (!string.IsNullOrEmpty(update.Tag))
                {
                    logs.Add(TagLogBuilder.MasterToolAdded(info.LogTime, info.EmployeeId, update.Id, update.Tag));
                }
            }
            // Only the new value is handed to the builder for this flag and for the
            // template-mismatch status below, not the old one.
            if (update.RecordChildEvents != old.RecordChildEvents)
            {
                logs.Add(MasterToolLogBuilder.RecordChildEventsChanged(info.LogTime, info.EmployeeId, update.Id, update.RecordChildEvents));
            }

            if (update.StatusOnTemplateMismatch != old.StatusOnTemplateMismatch)
            {
                logs.Add(MasterToolLogBuilder.StatusOnKitMismatchChanged(
                    info.LogTime,
                    info.EmployeeId,
                    update.Id,
                    update.StatusOnTemplateMismatch));
            }

            // The root location id is passed for both location arguments, and userDefinedFieldInfo
            // is forwarded only so the field logger can resolve location, group and department
            // ids.
            logs.AddRange(UserDefinedFieldChangeLogger.LogChanges(
                                    update.UserDefinedFields,
                                    old?.UserDefinedFields,
                                    info, UserDefinedFieldTargets.MasterTool,
                                    update.Id,
                                    ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID,
                                    ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, userDefinedFieldInfo));

            return logs;
        }
    }
}
