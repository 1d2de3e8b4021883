/*
 * Checks the tools being placed in a kit before they are saved. A non-kit parent is refused
 * outright; otherwise each child is checked against the database through a tool getter and a kit
 * getter. Both getters are created once and reused for every child. All errors are filed under the
 * parent tool's ID.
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
    public static class WcfToolsParentChildValidator
    {
        /// <summary>
        /// The tools of a kit: the parent is a kit, each child an active tool other than the parent and in no other kit
        /// </summary>
        public static List<ValidationError> Validate(this WcfToolsParentChild[] kitTools, WcfTool parentTool, IssueBehavior issueBehavior, DbConnection dbConnection,
            IUserDefinedFieldCacheProvider udfCache)
        {
            var errors = new List<ValidationError>();
            if (issueBehavior != IssueBehavior.Kit)
            {
                errors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.BusinessRule, FieldTypes.IssueBehavior, issueBehavior.ToString(), "Only a kit holds tools"));
                // Returns at once, so the children of a non-kit parent are never looked at.
                return errors;
            }
            var toolGetter = new WcfToolGetter(dbConnection);
            var kitGetter = new WcfToolsParentChildGetter(dbConnection);
            // ChildId is nullable, and the lifted > comparison is false for null. Entries without
            // a child, or with a zero or negative id, are therefore skipped.
            foreach (var kitTool in kitTools.Where(k => k.ChildId > 0))
            {
                var child = toolGetter.GetByPrimaryKey(kitTool.ChildId.Value);
                // The else-if chain gives at most one error per child. The self check comes first,
                // then missing or deactivated, then membership of another kit.
                if (kitTool.ChildId == parentTool.ID)
                {
                    errors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.IllegalValue, FieldTypes.ChildId, kitTool.ChildId.ToString(), "A kit cannot hold itself"));
                }
                else if (child == null || child.Deactivated)
                {
                    errors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.ExpectedRecordNotFound, FieldTypes.ChildId, kitTool.ChildId.ToString()));
                }
                else if (kitGetter.GetByPrimaryKey(kitTool.ChildId.Value) is WcfToolsParentChild other && other.ParentId != parentTool.ID)
                {
                    // The kit record stored for this child names a different parent; a child
                    // already in this same kit passes the test above. The other parent's id is
                    // carried in the error.
                    errors.Add(new ValidationError(parentTool.ID, FieldTypes.ChildId, other.ParentId, kitTool.ChildId.ToString(), "Tool is in another kit"));
                }
            }
            return errors;
        }

        /// <summary>
        /// The error given when the child picked for a kit has an issue behavior a kit cannot hold
        /// </summary>
        public static ValidationError CreateIssueBehaviorValidationError(int parentId, int childId, IssueBehavior issueBehavior)
        {
            // Files the error under the parent id, with the child id only in the message text.
            return new ValidationError(parentId, ValidationErrorTypes.BusinessRule, FieldTypes.IssueBehavior, issueBehavior.ToString(),
                $"Master tool {childId} cannot be in a kit");
        }
    }
}
