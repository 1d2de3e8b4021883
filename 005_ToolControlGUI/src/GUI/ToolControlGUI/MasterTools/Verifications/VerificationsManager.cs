/*
 * Admin list screen for verifications, built on the shared display manager. The config supplies
 * the verification editor, a single name filter, the verification update event, the create/remove
 * permission, and a condition location for each action. The overrides supply data: the list gets
 * every verification from GetAll with no filtering by employee, and a single verification is read
 * by id.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using GuiShared.Events;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationsManager : BaseDisplayManager
    {
        public VerificationsManager(IDisplayManagerInfo info)
            : base(info,
                  new AdminDisplayManagerConfig
                  {
                      DetailsControl = new VerificationsMainEditorVM(info),
                      FilterChoices = new List<string> { GUIStrings.Name },
                      ObjectUpdateEvent = info.EventManager.GetEvent<VerificationUpdateEvent>(),
                      AddPermission = Permissions.VerificationCanCreateRemove,
                  },
                  ConditionLocations.VerificationsManagerAdd,
                  ConditionLocations.VerificationsManagerSave,
                  ConditionLocations.VerificationsManagerDelete,
                  ConditionLocations.VerificationsManagerSelection,
                  ConditionLocations.VerificationsManagerCancel,
                  ConditionLocations.VerificationsManagerRefresh)
        {
        }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            return new WcfVerificationGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            return new WcfVerificationGetter(dbConnection).GetByPrimaryKey(itemId);
        }
    }
}
