/*
 * Builds WcfEventLog records when email or text notifications are added or deleted. The four
 * public methods differ only in their LogActions value, and all forward to one Create. That Create
 * logs under the Notifications data type with no item id. It then copies the source location and
 * the optional destination employee and group ids, with their locations, onto the record.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class NotificationLogBuilder
    {
        public static WcfEventLog EmailAdded(DateTime time, int employeeId, int parentLocationId, int sourceLocationId, int? destEmployeeLocationId,
            int? destEmployeeId, int? destGroupId, int? destGroupLocationId, string data)
        {
            return Create(time, employeeId, LogActions.NotificationEmailAdded, parentLocationId, sourceLocationId, destEmployeeLocationId, destEmployeeId, destGroupId, destGroupLocationId, data);
        }

        public static WcfEventLog EmailDeleted(DateTime time, int employeeId, int parentLocationId, int sourceLocationId, int? destEmployeeLocationId,
            int? destEmployeeId, int? destGroupId, int? destGroupLocationId, string data)
        {
            return Create(time, employeeId, LogActions.NotificationEmailDeleted, parentLocationId, sourceLocationId, destEmployeeLocationId, destEmployeeId, destGroupId, destGroupLocationId, data);
        }

        public static WcfEventLog TextAdded(DateTime time, int employeeId, int parentLocationId, int sourceLocationId, int? destEmployeeLocationId,
            int? destEmployeeId, int? destGroupId, int? destGroupLocationId, string data)
        {
            return Create(time, employeeId, LogActions.NotificationTextAdded, parentLocationId, sourceLocationId, destEmployeeLocationId, destEmployeeId, destGroupId, destGroupLocationId, data);
        }

        public static WcfEventLog TextDeleted(DateTime time, int employeeId, int parentLocationId, int sourceLocationId, int? destEmployeeLocationId,
            int? destEmployeeId, int? destGroupId, int? destGroupLocationId, string data)
        {
            return Create(time, employeeId, LogActions.NotificationTextDeleted, parentLocationId, sourceLocationId, destEmployeeLocationId, destEmployeeId, destGroupId, destGroupLocationId, data);
        }

        /// <summary>
        /// The item id is passed as null, so the record names the notification only through its
        /// source location and destinations. Each destination id is copied even when null, so a
        /// record may carry an employee, a group, both or neither. In the signature,
        /// destEmployeeLocationId comes before destEmployeeId; it is stored in ParentAffEmpID, and
        /// destGroupLocationId in ParentGroupID.
        /// </summary>
        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, int parentLocationId, int sourceLocationId, int? destEmployeeLocationId,
            int? destEmployeeId, int? destGroupId, int? destGroupLocationId, string data)
        {
            var log = DbChangeLog.Create(time, employeeId, action, EventLogDataTypes.Notifications, null, parentLocationId, data);
            log.LocationSourceID = sourceLocationId;
            log.AffectedEmployeeID = destEmployeeId;
            log.ParentAffEmpID = destEmployeeLocationId;
            log.GroupID = destGroupId;
            log.ParentGroupID = destGroupLocationId;
            return log;
        }
    }
}
