/*
 * Checks location, location update and profile records before they are saved, and each method
 * returns a list of ValidationError that is empty when the record passes.
 * WcfLocationUpdateValidator first loads the stored location. It then runs WcfLocationValidator on
 * the new one and adds its parent and quantity monitor checks to that same list, so errors from
 * every step reach the caller together. All lookups go through ValidationHelper and the getters,
 * on the DbConnection the caller passes in.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class WcfLocationValidator
    {
        /// <summary>
        /// Name given, customer id held by no other location, the top location stays active
        /// </summary>
        public static List<ValidationError> Validate(WcfLocation location, WcfLocation previous, DbConnection dbConnection, bool isServiceDb)
        {
            var errors = new List<ValidationError>();
            ValidationHelper.CheckNotBlank(errors, location.Name, location.Id, FieldTypes.Name);
            // The location's own id goes to the helper with the customer id, so the location's own
            // row is not counted as another holder of the value.
            ValidationHelper.CheckUnique(errors, dbConnection, "Locations", "CustomerID", location.CustomerId, location.Id, FieldTypes.CustomerId);
            if (location.IsProtectedLocation() && location.Deactivated)
            {
                // A protected location that is marked deactivated is refused. The error value is
                // the location's name, or empty text when the name is null.
                errors.Add(new ValidationError(location.Id, ValidationErrorTypes.BusinessRule, FieldTypes.Deactivated, location.Name ?? string.Empty));
            }
            return errors;
        }

        /// <summary>
        /// A tag that fits and that nothing but the location holds
        /// </summary>
        public static bool ValidateTag(string tag, int locationId, DbConnection dbConnection, out ValidationError error)
        {
            // A stored tag counts as a collision only when it exists and its LocationID differs
            // from this location. A tag already held by this location passes. A tag held by a tool
            // row, whose LocationID is null, fails.
            return TagValidator.ValidateTag(tag, locationId, dbConnection, existing => existing != null && existing.LocationID != locationId, out error);
        }
    }

    public static class WcfLocationUpdateValidator
    {
        /// <summary>
        /// The location itself, an existing parent that is not below it, and sound quantity monitors
        /// </summary>
        public static List<ValidationError> Validate(WcfLocationUpdate update, DbConnection dbConnection, bool isServiceDb, bool isDevice)
        {
            // This is null when the location is not stored yet, and then the circular parent check
            // below is skipped.
            var previous = new Getters.WcfLocationGetter(dbConnection).GetByPrimaryKey(update.Location.Id);
            var errors = WcfLocationValidator.Validate(update.Location, previous, dbConnection, isServiceDb);
            // Parent checks run only when a parent is given and only on the service database.
            // Without a ParentId the existing parent is not checked here.
            if (update.ParentId.HasValue && isServiceDb)
            {
                ValidationHelper.CheckExists(errors, dbConnection, "Locations", update.ParentId, update.Location.Id, FieldTypes.ParentId);
                // The short-circuit && means the tree is only queried for a location that already
                // exists.
                if (previous != null && new Update.LocationTreeDb(dbConnection).IsNewParentCircularReference(update.Location.Id, update.ParentId.Value))
                {
                    errors.Add(new ValidationError(update.Location.Id, ValidationErrorTypes.BusinessRule, FieldTypes.ParentId, update.ParentId.Value.ToString()));
                }
            }
            if (update.ToolQuantityMonitors != null)
            {
                errors.AddRange(update.ToolQuantityMonitors.Validate());
            }
            return errors;
        }
    }

    public static class WcfProfileValidator
    {
        /// <summary>
        /// Name given and held by no other active profile
        /// </summary>
        public static List<ValidationError> Validate(WcfProfile profile, DbConnection dbConnection, bool useDbIdentity)
        {
            var errors = new List<ValidationError>();
            if (profile.Delete)
            {
                // A profile marked for deletion is not checked at all, so a blank or duplicate
                // name never blocks a delete.
                return errors;
            }
            ValidationHelper.CheckNotBlank(errors, profile.Name, profile.Id, FieldTypes.Name);
            if (useDbIdentity)
            {
                // Name uniqueness is checked only when useDbIdentity is set, with
                // ReplacementProfileId IS NULL passed to the helper as the extra condition.
                ValidationHelper.CheckUnique(errors, dbConnection, "Profiles", "Name", profile.Name, profile.Id, FieldTypes.Name, extraCondition: "ReplacementProfileId IS NULL");
            }
            return errors;
        }
    }
}
