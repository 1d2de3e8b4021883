using System.Collections.Generic;
using System.Data.Common;
using ToolControl.Database.Getters;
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

        /// <summary>
        /// A tag that fits and that nothing else holds (no other tool of the device, when deviceOnly)
        /// </summary>
        public static bool ValidateTag(string tag, int toolId, int deviceLocationId, DbConnection dbConnection, bool deviceOnly, out ValidationError error)
        {
            return TagValidator.ValidateTag(tag, toolId, dbConnection, existing => existing != null && existing.ToolID != toolId
                && (!deviceOnly || existing.ToolID.HasValue && new WcfToolGetter(dbConnection).GetByPrimaryKey(existing.ToolID.Value)?.DeviceLocationID == deviceLocationId),
                out error);
        }

        /// <summary>
        /// A color tag no other tool holds (no other tool of the device, when deviceOnly)
        /// </summary>
        public static bool ValidateColorTag(int? colorTag, int toolId, int deviceLocationId, DbConnection dbConnection, bool deviceOnly, out ValidationError error)
        {
            var errors = new List<ValidationError>();
            ValidationHelper.CheckUnique(errors, dbConnection, "Tools", "ColorTag", colorTag?.ToString(), toolId, FieldTypes.ColorIdTag,
                extraCondition: deviceOnly ? "DeviceLocationID = " + deviceLocationId : null);
            error = errors.Count > 0 ? errors[0] : null;
            return error == null;
        }
    }
}
