/*
 * Edits one audit type through a single info child editor. Saving wraps that editor's data in an
 * audit type update for the GUI updater, and delete or restore is refused. Every new selection and
 * every new item is placed at the root location id, so an audit type never needs a parent location
 * to be chosen.
 */
using System;
using GuiShared.GuiUpdaters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.AuditTypes
{
    //  The editor of an audit type; audit types are kept at the root location and are not deleted
    public class AuditTypesMainEditorVM : AbstractMainEditorVM
    {
        public AuditTypeInfoEditorVM InfoEditor { get; }

        public AuditTypesMainEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            InfoEditor = new AuditTypeInfoEditorVM(info);
            AddChildEditor(InfoEditor);
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            callback(new AuditTypeGuiUpdater(new WcfAuditTypeUpdate { AuditType = InfoEditor.GetUpdate() }));
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            // Audit types are never deleted or restored, so this path has no update to build and
            // throws instead.
            throw new NotSupportedException();
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            return EventLog.ROOT_LOCATION_ID;
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            CreateNewItem(EventLog.ROOT_LOCATION_ID, previouslySelectedItemId);
            // No home location has to be picked for an audit type, so creation is reported as
            // successful straight away.
            OnCreateNewResult(true);
        }
    }
}
