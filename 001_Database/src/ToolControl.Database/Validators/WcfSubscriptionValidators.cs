/*
 * Checks notification subscriptions, saved reports, report schedules and service parameters, and
 * each returns a list of ValidationError that is empty when the record passes. The recipient rule
 * lives in CheckOneRecipient: exactly one of employee or group, and that one must exist.
 * Notifications and schedules both call it. Reports and schedules marked for deletion skip every
 * check.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class WcfNotificationUpdateValidator
    {
        /// <summary>
        /// The location exists, and one recipient (an employee or a group) that exists
        /// </summary>
        public static List<ValidationError> Validate(WcfNotificationUpdate update, DbConnection dbConnection, bool useDbIdentity = false)
        {
            var errors = new List<ValidationError>();
            // The location id is both the value checked and the id the errors are filed under,
            // here and in CheckOneRecipient.
            ValidationHelper.CheckExists(errors, dbConnection, "Locations", update.SourceLocationId, update.SourceLocationId, FieldTypes.LocationId);
            CheckOneRecipient(errors, dbConnection, update.DestEmployeeId, update.DestGroupId, update.SourceLocationId);
            return errors;
        }

        /// <summary>
        /// Adds to the caller's list instead of returning one, so its errors merge with the
        /// caller's other checks. itemId is the id they are filed under.
        /// </summary>
        internal static void CheckOneRecipient(List<ValidationError> errors, DbConnection dbConnection, int? employeeId, int? groupId, int itemId)
        {
            // Both set or both null is refused. For example, employee 5 with group 7 gives the
            // value 5/7, and neither gives /. The existence checks below still run for whichever
            // ids are set.
            if (employeeId.HasValue == groupId.HasValue)
            {
                errors.Add(new ValidationError(itemId, ValidationErrorTypes.InvalidData, FieldTypes.Destination, $"{employeeId}/{groupId}"));
            }
            ValidationHelper.CheckExists(errors, dbConnection, "Employees", employeeId, itemId, FieldTypes.Destination);
            ValidationHelper.CheckExists(errors, dbConnection, "Groups", groupId, itemId, FieldTypes.Destination);
        }
    }

    public static class WcfReportUpdateValidator
    {
        /// <summary>
        /// A report kept has a name, description and definition, and an owner that exists; a shared report's name is its own
        /// </summary>
        public static List<ValidationError> Validate(WcfReport update, DbConnection dbConnection, bool useDbIdentity)
        {
            var errors = new List<ValidationError>();
            if (update.Delete)
            {
                // A deleted report is not checked, so it can be removed whatever its fields hold.
                return errors;
            }
            ValidationHelper.CheckNotBlank(errors, update.Name, update.Id, FieldTypes.Name);
            ValidationHelper.CheckNotBlank(errors, update.Description, update.Id, FieldTypes.Description);
            ValidationHelper.CheckNotBlank(errors, update.Data, update.Id, FieldTypes.GeneralMember);
            ValidationHelper.CheckExists(errors, dbConnection, "Employees", update.Owner, update.Id, FieldTypes.Employee);
            // A report with no owner is the shared kind. Its name is checked for uniqueness with
            // Owner IS NULL as the extra condition, and reports with an owner get no name
            // uniqueness check here.
            if (!update.Owner.HasValue)
            {
                ValidationHelper.CheckUnique(errors, dbConnection, "Reports", "Name", update.Name, update.Id, FieldTypes.Name, extraCondition: "Owner IS NULL");
            }
            return errors;
        }
    }

    public static class WcfScheduledReportValidator
    {
        /// <summary>
        /// A schedule kept is for a location that exists, runs one report (a standard one or a custom one that exists),
        /// goes to one recipient, on days of the week or a day of the month, at a minute of the day
        /// </summary>
        public static List<ValidationError> Validate(WcfScheduledReport update, DbConnection dbConnection, bool useDbIdentity = false)
        {
            var errors = new List<ValidationError>();
            if (update.Delete)
            {
                return errors;
            }
            ValidationHelper.CheckExists(errors, dbConnection, "Locations", update.LocationId, update.Id, FieldTypes.LocationId);
            // A schedule needs exactly one report source. Both ids or neither is refused, and the
            // value shows the pair as standard/custom.
            if (update.ReportStandardId.HasValue == update.ReportCustomId.HasValue)
            {
                errors.Add(new ValidationError(update.Id, ValidationErrorTypes.InvalidData, FieldTypes.ObjectType, $"{update.ReportStandardId}/{update.ReportCustomId}"));
            }
            // Only the custom report id is looked up in Reports; a standard report id has no
            // existence check here.
            ValidationHelper.CheckExists(errors, dbConnection, "Reports", update.ReportCustomId, update.Id, FieldTypes.ObjectId);
            WcfNotificationUpdateValidator.CheckOneRecipient(errors, dbConnection, update.DestEmployeeId, update.DestGroupId, update.Id);
            // The same one-of rule applies to the day: a day of the week or a day of the month,
            // but not both and not neither.
            if (update.DayOfWeek.HasValue == update.DayOfMonth.HasValue)
            {
                errors.Add(new ValidationError(update.Id, ValidationErrorTypes.InvalidData, FieldTypes.DayOfWeek, $"{update.DayOfWeek}/{update.DayOfMonth}"));
            }
            // The time is in minutes since midnight, from 0 to 1439. For example, 1439 (23:59)
            // passes and 1440 (24 * 60) is refused.
            if (update.TimeOfDayMinutes < 0 || update.TimeOfDayMinutes >= 24 * 60)
            {
                errors.Add(new ValidationError(update.Id, ValidationErrorTypes.IllegalValue, FieldTypes.Time, update.TimeOfDayMinutes.ToString()));
            }
            return errors;
        }
    }

    public static class WcfServiceParametersValidator
    {
        /// <summary>
        /// The login employee exists and has a user name no other employee has; an SMTP port is a port
        /// </summary>
        public static List<ValidationError> Validate(WcfServiceParameters update, string smtpPassword, DbConnection dbConnection, bool isService)
        {
            var errors = new List<ValidationError>();
            var authentication = update.AuthenticationParams;
            // Login checks run only when authentication parameters name an employee. That employee
            // id is also the id the errors are filed under.
            if (authentication?.EmployeeId != null)
            {
                var employeeId = authentication.EmployeeId.Value;
                ValidationHelper.CheckExists(errors, dbConnection, "Employees", employeeId, employeeId, FieldTypes.Employee);
                ValidationHelper.CheckNotBlank(errors, authentication.EmployeeUserName, employeeId, FieldTypes.UserName);
                ValidationHelper.CheckUnique(errors, dbConnection, "Employees", "UserName", authentication.EmployeeUserName, employeeId, FieldTypes.UserName);
            }
            // A port must lie from 0 to ushort.MaxValue (65535). For example, 70000 or -1 is
            // refused. This error is filed under id 0.
            if (update.SmtpParams != null && (update.SmtpParams.Port < 0 || update.SmtpParams.Port > ushort.MaxValue))
            {
                errors.Add(new ValidationError(0, ValidationErrorTypes.IllegalValue, FieldTypes.HostPort, update.SmtpParams.Port.ToString()));
            }
            return errors;
        }
    }
}
