/*
 * Checks a master tool update and the move of a tool to another master tool, and each check
 * returns a list of ValidationError that is empty when the change may go ahead. The update check
 * loads the stored master tool first, because both the issue-behavior rule and the kit template
 * rule compare against it. Every field check, reference lookup and kit template entry then adds to
 * one list, so the caller sees all problems at once. The move check loads the tool and both master
 * tools and compares their issue behaviors.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class WcfMasterToolUpdateValidator
    {
        /// <summary>
        /// The master tool's fields and references, the issue behavior kept once it has tools, the maintenance types and
        /// certifications it names, and a kit template only for a kit, of other master tools, each once
        /// </summary>
        public static List<ValidationError> Validate(WcfMasterToolUpdate update, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, bool isServiceDb)
        {
            var errors = new List<ValidationError>();
            var id = update.Id;
            // This is null for a master tool that is not stored yet. The issue-behavior lock below
            // then never applies, and the kit template rule uses only the update's behavior.
            var previous = new WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(id);
            var masterTool = update.MasterTool;
            // Field checks run only when the update carries master tool fields. Maintenances,
            // certifications and the kit template are checked either way.
            if (masterTool != null)
            {
                ValidationHelper.CheckNotBlank(errors, masterTool.PartNumber, id, FieldTypes.PartNumber);
                ValidationHelper.CheckNotBlank(errors, masterTool.Description, id, FieldTypes.Description);
                if (masterTool.DefaultTolerance < WcfPocketValidator.MIN_TOLERANCE || masterTool.DefaultTolerance > WcfPocketValidator.MAX_TOLERANCE)
                {
                    errors.Add(new ValidationError(id, ValidationErrorTypes.IllegalValue, FieldTypes.Tolerance, masterTool.DefaultTolerance.ToString()));
                }
                ValidationHelper.CheckExists(errors, dbConnection, "Units", masterTool.IssueUnit, id, FieldTypes.GeneralMember);
                ValidationHelper.CheckExists(errors, dbConnection, "Verifications", masterTool.IssueVerify, id, FieldTypes.GeneralMember);
                ValidationHelper.CheckExists(errors, dbConnection, "Verifications", masterTool.ReturnVerify, id, FieldTypes.GeneralMember);
                // The query for active tools runs only when the behavior actually changes, because
                // && stops at the first false test. For example, a change to Kit on a master tool
                // with active tools gives this error, and the same change with none passes.
                if (previous != null && previous.IssueBehavior != masterTool.IssueBehavior && new Update.ToolsDb(dbConnection, false).GetActiveIdForMasterToolId(id).Count > 0)
                {
                    errors.Add(new ValidationError(id, ValidationErrorTypes.BusinessRule, FieldTypes.IssueBehavior, masterTool.IssueBehavior.ToString(),
                        "Cannot change the issue behavior of a master tool with tools"));
                }
            }
            // A null list is treated as empty, so an update without maintenances adds no errors
            // here.
            foreach (var maintenance in update.MasterMaintenances ?? new WcfMasterMaintenance[0])
            {
                ValidationHelper.CheckExists(errors, dbConnection, "MaintenanceTypes", maintenance.MaintenanceTypeId, id, FieldTypes.GeneralMember);
            }
            foreach (var certificationId in update.Certifications ?? new int[0])
            {
                ValidationHelper.CheckExists(errors, dbConnection, "Certifications", certificationId, id, FieldTypes.GeneralMember);
            }
            if (update.KitTemplate?.Length > 0)
            {
                // The behavior in the update wins, and when the update has no master tool fields
                // the stored one is used. If neither exists the nullable is null, which is not
                // Kit, so the template is refused and the error value is empty text.
                if ((masterTool?.IssueBehavior ?? previous?.IssueBehavior) != IssueBehavior.Kit)
                {
                    errors.Add(new ValidationError(id, ValidationErrorTypes.BusinessRule, FieldTypes.IssueBehavior, (masterTool?.IssueBehavior ?? previous?.IssueBehavior).ToString(),
                        "Only a kit has a kit template"));
                }
                foreach (var kitTool in update.KitTemplate)
                {
                    // Each entry is checked fully with no early exit, so one bad entry can add
                    // several errors and later entries are still checked.
                    if (kitTool.ChildId == id)
                    {
                        errors.Add(new ValidationError(id, ValidationErrorTypes.IllegalValue, FieldTypes.ChildId, kitTool.ChildId.ToString(), "A kit cannot hold itself"));
                    }
                    ValidationHelper.CheckExists(errors, dbConnection, "MasterTools", kitTool.ChildId, id, FieldTypes.ChildId);
                    ValidationHelper.CheckExists(errors, dbConnection, "LocationGenerics", kitTool.LocationGenericsId, id, FieldTypes.ObjectId);
                    if (kitTool.MinQuantity <= 0)
                    {
                        errors.Add(new ValidationError(id, ValidationErrorTypes.IllegalValue, FieldTypes.MinQuantity, kitTool.MinQuantity.ToString()));
                    }
                }
                // Two entries are duplicates only when both the child and the generic location
                // match. For example, child 12 at generic location 3 listed twice gives one
                // NotUnique error for 12, while child 12 at generic locations 3 and 4 passes.
                foreach (var duplicate in update.KitTemplate.GroupBy(k => (k.ChildId, k.LocationGenericsId)).Where(g => g.Count() > 1))
                {
                    errors.Add(new ValidationError(id, ValidationErrorTypes.NotUnique, FieldTypes.ChildId, duplicate.Key.ChildId.ToString()));
                }
            }
            return errors;
        }
    }

    public static class ToolInstanceMasterToolUpdateValidator
    {
        /// <summary>
        /// An active tool moving to another active master tool of the same kind (durable or stock, kit or not)
        /// </summary>
        public static List<ValidationError> Validate(int toolId, int newMasterToolId, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache)
        {
            var errors = new List<ValidationError>();
            var tool = new WcfToolGetter(dbConnection).GetByPrimaryKey(toolId);
            var masterToolGetter = new WcfMasterToolGetter(dbConnection, udfCache);
            var newMasterTool = masterToolGetter.GetByPrimaryKey(newMasterToolId);
            // A missing tool and a deactivated tool are reported the same way, as an expected
            // record not found.
            if (tool == null || tool.Deactivated)
            {
                errors.Add(new ValidationError(toolId, ValidationErrorTypes.ExpectedRecordNotFound, FieldTypes.ToolId, toolId.ToString()));
            }
            if (newMasterTool == null || newMasterTool.Deactivated)
            {
                errors.Add(new ValidationError(toolId, ValidationErrorTypes.ExpectedRecordNotFound, FieldTypes.MasterToolId, newMasterToolId.ToString()));
            }
            // This runs only when both records were found, so tool and newMasterTool are not null
            // from here on.
            if (errors.Count == 0)
            {
                var oldBehavior = masterToolGetter.GetByPrimaryKey(tool.MasterToolID).IssueBehavior;
                // Either of two tests refuses the move: durability must match, and being a kit
                // must match. For example, moving a tool from a Kit master tool to a non-kit one
                // fails the second test whatever the durability.
                if (oldBehavior.IsDurable() != newMasterTool.IssueBehavior.IsDurable() || (oldBehavior == IssueBehavior.Kit) != (newMasterTool.IssueBehavior == IssueBehavior.Kit))
                {
                    errors.Add(new ValidationError(toolId, ValidationErrorTypes.BusinessRule, FieldTypes.IssueBehavior, newMasterTool.IssueBehavior.ToString(),
                        $"Cannot move a {oldBehavior} tool to a {newMasterTool.IssueBehavior} master tool"));
                }
            }
            return errors;
        }
    }
}
