/*
 * Validates an audit type by filling a new error list, which is empty when it passes; a blank name
 * and a clash in the AuditTypes Name column are both filed under the type's Id.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class WcfAuditTypeValidator
    {
        /// <summary>
        /// An audit type has a name no other audit type has
        /// </summary>
        public static List<ValidationError> Validate(WcfAuditType update, DbConnection dbConnection)
        {
            var errors = new List<ValidationError>();
            ValidationHelper.CheckNotBlank(errors, update.Name, update.Id, FieldTypes.Name);
            ValidationHelper.CheckUnique(errors, dbConnection, "AuditTypes", "Name", update.Name, update.Id, FieldTypes.Name);
            return errors;
        }
    }
}
