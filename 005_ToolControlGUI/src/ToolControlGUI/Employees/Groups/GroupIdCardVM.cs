/*
 * Gives the group editor its ID-card header: the group's display name, an empty sub-name and a
 * shared group image from the application resources. ChangeSelection loads the group from the
 * database by id, while CreateNew sets a blank WcfGroup.
 */
using System.Data.Common;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupIdCardVM : AbstractIdCard
    {
        /***************************      Member Variables      *************************************/
        private WcfGroup mGroup;

        /***************************       Properties           *************************************/
        public WcfGroup Group
        {
            get => mGroup;
            set
            {
                mGroup = value;
                OnPropertyChanged(nameof(Group));
            }
        }

        public override string DisplayName => Group?.DisplayName;

        public override string SubName => string.Empty;




        /***************************       Constructor        *************************************/
        public GroupIdCardVM(IDisplayManagerInfo info)
            : base(info)
        {
        }

        /***************************        Functions         *************************************/
        protected override ImageSource GetImage()
        {
            var img = Application.Current.FindResource("Group_Image") as BitmapImage;
            // A frozen image can be used from threads other than the one that created it.
            img.Freeze();
            return img;
        }

        protected override ImageSource GetMiniImage()
        {
            return Application.Current.FindResource("Group_Image") as BitmapImage;
        }

        protected override void ChangeSelection(int id)
        {
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                // Assigning through Group raises its change notification; a missing id leaves
                // Group null, and DisplayName is then null.
                Group = new WcfGroupGetter(con).GetByPrimaryKey(id);
            }
        }

        protected override void CreateNew(int homeLocationId)
        {
            // The home location id is not used; the blank group only clears the card.
            Group = new WcfGroup();
        }



    }
}
