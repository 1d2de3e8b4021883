/*
 * Checks tags, personal tools and verifications. TagValidator holds the shared tag rule: a length
 * check, then one database lookup of the tag, with a predicate from the caller deciding whether
 * the row found is a collision. Location and tool tag checks differ only in that predicate. The
 * other validators return a list of ValidationError that is empty when the record passes.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class TagValidator
    {
        public const int MAX_TAG_LENGTH = 256;

        /// <summary>
        /// False, with the error, when the tag is blank or too long, or when the tag it would collide with counts as a collision
        /// </summary>
        public static bool ValidateTag(string tag, int ownId, DbConnection dbConnection, Func<WcfTag, bool> isCollision, out ValidationError error)
        {
            error = null;
            // This runs before the database lookup, so a blank or overlong tag never reaches the
            // query. For example, a 257-character tag or one of only spaces is refused.
            if (string.IsNullOrWhiteSpace(tag) || tag.Length > MAX_TAG_LENGTH)
            {
                error = new ValidationError(ownId, ValidationErrorTypes.InvalidData, FieldTypes.Tag, tag ?? string.Empty);
                return false;
            }
            var existing = new TagDb(dbConnection).GetByTag(tag);
            // The predicate gets the row exactly as found, which may be null. The shown callers
            // test for null before reading it.
            if (isCollision(existing))
            {
                // The owner is picked in this order: tool, location, master tool, then tracking
                // bag, with -1 when the row has no tracking id. For example, a row with ToolID 40
                // gives (Tool, 40) even if its other ids are set.
                var (collision, ownerId) = existing.ToolID.HasValue ? (TagCollisionTypes.Tool, existing.ToolID.Value)
                    : existing.LocationID.HasValue ? (TagCollisionTypes.Location, existing.LocationID.Value)
                    : existing.MasterToolID.HasValue ? (TagCollisionTypes.MasterTool, existing.MasterToolID.Value)
                    : (TagCollisionTypes.TrackingBag, existing.TrackingID ?? -1);
                error = new ValidationError(ownId, collision, ownerId, tag);
                return false;
            }
            return true;
        }
    }

    public static class WcfPersonalToolValidator
    {
        /// <summary>
        /// A part number and a description (the columns refuse blanks); a personal tool already saved keeps its owner
        /// </summary>
        public static List<ValidationError> Validate(WcfPersonalTool tool, WcfPersonalTool previous, bool isOwnerChangeAllowed)
        {
            var errors = new List<ValidationError>();
            ValidationHelper.CheckNotBlank(errors, tool.PartNumber, tool.Id, FieldTypes.PartNumber);
            ValidationHelper.CheckNotBlank(errors, tool.Description, tool.Id, FieldTypes.Description);
            // Only a tool already saved, where previous is not null, is held to its owner; a new
            // tool may name any owner.
            if (!isOwnerChangeAllowed && previous != null && previous.OwnerId != tool.OwnerId)
            {
                errors.Add(new ValidationError(tool.Id, ValidationErrorTypes.BusinessRule, FieldTypes.Employee, tool.OwnerId.ToString(), "Cannot change the owner of a personal tool"));
            }
            return errors;
        }
    }

    public static class WcfVerificationUpdateValidator
    {
        /// <summary>
        /// A name unique among the verifications, a description, and master tools that exist
        /// </summary>
        public static List<ValidationError> Validate(WcfVerificationUpdate update, DbConnection dbConnection, bool isServiceDb)
        {
            var errors = new List<ValidationError>();
            var verification = update.Verification;
            if (update.Delete)
            {
                // A deletion is accepted without checking any field.
                return errors;
            }
            ValidationHelper.CheckNotBlank(errors, verification.Name, verification.Id, FieldTypes.Name);
            ValidationHelper.CheckNotBlank(errors, verification.Description, verification.Id, FieldTypes.Description);
            // Name uniqueness is checked only on the service database.
            if (isServiceDb)
            {
                ValidationHelper.CheckUnique(errors, dbConnection, "Verifications", "Name", verification.Name, verification.Id, FieldTypes.Name);
            }
            // Issue and return lists are checked together, with each null list treated as empty,
            // so an id present in both lists is looked up twice.
            foreach (var masterToolId in (update.MasterToolIdsForIssue ?? new int[0]).Concat(update.MasterToolIdsForReturn ?? new int[0]))
            {
                ValidationHelper.CheckExists(errors, dbConnection, "MasterTools", masterToolId, verification.Id, FieldTypes.MasterToolId);
            }
            return errors;
        }
    }
}
