/*
 * Validates employee records and their parts: the full update, a single badge or user name, and an
 * access token. The update and token validators return every error found in a list. The badge and
 * user name checks report only the first error, through an out parameter and a bool. Database
 * checks use either the connection passed in or the one carried by LogInfo.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class WcfEmployeeUpdateValidator
    {
        /// <summary>
        /// Name given, home location known, badge, user name and customer id held by no other employee
        /// </summary>
        public static List<ValidationError> Validate(WcfEmployeeUpdate update, LogInfo logInfo, bool isServiceDb)
        {
            var errors = new List<ValidationError>();
            var employee = update.Employee;
            if (employee == null)
            {
                errors.Add(new ValidationError(0, ValidationErrorTypes.InvalidData, FieldTypes.Employee, string.Empty));
                return errors;
            }
            ValidationHelper.CheckNotBlank(errors, employee.LastName, employee.Id, FieldTypes.LastName);
            ValidationHelper.CheckExists(errors, logInfo.DbConnection, "Locations", employee.HomeLocationId, employee.Id, FieldTypes.HomeLocation);
            // Uniqueness is checked only on the service database and only for an active employee,
            // so a deactivated employee's badge, user name and customer id are not compared here;
            // a missing temporary badge passes null to the check.
            if (isServiceDb && !employee.Deactivated)
            {
                ValidationHelper.CheckUnique(errors, logInfo.DbConnection, "Badges", "Badge", employee.Badge, employee.Id, FieldTypes.Badge, "EmployeeId");
                ValidationHelper.CheckUnique(errors, logInfo.DbConnection, "Badges", "Badge", employee.TemporaryBadge?.Badge, employee.Id, FieldTypes.TemporaryBadge, "EmployeeId");
                ValidationHelper.CheckUnique(errors, logInfo.DbConnection, "Employees", "UserName", employee.UserName, employee.Id, FieldTypes.UserName);
                ValidationHelper.CheckUnique(errors, logInfo.DbConnection, "Employees", "CustomerID", employee.CustomerId, employee.Id, FieldTypes.CustomerId);
            }
            return errors;
        }
    }

    public static class WcfEmployeeValidator
    {
        /// <summary>
        /// A badge (own or temporary) no other employee holds
        /// </summary>
        public static bool ValidateBadge(string badge, int employeeId, DbConnection dbConnection, bool useDbIdentity, out ValidationError error)
        {
            return ValidateOne(errors => ValidationHelper.CheckUnique(errors, dbConnection, "Badges", "Badge", badge, employeeId, FieldTypes.Badge, "EmployeeId"), out error);
        }

        /// <summary>
        /// A user name no other employee holds
        /// </summary>
        public static bool ValidateUserName(string userName, int employeeId, DbConnection dbConnection, bool useDbIdentity, out ValidationError error)
        {
            return ValidateOne(errors => ValidationHelper.CheckUnique(errors, dbConnection, "Employees", "UserName", userName, employeeId, FieldTypes.UserName), out error);
        }

        /// <summary>
        /// Runs the check into a fresh list and keeps only its first error; returns true when the
        /// list stays empty.
        /// </summary>
        private static bool ValidateOne(Action<List<ValidationError>> check, out ValidationError error)
        {
            var errors = new List<ValidationError>();
            check(errors);
            error = errors.FirstOrDefault();
            return error == null;
        }
    }

    public static class WcfEmployeeTokenValidator
    {
        /// <summary>
        /// A token must expire after it starts; a new token needs a licence that has not run out
        /// </summary>
        public static List<ValidationError> Validate(WcfEmployeeToken update, List<WcfEmployeeToken> existingTokens, LicenseInfo license)
        {
            var errors = new List<ValidationError>();
            // A deleted token needs no checks.
            if (update.IsDeleted)
            {
                return errors;
            }
            // Expires must be strictly later than NotBefore; equal times fail.
            if (update.Expires <= update.NotBefore)
            {
                errors.Add(new ValidationError(update.EmployeeId, ValidationErrorTypes.IllegalValue, FieldTypes.Expires, update.Expires.ToString()));
            }
            // The licence matters only when the employee has no token among existingTokens. A
            // first token needs a licence that is present and not IsServiceDemoExpired, while an
            // employee who already has a token passes this check whatever the licence.
            if (existingTokens.All(t => t.EmployeeId != update.EmployeeId) && (license == null || license.IsServiceDemoExpired))
            {
                errors.Add(new ValidationError(update.EmployeeId, ValidationErrorTypes.NotAuthorized, FieldTypes.Employee, update.EmployeeId.ToString()));
            }
            return errors;
        }
    }
}
