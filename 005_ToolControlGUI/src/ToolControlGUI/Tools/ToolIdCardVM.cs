/*
 * Keeps the selected master tool and shows its part number as the display name and its description
 * as the sub name, with location text as additional info. Each way of changing the selection sets
 * the master, reloads those names from it and clears the image. The selection can come from a
 * master tool, a ToolDisplay, a tool id read from the database, or a new blank master. GetImage
 * then reads the image lazily on the next request.
 */
using System.Windows.Media;
using ToolControl.Database;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    //  The card at the top of a tool screen: the master tool's part number and description, where the tool is, its image
    public class ToolIdCardVM : AbstractIdCard
    {
        /// <summary>
        /// Protected so derived cards can set the master and call LoadPropertiesFromMaster
        /// themselves.
        /// </summary>
        protected WcfMasterTool mMasterTool;
        private string mDisplayName;
        private string mSubName;
        private ImageSource mDisplayImage;

        public ToolIdCardVM(IDisplayManagerInfo info)
            : base(info)
        {
        }

        public override string DisplayName => mDisplayName;
        public override string SubName => mSubName;

        /// <summary>
        /// The master tool's image as read last; null reads it again
        /// </summary>
        public ImageSource DisplayImage
        {
            get => mDisplayImage;
            set
            {
                mDisplayImage = value;
                OnPropertyChanged(nameof(DisplayImage));
            }
        }

        /// <summary>
        /// Only this public path calls Refresh; the id and CreateNew overrides do not call it here.
        /// </summary>
        public void ChangeSelection(WcfMasterTool masterTool, string locationString)
        {
            mMasterTool = masterTool;
            LoadPropertiesFromMaster();
            AdditionalInfo = locationString;
            // Clearing the image makes the next GetImage read it for the new master.
            DisplayImage = null;
            Refresh();
        }

        public void ChangeSelection(ToolDisplay tool, string locationString)
        {
            ChangeSelection(tool?.MasterTool, locationString);
        }

        protected void LoadPropertiesFromMaster()
        {
            mDisplayName = mMasterTool?.PartNumber;
            mSubName = mMasterTool?.Description;
        }

        protected override ImageSource GetImage()
        {
            // The image is read once per selection through MasterToolImageGetter and then cached
            // in DisplayImage; with no master tool it stays null.
            if (DisplayImage == null && mMasterTool != null)
            {
                DisplayImage = new MasterToolImageGetter(mMasterTool, mInfo).ImageSource;
            }
            return DisplayImage;
        }

        /// <summary>
        /// The mini image is the same cached image.
        /// </summary>
        protected override ImageSource GetMiniImage() => GetImage();

        protected override void ChangeSelection(int id)
        {
            ToolDisplay tool;
            // A connection is opened just for this lookup; a null tool leaves the master, the
            // names and the location all null.
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                tool = new ToolDisplayGetter(con, mInfo.UserDefinedFieldCache).GetByPrimaryKey(id);
            }
            mMasterTool = tool?.MasterTool;
            LoadPropertiesFromMaster();
            AdditionalInfo = tool?.LocationInfo;
            DisplayImage = null;
        }

        protected override void CreateNew(int homeLocationId)
        {
            // A blank master tool; the home location id is not used here.
            mMasterTool = new WcfMasterTool();
            LoadPropertiesFromMaster();
            AdditionalInfo = null;
            DisplayImage = null;
        }
    }
}
