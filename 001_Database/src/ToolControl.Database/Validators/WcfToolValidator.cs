using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControl.Database.Validators
{
    public static class WcfToolValidator
    {
        private const int MAX_FIELD_LENGTH = 255;

        /// <summary>
        /// A customer id no other tool holds (no other tool of the device, when deviceOnly), and that fits its column
        /// </summary>
        public static bool ValidateCustomerId(int toolId, string customerId, int? deviceLocationId, DbConnection dbConnection, bool deviceOnly, ref ValidationError error)
        {
            if (customerId != null && customerId.Length > MAX_FIELD_LENGTH)
            {
                error = new ValidationError(toolId, ValidationErrorTypes.InvalidFormat, FieldTypes.CustomerId, customerId);
                return false;
            }
            var errors = new List<ValidationError>();
            ValidationHelper.CheckUnique(errors, dbConnection, "Tools", "CustomerID", customerId, toolId, FieldTypes.CustomerId,
                extraCondition: deviceOnly && deviceLocationId.HasValue ? "DeviceLocationID = " + deviceLocationId.Value : null);
            error = errors.Count > 0 ? errors[0] : null;
            return error == null;
        }

        /// <summary>
        /// A serial number that fits its column
        /// </summary>
        public static bool ValidateSerialNumber(int toolId, string serialNumber, ref ValidationError error)
        {
            if (serialNumber != null && serialNumber.Length > MAX_FIELD_LENGTH)
            {
                error = new ValidationError(toolId, ValidationErrorTypes.InvalidFormat, FieldTypes.SerialNumber, serialNumber);
                return false;
            }
            return true;
        }
    }
}
