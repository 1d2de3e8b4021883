/*
 * Supplies the ID card view model for a work location. ChangeSelection loads the location and,
 * when an id is given, a generic from the database. It stores the work order as additional info
 * and then refreshes, so the display name, sub-name and image reflect the new state. CreateNew
 * instead resets the card to a blank record typed as a work location.
 */
using Common;
using GuiShared;
using GuiShared.IdCard;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkLocationIdCardVM : AbstractIdCard, IWorkLocationIdCard
    {
        /// <summary>
        /// Set by ChangeSelection.
        /// </summary>
        public WcfLocation Location { get; private set; }

        /// <summary>
        /// Set by ChangeSelection.
        /// </summary>
        public WcfLocationGeneric Generic { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="info">Standard Info.</param>
        public WorkLocationIdCardVM(IDisplayManagerInfo info) : base(info)
        {
        }


        public void ChangeSelection(int id, int? genericId, string workOrder)
        {
            // Both lookups share one connection, which is closed before Refresh runs, so the
            // display getters read only the cached Location and Generic.
            using (var dba = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dba.Open();
                var wlg = new WcfLocationGetter(dba);
                Location = wlg.GetByPrimaryKey(id);
                // Without a generic id, Generic is cleared so that a previous selection's sub-name
                // does not carry over.
                if (genericId.HasValue)
                {
                    var genGetter = new LocationGenericDb(dba, false);
                    Generic = genGetter.GetById(genericId.Value);
                }
                else
                    Generic = null;
            }
            AdditionalInfo = workOrder;
            Refresh();
        }

        /// <summary>
        /// Null-conditional access yields a null name, rather than throwing, while no location is
        /// loaded.
        /// </summary>
        public override string DisplayName { get { return Location?.Name; } }

        public override string SubName { get { return Generic?.Name; } }

        protected override ImageSource GetImage()
        {
            return Application.Current.FindResource("WorkLocation_Image") as BitmapImage;
        }

        /// <summary>
        /// The mini image uses the same resource as the full image.
        /// </summary>
        protected override ImageSource GetMiniImage()
        {
            return Application.Current.FindResource("WorkLocation_Image") as BitmapImage;
        }

        /// <summary>
        /// The base single-id selection clears both the generic and the work order.
        /// </summary>
        protected override void ChangeSelection(int id)
        {
            ChangeSelection(id, null, null);
        }

        protected override void CreateNew(int homeLocationId)
        {
            Location = new WcfLocation(LocationTypes.WorkLocation);
            Generic = null;
            AdditionalInfo = null;
            Refresh();
        }
    }
}
