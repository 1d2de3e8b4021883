/*
 * Checks a device update. The serial number is parsed first, and if that throws a
 * ToolControlValidationException its errors are returned alone. Otherwise the device is looked up
 * by serial number, and when none is stored the parent location is checked.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class WcfDeviceUpdateValidator
    {
        /// <summary>
        /// The serial number must stand for a known device; a new device needs an existing parent location
        /// </summary>
        public static List<ValidationError> Validate(WcfDeviceUpdate update, DbConnection dbConnection, bool isService)
        {
            var errors = new List<ValidationError>();
            try
            {
                SerialNumberValidator.GetDeviceInfoFromSerialNumber(update.Device?.SerialNumber);
            }
            catch (ToolControlValidationException e)
            {
                errors.AddRange(e.ValidationErrors);
                return errors;
            }
            // Only a device not yet stored needs a parent; its errors are filed under the device's
            // InventoryLocationId.
            if (new Getters.WcfDeviceGetter(dbConnection).GetByPrimaryKey(update.Device.SerialNumber) == null)
            {
                if (update.ParentLocationId == null)
                {
                    errors.Add(new ValidationError(update.Device.InventoryLocationId, ValidationErrorTypes.ExpectedRecordNotFound, FieldTypes.ParentId, string.Empty));
                }
                ValidationHelper.CheckExists(errors, dbConnection, "Locations", update.ParentLocationId, update.Device.InventoryLocationId, FieldTypes.ParentId);
            }
            return errors;
        }
    }
}
