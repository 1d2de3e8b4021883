/*
 * Validates many kinds of WCF record, one static class each. Each fills a fresh list of
 * ValidationError and returns it instead of throwing, so a caller gets every problem at once and
 * an empty list means the update passed. Most database checks go through ValidationHelper, with
 * table and column names given as strings. Simple rules, such as length limits and the colour
 * format, are checked inline. Most validators return early for deletions, and the CheckUnique
 * calls here run only when useDbIdentity or isServiceDb is true.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using ToolControl.Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class WcfCertificationValidator
    {
        /// <summary>
        /// A certification kept has a name no other certification has
        /// </summary>
        public static List<ValidationError> Validate(WcfCertification update, DbConnection dbConnection)
        {
            var errors = new List<ValidationError>();
            // Nothing is checked for a deletion or when no custom text comes with the update, so
            // only a sent CustomText is compared; units and maintenance types use the same guard.
            if (!update.Delete && update.CustomText != null)
            {
                ValidationHelper.CheckTextName(errors, dbConnection, "Certifications", "CustomTextID", update.CustomText, update.Id);
            }
            return errors;
        }
    }

    public static class WcfUnitValidator
    {
        /// <summary>
        /// A unit kept has a name no other unit has
        /// </summary>
        public static List<ValidationError> Validate(WcfUnit update, DbConnection dbConnection, bool useDbIdentity)
        {
            var errors = new List<ValidationError>();
            if (!update.Delete && update.CustomText != null)
            {
                ValidationHelper.CheckTextName(errors, dbConnection, "Units", "CustomTextID", update.CustomText, update.Id);
            }
            return errors;
        }
    }

    public static class WcfMaintenanceTypeValidator
    {
        /// <summary>
        /// A maintenance type kept has a name no other type has
        /// </summary>
        public static List<ValidationError> Validate(WcfMaintenanceType update, DbConnection dbConnection, bool useDbIdentity)
        {
            var errors = new List<ValidationError>();
            if (!update.Delete && update.CustomText != null)
            {
                ValidationHelper.CheckTextName(errors, dbConnection, "MaintenanceTypes", "CustomTextID", update.CustomText, update.Id);
            }
            return errors;
        }
    }

    public static class WcfUserDefinedFieldValidator
    {
        /// <summary>
        /// A field has a name; the table and type of an existing field are those of its column and do not change
        /// </summary>
        public static List<ValidationError> Validate(WcfUserDefinedField update, DbConnection dbConnection, bool useDbIdentity)
        {
            var errors = new List<ValidationError>();
            // A deletion returns the empty list at once, so none of the checks below touch the
            // database for it.
            if (update.Delete)
            {
                return errors;
            }
            ValidationHelper.CheckNotBlank(errors, update.NameText?.ToString(), update.ID, FieldTypes.Name);
            // Loads the stored field with the same ID; when none is found the update is a new
            // field, and any table and data type are accepted.
            var previous = new WcfUserDefinedFieldGetter(dbConnection).GetByPrimaryKey(update.ID);
            // Changing TargetTable or DataType of a stored field is a BusinessRule error carrying
            // the requested value; sending both changed gives two errors.
            if (previous != null && previous.TargetTable != update.TargetTable)
            {
                errors.Add(new ValidationError(update.ID, ValidationErrorTypes.BusinessRule, FieldTypes.TargetTable, update.TargetTable.ToString()));
            }
            if (previous != null && previous.DataType != update.DataType)
            {
                errors.Add(new ValidationError(update.ID, ValidationErrorTypes.BusinessRule, FieldTypes.DataType, update.DataType.ToString()));
            }
            return errors;
        }
    }

    public static class WcfShiftValidator
    {
        /// <summary>
        /// A shift kept has a name; on the service no other shift has it (a local copy gives way instead)
        /// </summary>
        public static List<ValidationError> Validate(WcfShift update, DbConnection dbConnection, bool useDbIdentity)
        {
            var errors = new List<ValidationError>();
            if (update.Delete)
            {
                return errors;
            }
            ValidationHelper.CheckNotBlank(errors, update.Name, update.Id, FieldTypes.Name);
            // Only with useDbIdentity is the name compared against the Shifts table; otherwise a
            // duplicate name passes here.
            if (useDbIdentity)
            {
                ValidationHelper.CheckUnique(errors, dbConnection, "Shifts", "Name", update.Name, update.Id, FieldTypes.Name);
            }
            return errors;
        }
    }

    public static class WcfStatusTypeValidator
    {
        /// <summary>
        /// Only an existing status changes; it keeps a name and a colour written #RRGGBB
        /// </summary>
        public static List<ValidationError> Validate(WcfStatusType update, DbConnection dbConnection, bool useDbIdentity)
        {
            var errors = new List<ValidationError>();
            // The Id is both the record looked up in StatusTypes and the id the error is filed
            // under, so an update for an unknown Id fails and no path here creates a status.
            ValidationHelper.CheckExists(errors, dbConnection, "StatusTypes", update.Id, update.Id, FieldTypes.GeneralMember);
            ValidationHelper.CheckNotBlank(errors, update.NameText?.ToString(), update.Id, FieldTypes.Name);
            // The pattern needs a hash and exactly six hex digits of either case: "#1a2B3c"
            // passes, while "#FFF", "FF0000" and "#1234567" fail; a null colour fails too and is
            // reported as an empty string.
            if (update.Background == null || !Regex.IsMatch(update.Background, "^#[0-9A-Fa-f]{6}$"))
            {
                errors.Add(new ValidationError(update.Id, ValidationErrorTypes.InvalidFormat, FieldTypes.Background, update.Background ?? string.Empty));
            }
            return errors;
        }
    }

    public static class WcfLocalFileServerValidator
    {
        /// <summary>
        /// A server kept has a path
        /// </summary>
        public static List<ValidationError> Validate(WcfLocalFileServer update, DbConnection dbConnection, bool isServiceDb)
        {
            var errors = new List<ValidationError>();
            // The path is checked only for a server that is kept; a deletion gets an empty list.
            if (!update.Delete)
            {
                ValidationHelper.CheckNotBlank(errors, update.ServerPath, update.Id, FieldTypes.FileServerPath);
            }
            return errors;
        }
    }

    public static class WcfWhiteListUpdateValidator
    {
        /// <summary>
        /// Inclusive limit: a work order of exactly 50 characters passes, 51 fails.
        /// </summary>
        public const int MAX_WORK_ORDER_LENGTH = 50;

        /// <summary>
        /// A list of work orders, each given, at most 50 long, and listed once (case aside)
        /// </summary>
        public static List<ValidationError> Validate(WcfWorkOrderWhiteListUpdate update)
        {
            var errors = new List<ValidationError>();
            // A missing update or list yields one InvalidData error filed under 0 and stops, since
            // there are no entries to index.
            if (update?.WhiteList == null)
            {
                errors.Add(new ValidationError(0, ValidationErrorTypes.InvalidData, FieldTypes.WorkOrder, string.Empty));
                return errors;
            }
            for (int i = 0; i < update.WhiteList.Count; i++)
            {
                var workOrder = update.WhiteList[i];
                // Errors for an entry are filed under its position i in the list rather than a
                // record id.
                ValidationHelper.CheckNotBlank(errors, workOrder, i, FieldTypes.WorkOrder);
                // For a null entry the lifted comparison is false, so no length error is added.
                if (workOrder?.Length > MAX_WORK_ORDER_LENGTH)
                {
                    errors.Add(new ValidationError(i, ValidationErrorTypes.IllegalValue, FieldTypes.WorkOrder, workOrder));
                }
                // Each entry is compared only with those before it, ignoring case, so the first
                // copy passes and every later one is flagged: ["A1", "a1", "A1"] gives NotUnique
                // at 1 and 2. Two null entries also match each other here.
                if (update.WhiteList.Take(i).Any(w => string.Equals(w, workOrder, System.StringComparison.OrdinalIgnoreCase)))
                {
                    errors.Add(new ValidationError(i, ValidationErrorTypes.NotUnique, FieldTypes.WorkOrder, workOrder));
                }
            }
            return errors;
        }
    }

    public static class WcfCustomizationUpdateValidator
    {
        /// <summary>
        /// A customization kept has a name and data; its owner and the employee or location it is the default of exist
        /// </summary>
        public static List<ValidationError> Validate(WcfCustomizationUpdate update, DbConnection dbConnection, bool useDbIdentity)
        {
            var errors = new List<ValidationError>();
            var customization = update.Customization;
            // A missing customization gives one InvalidData error filed under 0; this is checked
            // before Delete, so even a deletion needs the object.
            if (customization == null)
            {
                errors.Add(new ValidationError(0, ValidationErrorTypes.InvalidData, FieldTypes.ObjectId, string.Empty));
                return errors;
            }
            // With the object present, a deletion skips every remaining check.
            if (update.Delete)
            {
                return errors;
            }
            ValidationHelper.CheckNotBlank(errors, customization.Name, customization.ID, FieldTypes.Name);
            ValidationHelper.CheckNotBlank(errors, customization.SerializedData, customization.ID, FieldTypes.GeneralMember);
            // The owner comes from the customization, while the employee and location come from
            // the update itself; all three are filed under the customization's ID.
            ValidationHelper.CheckExists(errors, dbConnection, "Employees", customization.OwnerId, customization.ID, FieldTypes.Employee);
            ValidationHelper.CheckExists(errors, dbConnection, "Employees", update.EmployeeId, customization.ID, FieldTypes.Employee);
            ValidationHelper.CheckExists(errors, dbConnection, "Locations", update.LocationId, customization.ID, FieldTypes.LocationId);
            return errors;
        }
    }

    public static class WcfGroupUpdateValidator
    {
        /// <summary>
        /// Name given, home location known, members known; on the service no other group has the name
        /// </summary>
        public static List<ValidationError> Validate(WcfGroupUpdate update, DbConnection dbConnection, bool isServiceDb)
        {
            var errors = new List<ValidationError>();
            var group = update.Group;
            // A missing group gives one InvalidData error filed under 0 and stops.
            if (group == null)
            {
                errors.Add(new ValidationError(0, ValidationErrorTypes.InvalidData, FieldTypes.ObjectId, string.Empty));
                return errors;
            }
            ValidationHelper.CheckNotBlank(errors, group.Name, group.Id, FieldTypes.Name);
            ValidationHelper.CheckExists(errors, dbConnection, "Locations", group.HomeLocationId, group.Id, FieldTypes.HomeLocation);
            // A null member list counts as empty; each member id is checked in its own call, all
            // filed under the group's Id.
            foreach (var employeeId in update.Employees ?? new List<int>())
            {
                ValidationHelper.CheckExists(errors, dbConnection, "Employees", employeeId, group.Id, FieldTypes.Employee);
            }
            // A Groups name clash is looked for only on the service database.
            if (isServiceDb)
            {
                ValidationHelper.CheckUnique(errors, dbConnection, "Groups", "Name", group.Name, group.Id, FieldTypes.Name);
            }
            return errors;
        }
    }
}
