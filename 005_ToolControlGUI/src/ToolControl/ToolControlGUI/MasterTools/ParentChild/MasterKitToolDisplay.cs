using System.Data.Common;
using Common;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.ParentChild
{
    /// <summary>
    /// Data structure for binding ToolParentChild and additional data need for display
    /// </summary>
    public class MasterKitToolDisplay : NotifyPropertyChangedBase
    {
        #region Members

        private WcfMasterTool mMasterTool;
        private WcfMasterToolParentChild mKitTool;
        private string mUnits;
        private WcfLocationGeneric mLocationGeneric;

        #endregion

        #region Properties

        /// <summary>
        /// MasterTool for selected ChildId Id
        /// </summary>
        public WcfMasterTool MasterTool
        {
            get { return mMasterTool; }
            set
            {
                if (mMasterTool != value)
                {
                    mMasterTool = value;
                    OnPropertyChanged(nameof(MasterTool));
                }
            }
        }

        /// <summary>
        /// The database data structure for connecting a Master tool parent to a master tool child, together with other info
        /// </summary>
        public WcfMasterToolParentChild KitTool
        {
            get { return mKitTool; }
            set
            {
                if (mKitTool != value)
                {
                    mKitTool = value;
                    OnPropertyChanged(nameof(KitTool));
                }
            }
        }

        /// <summary>
        /// Display name of the master tool's issue unit
        /// </summary>
        public string Units
        {
            get => mUnits;
            set
            {
                if (mUnits != value)
                {
                    mUnits = value;
                    OnPropertyChanged(nameof(Units));
                }
            }
        }

        /// <summary>
        /// Slot location HME, etc
        /// </summary>
        public WcfLocationGeneric LocationGeneric 
        {
            get => mLocationGeneric; 
            set
            {
                // Unlike the other setters, this one raises the notification even when the value
                // is unchanged.
                mLocationGeneric = value;
                OnPropertyChanged(nameof(LocationGeneric));
            }
        }

        #endregion

        #region Construction and destruction

        public MasterKitToolDisplay(WcfMasterTool masterTool, WcfMasterToolParentChild kitTemplateTool, string units, 
            WcfLocationGeneric locationGeneric)
        {
            mMasterTool = masterTool;
            mKitTool = kitTemplateTool;
            mUnits = units;
            mLocationGeneric = locationGeneric;
        }

        /// <summary>
        /// Constructor for the data display structure
        /// </summary>
        /// <param name="kitTemplateTool">Kit Template tool parent child wcf data structure</param>
        /// <param name="dbConnection">Database connection</param>
        /// <param name="useChildMaster"> Which master tool relationship we care about </param>
        /// <param name="udfCache">UDF Cache provider if applicable, otherwise null</param>
        public MasterKitToolDisplay(WcfMasterToolParentChild kitTemplateTool, DbConnection dbConnection, bool useChildMaster, IUserDefinedFieldCacheProvider udfCache)
        {
            mKitTool = kitTemplateTool;
            // useChildMaster picks which end of the relationship is loaded: the child id when
            // true, the parent id when false.
            mMasterTool = new WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(useChildMaster ? kitTemplateTool.ChildId : kitTemplateTool.ParentId);
            // With no issue unit, Units stays null.
            if (mMasterTool.IssueUnit.HasValue)
            {
                mUnits = new WcfUnitGetter(dbConnection).GetByPrimaryKey(mMasterTool.IssueUnit.Value).DisplayName;
            }

            // No location id gives a null location.
            mLocationGeneric = kitTemplateTool.LocationGenericsId.HasValue ? new LocationGenericDb(dbConnection, false).GetById(kitTemplateTool.LocationGenericsId.Value) : null;
        }

        /// <summary>
        /// Constructor for the data display structure for just created item
        /// </summary>
        /// <param name="parentMasterToolId">Parent id</param>
        /// <param name="childMasterToolId">Child id</param>
        /// <param name="masterTool">The master tool for the child id</param>
        /// <param name="locationGeneric">The current location of the child item</param>
        /// <param name="dbConnectionString">Database connection string</param>
        public MasterKitToolDisplay(int parentMasterToolId, int childMasterToolId, WcfMasterTool masterTool, WcfLocationGeneric locationGeneric,
            DbConnectionStringBuilder dbConnectionString)
        {
            // A new relationship starts with a minimum quantity of 1.0 and no reload quantity. The
            // location id comes from the given location, or is null without one.
            mKitTool = new WcfMasterToolParentChild(parentMasterToolId, childMasterToolId, locationGeneric?.Id, 1.0m, null);
            mMasterTool = masterTool;
            if (masterTool.IssueUnit != null)
            {
                // This opens its own connection, and only when the master tool has an issue unit.
                using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                {
                    dbConnection.Open();
                    // A missing unit record shows the localized error text instead of a blank.
                    mUnits = new WcfUnitGetter(dbConnection).GetByPrimaryKey(masterTool.IssueUnit.Value)?.DisplayName ?? GUIStrings.Error;
                }
            }
            mLocationGeneric = locationGeneric;
        }

        #endregion
    }
}
