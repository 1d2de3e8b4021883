/*
 * Builds an error overlay from a ConditionInfo, a validation exception, a ToolControlException or
 * a plain message, and logs each shown error as an error entry. The exception constructors reduce
 * to the ConditionInfo constructor, which uses the condition's short display text unless a message
 * is given.
 */
using System;
using System.Linq;
using Common;
using ToolControlSystem;

namespace GuiShared.ViewModels
{
    //  An error for the user: the condition's text (or the message given), with its details
    public class ErrorMessageOverlayVM : MessageOverlayVM
    {
        /// <summary>
        /// A null timeoutSeconds becomes 0 before it reaches MessageOverlayVM.
        /// </summary>
        public ErrorMessageOverlayVM(ConditionInfo condition, IDisplayManagerBase info, Action callback = null, string message = null, int? timeoutSeconds = 0)
            : base(message ?? condition.ShortDisplay, info, callback, timeoutSeconds ?? 0)
        {
            Condition = condition;
            Details = condition.Details;
            Log.Write(Log.Type.Error, $"Error shown: {condition.DevInfo()}");
        }

        //  A validation failure: each error's display text as the details
        public ErrorMessageOverlayVM(ToolControlValidationException exception, IDisplayManagerBase info, Action callback = null)
            : this(new ConditionInfo(exception.Condition.Condition, exception.Condition.Location,
                string.Join(Environment.NewLine, exception.ValidationErrors.Select(ve => ve.ToDisplayString()))), info, callback)
        {
        }

        /// <summary>
        /// Shows the exception's condition as it is, with that condition's details.
        /// </summary>
        public ErrorMessageOverlayVM(ToolControlException exception, IDisplayManagerBase info, Action callback = null)
            : this(exception.Condition, info, callback)
        {
        }

        /// <summary>
        /// Condition stays null on this path, and Details is whatever the caller passes.
        /// </summary>
        public ErrorMessageOverlayVM(string message, IDisplayManagerBase info, Action callback = null, string details = null)
            : base(message, info, callback)
        {
            Details = details;
            Log.Write(Log.Type.Error, $"Error shown: {message} {details}");
        }

        public ConditionInfo Condition { get; }
        public string Details { get; }
    }
}
