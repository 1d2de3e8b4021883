/*
 * Identity-card view model for one verification, deriving the card's name, subtitle and image from
 * the held WcfVerification. Selecting an id reads that row over a short-lived database connection.
 * Creating a new one sets a blank verification with id -1 without touching the database.
 */
using System.Windows.Media;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.Shared;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationIdCardVM : AbstractIdCard
    {
        private WcfVerification mVerification;

        public VerificationIdCardVM(IDisplayManagerInfo info)
            : base(info)
        {
        }

        public WcfVerification Verification
        {
            get => mVerification;
            set
            {
                mVerification = value;
                OnPropertyChanged(nameof(Verification));
            }
        }

        public override string DisplayName => Verification?.DisplayName;

        public override string SubName => Verification?.Description;

        protected override ImageSource GetImage()
        {
            return new VerificationImageGetter(Verification, mInfo).ImageSource;
        }

        protected override ImageSource GetMiniImage()
        {
            // The mini image is the same image, built by the same getter.
            return GetImage();
        }

        protected override void ChangeSelection(int id)
        {
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                // The connection is opened and disposed within this call; assigning Verification
                // raises its change notification.
                Verification = new WcfVerificationGetter(con).GetByPrimaryKey(id);
            }
        }

        protected override void CreateNew(int homeLocationId)
        {
            Verification = new WcfVerification { Id = -1 };
        }
    }
}
