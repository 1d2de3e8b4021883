/*
 * Validates location generics and templates, each returning a list of errors that is empty when
 * the record passes; name clashes are looked for only when useDbIdentity is set.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class WcfLocationGenericValidator
    {
        /// <summary>
        /// A name, unique among the generics (on a device, a name held by another generic is moved out of the way instead)
        /// </summary>
        public static List<ValidationError> Validate(WcfLocationGeneric generic, DbConnection dbConnection, bool useDbIdentity)
        {
            var errors = new List<ValidationError>();
            ValidationHelper.CheckNotBlank(errors, generic.Name, generic.Id, FieldTypes.Name);
            // Without useDbIdentity a duplicate name passes this validator.
            if (useDbIdentity)
            {
                ValidationHelper.CheckUnique(errors, dbConnection, "LocationGenerics", "Name", generic.Name, generic.Id, FieldTypes.Name);
            }
            return errors;
        }
    }

    public static class WcfTemplateUpdateValidator
    {
        /// <summary>
        /// A name unique among the templates, and generics that exist, each offered once
        /// </summary>
        public static List<ValidationError> Validate(WcfTemplateUpdate update, DbConnection dbConnection, bool useDbIdentity)
        {
            var errors = new List<ValidationError>();
            // A deletion is accepted without checks.
            if (update.Delete)
            {
                return errors;
            }
            ValidationHelper.CheckNotBlank(errors, update.Name, update.Id, FieldTypes.Name);
            if (useDbIdentity)
            {
                ValidationHelper.CheckUnique(errors, dbConnection, "LocationTemplates", "Name", update.Name, update.Id, FieldTypes.Name);
            }
            // A null Generics list counts as empty; each generic's existence is checked on its own
            // and filed under the template's Id.
            foreach (var generic in update.Generics ?? new WcfTemplateGenericJunction[0])
            {
                ValidationHelper.CheckExists(errors, dbConnection, "LocationGenerics", generic.GenericId, update.Id, FieldTypes.ObjectId);
            }
            // Each GenericId listed more than once gives one NotUnique error: generics 4, 4 and 7
            // give a single error for 4.
            foreach (var duplicate in (update.Generics ?? new WcfTemplateGenericJunction[0]).GroupBy(g => g.GenericId).Where(g => g.Count() > 1))
            {
                errors.Add(new ValidationError(update.Id, ValidationErrorTypes.NotUnique, FieldTypes.ObjectId, duplicate.Key.ToString()));
            }
            return errors;
        }
    }
}
