using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControl.Database.Validators
{
    public static class WcfEmployeePinValidator
    {
        /// <summary>
        /// A PIN entered for an employee: given, and digits only (the PIN pad's keys)
        /// </summary>
        public static List<ValidationError> ValidateEnteredPin(string pin, int employeeId)
        {
            var errors = new List<ValidationError>();
            ValidationHelper.CheckNotBlank(errors, pin, employeeId, FieldTypes.EmployeePin);
            if (errors.Count == 0 && !pin.All(char.IsAsciiDigit))
            {
                errors.Add(new ValidationError(employeeId, ValidationErrorTypes.InvalidFormat, FieldTypes.EmployeePin, string.Empty));
            }
            return errors;
        }
    }
}
