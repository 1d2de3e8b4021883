/*
 * Builds WcfEventLog records for master tool data: kit membership, signature constants,
 * maintenance, certifications, default tools and verifications. Every record here is filed with
 * EventLog.ROOT_LOCATION_ID as parent. When an event links two items, the main one is the item id
 * passed to DbChangeLog.Create and the second is stored in DataIdWas on the returned record.
 * Quantity changes format their old and new values through DbChangeLog.Change before logging.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// Kit records use the parent master tool as the item id and the child tool in DataIdWas.
    /// locationGenericsId is optional and is stored as given, null included.
    /// </summary>
    public static class MasterToolParentChildLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int parentId, int childId, int? locationGenericsId)
        {
            return Create(time, employeeId, LogActions.MasterToolKitToolAdded, parentId, childId, locationGenericsId);
        }

        public static WcfEventLog Removed(DateTime time, int employeeId, int parentId, int childId, int? locationGenericsId)
        {
            return Create(time, employeeId, LogActions.MasterToolKitToolRemoved, parentId, childId, locationGenericsId);
        }

        /// <summary>
        /// The data text is the field name, a colon and a space, then DbChangeLog.Change applied to
        /// both values as strings. decimal.ToString here uses the current culture, so 2.5 can print
        /// as "2,5".
        /// </summary>
        public static WcfEventLog MinQuantityChanged(DateTime time, int employeeId, int parentId, int childId, int? locationGenericsId,
            string field, decimal oldValue, decimal newValue)
        {
            return Create(time, employeeId, LogActions.MasterToolKitToolMinQuantityChanged, parentId, childId, locationGenericsId,
                $"{field}: {DbChangeLog.Change(oldValue.ToString(), newValue.ToString())}");
        }

        /// <summary>
        /// Reload quantities are nullable. A null old or new value reaches DbChangeLog.Change as a
        /// null string, not as "0" or an empty string.
        /// </summary>
        public static WcfEventLog ReloadQuantityChanged(DateTime time, int employeeId, int parentId, int childId, int? locationGenericsId,
            string field, decimal? oldValue, decimal? newValue)
        {
            return Create(time, employeeId, LogActions.MasterToolKitToolReloadQuantityChanged, parentId, childId, locationGenericsId,
                $"{field}: {DbChangeLog.Change(oldValue?.ToString(), newValue?.ToString())}");
        }

        /// <summary>
        /// data defaults to null, so Added and Removed log no text.
        /// </summary>
        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, int parentId, int childId, int? locationGenericsId, string data = null)
        {
            var log = DbChangeLog.Create(time, employeeId, action, EventLogDataTypes.MasterTools, parentId, EventLog.ROOT_LOCATION_ID, data);
            log.DataIdWas = childId;
            log.LocationGenericID = locationGenericsId;
            return log;
        }
    }

    public static class MasterToolsDataLogBuilder
    {
        /// <summary>
        /// Logs only which master tool changed; no data text and no before or after values are
        /// passed.
        /// </summary>
        public static WcfEventLog SignatureConstantsChanged(DateTime time, int employeeId, int masterToolId)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.MasterToolSignatureConstantsChanged, EventLogDataTypes.MasterTools, masterToolId, EventLog.ROOT_LOCATION_ID);
        }
    }

    public static class MasterMaintenanceLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int masterToolId, string maintenanceName)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.MasterMaintenanceAdded, EventLogDataTypes.MasterTools, masterToolId, EventLog.ROOT_LOCATION_ID, maintenanceName);
        }

        /// <summary>
        /// The maintenance name and the change text are joined with one space. For example,
        /// "Calibrate" with "interval: 30 -&gt; 60" gives "Calibrate interval: 30 -&gt; 60".
        /// </summary>
        public static WcfEventLog Changed(DateTime time, int employeeId, int masterToolId, string maintenanceName, string change)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.MasterMaintenanceChanged, EventLogDataTypes.MasterTools, masterToolId, EventLog.ROOT_LOCATION_ID,
                $"{maintenanceName} {change}");
        }

        public static WcfEventLog Deleted(DateTime time, int employeeId, int masterToolId, string maintenanceName)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.MasterMaintenanceDeleted, EventLogDataTypes.MasterTools, masterToolId, EventLog.ROOT_LOCATION_ID, maintenanceName);
        }
    }

    /// <summary>
    /// Certifications use their own data type, MasterTools_Certifications, with the master tool id
    /// as the item id and the certification name as data.
    /// </summary>
    public static class MasterTools_CertificationsLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int masterToolId, string certificationName)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.MasterToolCertificationAdded, EventLogDataTypes.MasterTools_Certifications, masterToolId, EventLog.ROOT_LOCATION_ID, certificationName);
        }

        public static WcfEventLog Deleted(DateTime time, int employeeId, int masterToolId, string certificationName)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.MasterToolCertificationDeleted, EventLogDataTypes.MasterTools_Certifications, masterToolId, EventLog.ROOT_LOCATION_ID, certificationName);
        }
    }

    /// <summary>
    /// Default tools are logged under the MasterTools data type, with the default tool id as the
    /// item id. An addition records its part number and a change records its change text.
    /// </summary>
    public static class DefaultToolLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int defaultToolId, string partNumber)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.DefaultToolAdded, EventLogDataTypes.MasterTools, defaultToolId, EventLog.ROOT_LOCATION_ID, partNumber);
        }

        public static WcfEventLog Changed(DateTime time, int employeeId, int defaultToolId, string change)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.DefaultToolChanged, EventLogDataTypes.MasterTools, defaultToolId, EventLog.ROOT_LOCATION_ID,
                change);
        }
    }

    public static class VerificationLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int verificationId, string name)
        {
            return Create(time, employeeId, LogActions.VerificationAdded, verificationId, name);
        }

        public static WcfEventLog Changed(DateTime time, int employeeId, int verificationId, string change)
        {
            return Create(time, employeeId, LogActions.VerificationChanged, verificationId, change);
        }

        public static WcfEventLog Deleted(DateTime time, int employeeId, int verificationId, string name)
        {
            return Create(time, employeeId, LogActions.VerificationDeleted, verificationId, name);
        }

        /// <summary>
        /// The data text is "Issue" when isIssue is true and "Return" otherwise. The verification
        /// is the item id and the master tool goes to DataIdWas; MasterToolRemoved uses the same
        /// layout.
        /// </summary>
        public static WcfEventLog MasterToolAdded(DateTime time, int employeeId, int verificationId, int masterToolId, bool isIssue)
        {
            var log = Create(time, employeeId, LogActions.VerificationMasterToolAdded, verificationId, isIssue ? "Issue" : "Return");
            log.DataIdWas = masterToolId;
            return log;
        }

        public static WcfEventLog MasterToolRemoved(DateTime time, int employeeId, int verificationId, int masterToolId, bool isIssue)
        {
            var log = Create(time, employeeId, LogActions.VerificationMasterToolRemoved, verificationId, isIssue ? "Issue" : "Return");
            log.DataIdWas = masterToolId;
            return log;
        }

        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, int verificationId, string data)
        {
            return DbChangeLog.Create(time, employeeId, action, EventLogDataTypes.Verifications, verificationId, EventLog.ROOT_LOCATION_ID, data);
        }
    }
}
