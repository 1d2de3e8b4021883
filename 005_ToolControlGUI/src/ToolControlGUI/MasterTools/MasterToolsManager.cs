using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.MasterTools
{
    //  The master tool list with its editor; readOnly shows the editor without edits (as a picker does)
    public class MasterToolsManager : BaseDisplayManager
    {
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
        }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            return new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetAll().Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            return new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetByPrimaryKey(itemId);
        }
    }
}
