/*
 * Checks a batch of tool updates, collecting every tool's errors into one list, each error filed
 * under that tool's ID, so the whole batch is judged in one pass.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class WcfToolUpdateValidator
    {
        /// <summary>
        /// Each tool: known master tool and home location, a quantity above zero, customer id and color tag held by no other tool
        /// </summary>
        public static List<ValidationError> Validate(List<WcfToolUpdate> updates, DbConnection dbConnection, bool useDbIdentity, IUserDefinedFieldCacheProvider udfCache)
        {
            var errors = new List<ValidationError>();
            // Each update is mapped to its Tool. An update without one is skipped rather than
            // reported.
            foreach (var tool in updates.ConvertAll(u => u.Tool))
            {
                if (tool == null)
                {
                    continue;
                }
                ValidationHelper.CheckExists(errors, dbConnection, "MasterTools", tool.MasterToolID, tool.ID, FieldTypes.MasterToolId);
                ValidationHelper.CheckExists(errors, dbConnection, "Locations", tool.HomeLocationID, tool.ID, FieldTypes.HomeLocation);
                if (tool.Quantity <= 0)
                {
                    errors.Add(new ValidationError(tool.ID, ValidationErrorTypes.IllegalValue, FieldTypes.Quantity, tool.Quantity.ToString()));
                }
                // Customer id and color tag uniqueness apply only to active tools and only when
                // useDbIdentity is set. A null color tag is passed to the helper as null text.
                if (useDbIdentity && !tool.Deactivated)
                {
                    ValidationHelper.CheckUnique(errors, dbConnection, "Tools", "CustomerID", tool.CustomerID, tool.ID, FieldTypes.CustomerId);
                    ValidationHelper.CheckUnique(errors, dbConnection, "Tools", "ColorTag", tool.ColorTag?.ToString(), tool.ID, FieldTypes.ColorIdTag);
                }
            }
            return errors;
        }
    }
}
