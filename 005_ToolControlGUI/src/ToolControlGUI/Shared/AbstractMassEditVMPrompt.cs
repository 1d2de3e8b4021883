/*
 * Part of the mass edit view model: builds the confirmation text for a set of updates and opens
 * the confirm dialog.
 */
using System.Collections.Generic;
using System.Linq;
using GuiShared.ViewModels;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;

namespace ToolControlGUI.Shared
{
    public abstract partial class AbstractMassEditVM<T_REQUEST>
    {
        /// <summary>Asks the user to confirm the edit, naming the items that cannot be changed and why</summary>
        protected virtual void PromptUserToConfirmOperation(List<IMassEditItem> updates)
        {
            string prompt = GetUserPromptToConfirm();
            if (mHasUnsupportedUpdate)
            {
                // The total counts both kinds of item, so 8 changeable and 2 prohibited items give
                // (2/10).
                prompt += $"\n\n{GUIStrings.ChangeProhibited} ({mUnsupportedItemCount}/{mItemCount + mUnsupportedItemCount})";
                // One line per error type, showing how many items hit it.
                foreach (var errorTypeGroup in updates.Where(u => u.IsUnsupportedRequest).GroupBy(u => u.ErrorType))
                {
                    prompt += $"\n{errorTypeGroup.Count()}: {errorTypeGroup.Key.ToReasonString()}";
                }
            }

            // Either answer goes to OnUserConfirmResponse with the same updates.
            new DialogOverlayVM(prompt, Info, accepted => OnUserConfirmResponse(accepted, updates), GUIStrings.Confirm, GUIStrings.Cancel).Launch();
        }
    }
}
