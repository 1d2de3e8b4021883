/*
 * Edits objects that consist only of a name. The name part is a CustomTextInfoEditorVM registered
 * as a child editor, and it fetches the text through the subclass's GetCustomText. New items and
 * new selections are always placed at the root event-log location.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    //  The editor of an object that is only a name (units, maintenance types): kept at the root location
    public abstract class BaseObjectMainEditor : AbstractMainEditorVM
    {
        protected BaseObjectMainEditor(IDisplayManagerInfo info, Permissions editPermission)
            : base(info)
        {
            // GetCustomText is passed as a delegate, so the subclass override runs only later,
            // when the child editor loads a selection.
            InfoEditor = new CustomTextInfoEditorVM(info, GetCustomText, editPermission);
            AddChildEditor(InfoEditor);
        }

        public CustomTextInfoEditorVM InfoEditor { get; }

        protected abstract WcfCustomText GetCustomText(int id);

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            return EventLog.ROOT_LOCATION_ID;
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            CreateNewItem(EventLog.ROOT_LOCATION_ID, previouslySelectedItemId);
            OnCreateNewResult?.Invoke(true);
        }
    }
}
