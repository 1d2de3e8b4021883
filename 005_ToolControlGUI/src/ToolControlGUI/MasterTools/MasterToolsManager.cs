/*
 * Sets up the shared list-and-editor manager for master tools. The config supplies the editor, two
 * filter choices and the add right, and the overrides read master tools from the database. Updates
 * published as MasterToolUpdateEvent refresh the listed items, and Dispose removes that
 * subscription.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common.EventAggregator.Events;
using GuiShared.Events;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    //  The master tool list with its editor; readOnly shows the editor without edits (as a picker does). A saved master tool
    //  comes back as MasterToolUpdateEvent, which names the master tools changed
    public class MasterToolsManager : BaseDisplayManager
    {
        /// <summary>
        /// The editor's flag is the inverse of readOnly, so the default gives an editable editor.
        /// </summary>
        public MasterToolsManager(IDisplayManagerInfo info, bool readOnly = false)
            : base(info,
                  new AdminDisplayManagerConfig
                  {
                      DetailsControl = new MasterToolMainEditorVM(info, !readOnly),
                      FilterChoices = new List<string> { GUIStrings.PartNumber, GUIStrings.Description },
                      AddPermission = Permissions.MasterToolsEdit,
                  },
                  ConditionLocations.MasterToolsManagerAdd,
                  ConditionLocations.MasterToolsManagerSave,
                  ConditionLocations.MasterToolsManagerDelete,
                  ConditionLocations.MasterToolsManagerSelection,
                  ConditionLocations.MasterToolsManagerCancel,
                  ConditionLocations.MasterToolsManagerRefresh)
        {
            // The handler is asked to run on the UI thread.
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolsUpdated, ThreadOption.UIThread);
        }

        private void OnMasterToolsUpdated((List<int> MasterToolIds, List<int> ToolIds) update)
        {
            // Each updated master tool id is refreshed by OnItemUpdated in the order given.
            update.MasterToolIds.ForEach(OnItemUpdated);
        }

        protected override string FilterValue(IScreenObject item)
        {
            // Only the Description choice filters on Description; the Part Number choice, or any
            // other, filters on DisplayName.
            return mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Description) ? ((WcfMasterTool)item).Description : item.DisplayName;
        }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // Both reads pass the user-defined field cache, so listed items and single reloaded
            // items are built alike.
            return new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetAll().Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            return new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetByPrimaryKey(itemId);
        }

        public override void Dispose()
        {
            // Unsubscribing before base disposal means this manager stops getting updates once
            // disposed.
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolsUpdated);
            base.Dispose();
        }
    }
}
