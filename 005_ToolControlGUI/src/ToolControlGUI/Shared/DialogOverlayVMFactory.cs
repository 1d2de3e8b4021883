using System;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared
{
    public enum DialogOverlayOptions
    {
        SaveChangesPrompt,
    }

    //  The yes/no questions screens ask in several places; SaveChangesPrompt answers true to drop the unsaved changes
    public static class DialogOverlayVMFactory
    {
        public static DialogOverlayVM Create(DialogOverlayOptions option, IDisplayManagerBase info, Action<bool> callback)
        {
            switch (option)
            {
                case DialogOverlayOptions.SaveChangesPrompt:
                    return new DialogOverlayVM(GUIStrings.UnsavedChangesWarning, info, callback, GUIStrings.DiscardChanges, GUIStrings.Cancel);
            }
            throw new NotSupportedException(option.ToString());
        }
    }
}
