/*
 * Fills the inherited tool ID card from a master tool record: on each selection change it opens a
 * connection, loads the master tool by primary key, copies its properties into the card, and
 * clears the displayed image.
 */
using ToolControlGUI.Tools;
using GuiShared;

namespace ToolControlGUI.MasterTools
{
    public class MasterToolIdCardVM : ToolIdCardVM
    {
        public MasterToolIdCardVM(IDisplayManagerInfo info)
            : base(info)
        {
        }

        protected override void ChangeSelection(int id)
        {
            using (var con = ToolControl.Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                mMasterTool = new ToolControl.Database.Getters.WcfMasterToolGetter(con, mInfo.UserDefinedFieldCache)
                    .GetByPrimaryKey(id);
                LoadPropertiesFromMaster();
            }
            DisplayImage = null;
        }
        
    }
}
