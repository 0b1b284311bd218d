/*
 * Backs an ID card for one verification, supplying its name, description and images to the base
 * class. ChangeSelection loads the record by primary key over a short-lived database connection,
 * while CreateNew swaps in a default WcfVerification. Both replace the record through the
 * Verification setter, which raises a change notification so bound views refresh.
 */
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using ToolControlSystem.Wcf;
using System.Data.Common;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolControlSystem.Enums;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationIdCardVM : AbstractIdCard
    {
        private WcfVerification mVerification;

        public WcfVerification Verification
        {
            get { return mVerification; }
            set
            {
                mVerification = value;
                OnPropertyChanged("Verification");
            }
        }

        public VerificationIdCardVM(IDisplayManagerInfo info)
            : base(info)
        {
        }

        /// <summary>
        /// Both names come straight from the current record and are null while no verification is
        /// loaded.
        /// </summary>
        public override string DisplayName => mVerification?.DisplayName;
        public override string SubName => mVerification?.Description;

        protected override ImageSource GetImage()
        {
            return new VerificationImageGetter(Verification, mInfo, null).ImageSource;
        }

        protected override ImageSource GetMiniImage()
        {
            // The mini image is the same application resource for every verification, and the cast
            // yields null if that resource is not a BitmapImage.
            return Application.Current.FindResource("Verification_Image") as BitmapImage;
        }

        protected override void ChangeSelection(int id)
        {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // Assigning through the property rather than the field is what raises the change
                // notification; the connection is disposed as soon as the record is read.
                Verification = new WcfVerificationGetter(dbConnection).GetByPrimaryKey(id);
            }
        }

        protected override void CreateNew(int homeLocationId)
        {
            Verification = new WcfVerification();
        }
    }
}
