using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class WcfMasterToolParentChildValidator
    {
        /// <summary>
        /// The quantities of a kit template tool: a minimum above zero (whole for a durable child), a reload quantity above zero when given
        /// </summary>
        public static List<ValidationError> ValidateQuantities(WcfMasterToolParentChild kitTool, WcfMasterTool childMasterTool)
        {
            var errors = new List<ValidationError>();
            if (kitTool.MinQuantity <= 0 || (childMasterTool.IssueBehavior.IsDurable() && kitTool.MinQuantity != decimal.Truncate(kitTool.MinQuantity)))
            {
                errors.Add(new ValidationError(kitTool.ParentId, ValidationErrorTypes.IllegalValue, FieldTypes.MinQuantity, kitTool.MinQuantity.ToString()));
            }
            if (kitTool.ReloadQuantity <= 0)
            {
                errors.Add(new ValidationError(kitTool.ParentId, ValidationErrorTypes.IllegalValue, FieldTypes.ReloadQuantity, kitTool.ReloadQuantity.ToString()));
            }
            return errors;
        }
    }
}
