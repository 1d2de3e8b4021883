/*
 * Lists the quantity monitors for one master tool, taken from DbSyncer for the current location.
 * The selected master tool id is kept in mSelectedId, with -1 while a new item is being made, and
 * the add command is enabled only for a real id. The picker's callback carries the id that was
 * current when the picker opened.
 */
using System.Collections.Generic;
using GuiShared.ServiceInterface;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    /// <summary>
    /// The quantity monitors of the selected master tool at the current location and the locations under it, as the service holds them
    /// </summary>
    public class MasterToolQuantityMonitorEditorVM : AbstractToolQuantityMonitorEditorVM
    {
        public MasterToolQuantityMonitorEditorVM(IDisplayManagerInfo info) : base(info)
        {
        }

        public override bool ShowMasterToolColumns => false;

        public override void ChangeSelection(int id, bool[] permissions)
        {
            // The id is stored before the base runs its selection logic.
            mSelectedId = id;
            base.ChangeSelection(id, permissions);
        }

        public override void CreateNew(int locationId, bool[] permissions)
        {
            // -1 marks that no saved master tool is selected, which disables the add command.
            mSelectedId = -1;
            base.CreateNew(locationId, permissions);
        }

        protected override List<WcfToolQuantityMonitor> GetItems(int id)
        {
            return new DbSyncer(mInfo).SyncToolQuantityMonitors(mInfo.CurrentLocation.Id, id);
        }

        protected override bool AddCommandCanExecute()
        {
            // False while the editor is hidden, and false while the id is -1.
            return Show && mSelectedId >= 0;
        }

        protected override void AddCommandExecute()
        {
            // The id is copied into a local so that the picker's callback still uses this master
            // tool if the selection changes while the picker is open.
            int masterToolId = mSelectedId;
            new ToolQuantityMonitorLocationPickerVM(mInfo, null, location => OnNewSelectionPicked(location?.Id, masterToolId)).Launch();
        }
    }
}
