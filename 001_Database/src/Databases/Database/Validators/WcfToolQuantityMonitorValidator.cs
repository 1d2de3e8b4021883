/*
 * Checks the quantity monitor settings: the minimum must not exceed the maximum, and none of the
 * four values may be negative. The array overload concatenates the errors of each item. The
 * single-item overload passes the monitor's own values to the override overload, so callers can
 * check proposed values before applying them.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class WcfToolQuantityMonitorValidator
    {
        public static List<ValidationError> Validate(this WcfToolQuantityMonitor[] items)
        {
            var rtn = new List<ValidationError>();
            foreach (var item in items)
                rtn.AddRange(item.Validate());

            return rtn;
        }

        public static List<ValidationError> Validate(this WcfToolQuantityMonitor qtyMon)
        {
            return qtyMon.Validate(qtyMon.Minimum, qtyMon.Maximum, qtyMon.ReorderPoint, qtyMon.ReorderQuantity);
        }

        public static List<ValidationError> Validate(this WcfToolQuantityMonitor qtyMon, decimal? minimumOverride, decimal? maximumOverride, decimal? reorderPointOverride, decimal? reorderQuantityOverride)
        {
            var rtn = new List<ValidationError>();

            var id = qtyMon.MasterToolID;
            var path = qtyMon.LocationPath;

            // This is a lifted nullable comparison, which is false if either side is null. For
            // example, min 5 with max 3 fails, but min 5 with max null adds no error.
            if (minimumOverride > maximumOverride)
                rtn.Add(new ValidationError(id, ValidationErrorTypes.IllegalValue, FieldTypes.Minimum, minimumOverride.ToString(), $"{path}: {FieldTypes.Minimum} ({minimumOverride}) > {FieldTypes.Maximum} ({maximumOverride})"));

            // Each error is keyed by master tool id and labelled with the location path.
            rtn.AddRange(ValidationHelper.CheckForNegative(minimumOverride, id, FieldTypes.Minimum, path));
            rtn.AddRange(ValidationHelper.CheckForNegative(maximumOverride, id, FieldTypes.Maximum, path));
            rtn.AddRange(ValidationHelper.CheckForNegative(reorderPointOverride, id, FieldTypes.ReorderPoint, path));
            rtn.AddRange(ValidationHelper.CheckForNegative(reorderQuantityOverride, id, FieldTypes.ReorderQuantity, path));
            return rtn;
        }
    }
}
