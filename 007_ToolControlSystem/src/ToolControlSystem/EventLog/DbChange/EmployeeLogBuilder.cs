/*
 * Builds event logs for changes to employees, their certifications and groups. Employee logs go
 * through a private Create that uses the affected employee's id as both data id and affected
 * employee, with the Employees data type. Certification logs call DbChangeLog.ForEmployee directly
 * with the certification as data. Group logs start from DbChangeLog.Create and then move the
 * location from the source fields to the group fields; in every case an acting employee id of 0 or
 * below becomes null.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class EmployeeLogBuilder
    {
        /// <summary>
        /// Carries no data text: the log says who added whom and under which home location.
        /// </summary>
        public static WcfEventLog Added(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Create(time, employeeId, LogActions.EmployeeAdded, affectedEmployeeId, homeLocationId);
        }

        public static WcfEventLog Deactivated(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Create(time, employeeId, LogActions.EmployeeDeactivated, affectedEmployeeId, homeLocationId);
        }

        public static WcfEventLog Reactivated(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Create(time, employeeId, LogActions.EmployeeReactivated, affectedEmployeeId, homeLocationId);
        }

        /// <summary>
        /// The change text is free-form and stored unchanged; callers build it, as UsernameChanged
        /// does for the user name.
        /// </summary>
        public static WcfEventLog Changed(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId, string change)
        {
            return Create(time, employeeId, LogActions.EmployeeChanged, affectedEmployeeId, homeLocationId, change);
        }

        public static WcfEventLog UsernameChanged(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId, string oldUserName, string newUserName)
        {
            // Logged as an ordinary EmployeeChanged whose text reads "UserName: old -> new", with
            // the empty symbol standing for a null side.
            return Create(time, employeeId, LogActions.EmployeeChanged, affectedEmployeeId, homeLocationId, "UserName: " + DbChangeLog.Change(oldUserName, newUserName));
        }

        public static WcfEventLog AccessChanged(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId, string change)
        {
            return Create(time, employeeId, LogActions.EmployeeAccessChanged, affectedEmployeeId, homeLocationId, change);
        }

        /// <summary>
        /// Unlike AccessChanged, no text is passed, so the log holds only the action and the people
        /// involved.
        /// </summary>
        public static WcfEventLog AccessDeleted(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Create(time, employeeId, LogActions.EmployeeAccessDeleted, affectedEmployeeId, homeLocationId);
        }

        /// <summary>
        /// Pin and token logs carry no data text, so no pin or token value ever reaches the log.
        /// </summary>
        public static WcfEventLog PinChanged(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Create(time, employeeId, LogActions.EmployeePinChanged, affectedEmployeeId, homeLocationId);
        }

        public static WcfEventLog PinDeleted(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Create(time, employeeId, LogActions.EmployeePinDeleted, affectedEmployeeId, homeLocationId);
        }

        public static WcfEventLog TokenAdded(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Create(time, employeeId, LogActions.EmployeeTokenAdded, affectedEmployeeId, homeLocationId);
        }

        public static WcfEventLog TokenDeleted(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Create(time, employeeId, LogActions.EmployeeTokenDeleted, affectedEmployeeId, homeLocationId);
        }

        /// <summary>
        /// Because the affected employee is passed twice, DataIdIs and AffectedEmployeeID hold the
        /// same id in every employee log built here.
        /// </summary>
        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, int affectedEmployeeId, int homeLocationId, string data = null)
        {
            return DbChangeLog.ForEmployee(time, employeeId, action, EventLogDataTypes.Employees, affectedEmployeeId, affectedEmployeeId, homeLocationId, data);
        }
    }

    /// <summary>
    /// Here the data id is the certification and its name goes in the data text, while the employee
    /// appears only as the affected employee with its home location.
    /// </summary>
    public static class EmployeeCertificationLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId, int certificationId, string certificationName)
        {
            return DbChangeLog.ForEmployee(time, employeeId, LogActions.EmployeeCertificationAdded, EventLogDataTypes.Certifications, certificationId, affectedEmployeeId, homeLocationId, certificationName);
        }

        public static WcfEventLog Deleted(DateTime time, int employeeId, int affectedEmployeeId, int homeLocationId, int certificationId, string certificationName)
        {
            return DbChangeLog.ForEmployee(time, employeeId, LogActions.EmployeeCertificationDeleted, EventLogDataTypes.Certifications, certificationId, affectedEmployeeId, homeLocationId, certificationName);
        }
    }

    public static class GroupLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int groupId, int homeLocationId, string name)
        {
            return Create(time, employeeId, LogActions.GroupAdded, groupId, homeLocationId, name);
        }

        public static WcfEventLog Deactivated(DateTime time, int employeeId, int groupId, int homeLocationId)
        {
            // Deactivation and reactivation pass no text; only Added and Changed carry one.
            return Create(time, employeeId, LogActions.GroupDeactivated, groupId, homeLocationId, null);
        }

        public static WcfEventLog Reactivated(DateTime time, int employeeId, int groupId, int homeLocationId)
        {
            return Create(time, employeeId, LogActions.GroupReactivated, groupId, homeLocationId, null);
        }

        public static WcfEventLog Changed(DateTime time, int employeeId, int groupId, int homeLocationId, string change)
        {
            return Create(time, employeeId, LogActions.GroupChanged, groupId, homeLocationId, change);
        }

        /// <summary>
        /// Creates the log with the home location as source, then clears ParentSourceID and puts
        /// the group id in GroupID and the home location in ParentGroupID, so the group id ends up
        /// in both DataIdIs and GroupID.
        /// </summary>
        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, int groupId, int homeLocationId, string data)
        {
            var log = DbChangeLog.Create(time, employeeId, action, EventLogDataTypes.Groups, groupId, homeLocationId, data);
            log.ParentSourceID = null;
            log.GroupID = groupId;
            log.ParentGroupID = homeLocationId;
            return log;
        }
    }
}
